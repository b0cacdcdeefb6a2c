// Replacement for the maker's server: takes the app's XML requests over HTTP on loopback and does
// their work with its state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using BackendLibrary.Backend.ModelFolder;

namespace Replacement
{
    public class ServerReplacement
    {
        public readonly List<XElement> Pushes = new(), Cards = new(), Orders = new();
        private readonly HttpListener _listener = new();

        public ServerReplacement(IEnumerable<string> cardMasks)
        {
            foreach (var mask in cardMasks)
                Cards.Add(new XElement("card", new XAttribute("id", Cards.Count + 1), new XAttribute("mask", mask)));
            _listener.Prefixes.Add(Server.GetRoot(Server.RELEASE_SERVER.UrlGet) + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                string answer;
                try
                {
                    lock (this) answer = Answer(XElement.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 400;
                    answer = new XElement("response", new XAttribute("status", "error"), new XAttribute("message", e.Message)).ToString();
                }
                var body = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }

        private string Answer(XElement request)
        {
            string Required(XElement element, string name) =>
                (string)element.Attribute(name) is { Length: > 0 } value ? value : throw new InvalidDataException("no " + name);
            Required(request, "client-id");
            XElement Order(string id) => Orders.Single(o => Required(o, "order-id") == id);
            switch (Required(request, "type"))
            {
                case "push-received":
                    if (request.Attribute("push-id") == null)
                        Required(request.Element("message") ?? throw new InvalidDataException("no message"), "hash");
                    Pushes.Add(request);
                    return "<response status=\"ok\"/>";
                case "bank-cards":
                    return new XElement("response", Cards).ToString();
                case "delete-bank-card":
                    Cards.Remove(Cards.Single(c => Required(c, "id") == Required(request, "card-id")));
                    return "<response status=\"ok\"/>";
                case "order":
                    var card = request.Attribute("card-id");
                    if (card != null)
                        Cards.Single(c => Required(c, "id") == card.Value);
                    request.SetAttributeValue("order-id", Orders.Count + 1);
                    request.SetAttributeValue("status", card != null ? "paid" : "waiting for payment");
                    Orders.Add(request);
                    return Status(request);
                case "wallet-token":
                    var order = Order(Required(request, "order-id"));
                    if ((string)order.Attribute("status") != "waiting for payment")
                        throw new InvalidDataException("order is not waiting for payment");
                    order.SetAttributeValue("token", Required(request, "token"));
                    order.SetAttributeValue("status", "paid");
                    return Status(order);
                default:
                    throw new InvalidDataException("unknown request");
            }
        }

        private static string Status(XElement order) =>
            new XElement("response", order.Attribute("order-id"), order.Attribute("status")).ToString();

        public static void Main(string[] cardMasks)
        {
            new ServerReplacement(cardMasks);
            Console.WriteLine("Listening; saved cards: " + string.Join(", ", cardMasks));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
