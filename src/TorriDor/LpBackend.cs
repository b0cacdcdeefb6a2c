/*
 * The app's engine, adding digital ordering and the XML request protocol. SendRequest wraps a
 * command's content in a request element that carries the type, protocol version and client id. It
 * posts this once to the configured server and parses the answer. Card deletion here, and
 * ordering, wallet token and card list calls in DOOrder, all go through it.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using BackendLibrary;
using BackendLibrary.Backend.EngineFolder;
using BackendLibrary.Backend.EngineFolder.Network;
using BackendLibrary.Backend.PaymentProcessing.Internal;
using BackendLibrary.LogFolder;

using TorriDor.Modules.DigitalOrdering;

namespace TorriDor
{
  /// <summary>
  /// The app's engine: the same object as Engine.Instance.
  /// </summary>
  public class LpBackend : Engine
  {
    public const int UPDATE_TYPE_BANK_CARDS = 120;

    public static new LpBackend Instance
    {
      // Null before any engine exists. The cast throws if Engine.Instance was made as a plain
      // Engine.
      get { return (LpBackend)Engine.Instance; }
    }

    public DOEngine DOEngine { get; private set; }

    public LpBackend( IFrontend frontend )
      : base( frontend )
    {
      DOEngine = new DOEngine();
    }

    public static String GetServerAddress()
    {
      return Configuration.Configuration.ServerUrl;
    }

    public async System.Threading.Tasks.Task OnClickedDeleteBankCardButton( BankCard bankCard )
    {
      try
      {
        await SendRequest( "delete-bank-card", writer => writer.WriteAttributeString( "card-id", bankCard.BankCardId.ToString() ) );
        // Reached only when the request succeeds; the screen is then told the cards changed.
        Frontend.OnContentUpdated( UPDATE_TYPE_BANK_CARDS );
      }
      catch( Exception ex )
      {
        // Failures are only logged, so the caller's await completes normally and the screen is not
        // told.
        LpLogger.LOG_W( "Error at deleting bank card " + bankCard.CardMask, ex );
      }
    }

    /// <summary>
    /// Sends a request of this client to the server and returns the answer; throws when it fails.
    /// </summary>
    public static async System.Threading.Tasks.Task<XElement> SendRequest( String command, Action<XmlWriter> writeContent )
    {
      StringBuilder xmlRequest = new StringBuilder();
      using( XmlWriter writer = XmlWriter.Create( xmlRequest ) )
      {
        writer.WriteProcessingInstruction( "xml", "version=\"1.0\" encoding=\"utf-8\"" );
        writer.WriteStartElement( "request" );

        writer.WriteAttributeString( "type", command );
        writer.WriteAttributeString( "protocol-version", Configuration.Configuration.ProtocolVersion );
        // Needs Instance to exist already, since the client id comes from its Model.
        writer.WriteAttributeString( "client-id", Instance.Model.ClientId );
        // The content writer must write attributes before any child element, because XmlWriter
        // throws on an attribute written after element content.
        writeContent( writer );

        writer.WriteEndElement();
      }

      // A single try that logs both request and answer. An answer that is not XML makes Parse
      // throw to the caller.
      String answer = await ServerRequester.SendPostRequest( xmlRequest.ToString(), command, 1, GetServerAddress(), true, true );
      return XElement.Parse( answer );
    }
  }
}
