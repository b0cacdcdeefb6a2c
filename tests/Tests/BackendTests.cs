/*
 * Checks that the server addresses in Configuration come from the RELEASE_SERVER_ROOT variable
 * that TestServer.Start sets. It also checks that PushMessageArrivedTask reports a cached push
 * message to the server replacement and then drops it from PushCache. When nothing listens on the
 * port, the message stays cached.
 */
using System.Linq;
using System.Threading.Tasks;
using TorriDor.EngineFolder.TasksFolder;
using TorriDor.ModelFolder.Internal;
using Xunit;

namespace Tests
{
    public class BackendTests
    {
        [Fact]
        public void ConfigurationAddressesAreUnderTheSetting()
        {
            TestServer.Start().Stop();
            var root = System.Environment.GetEnvironmentVariable("RELEASE_SERVER_ROOT");
            Assert.StartsWith(root + "/", TorriDor.Configuration.Configuration.ServerUrl);
            Assert.Equal(root + "/logwriter/logs/clients/", TorriDor.Configuration.Configuration.LogServerUrl);
        }

        [Fact]
        public async Task PushReceiptsReachTheServerAndLeaveTheCache()
        {
            var server = TestServer.Start();
            // A backend built with no frontend is used here only to read the client id that every
            // receipt is expected to carry.
            var clientId = new TorriDor.LpBackend(null).Model.ClientId;
            var detailed = new LpPushMessage { PushId = 77, Build = 3 };
            var plain = new LpPushMessage { Timestamp = 1700000000, Hash = "ab12", Message = "Your table is ready", Build = 3 };
            // Both messages go into the cache first, so the last assertions can show that each
            // successful send removed its own entry.
            PushCache.Messages.AddRange(new[] { detailed, plain });

            await new PushMessageArrivedTask(detailed).DoActions();
            await new PushMessageArrivedTask(plain).DoActions();

            // Pushes are recorded in send order: a message with a PushId is reported by its
            // push-id attribute. A message without one is reported as a message element holding
            // its timestamp, hash and text.
            Assert.Equal("77", (string)server.Pushes[0].Attribute("push-id"));
            var message = server.Pushes[1].Element("message");
            Assert.Equal(("1700000000", "ab12", "Your table is ready"), ((string)message.Attribute("timestamp"), (string)message.Attribute("hash"), message.Value));
            Assert.All(server.Pushes, p => Assert.Equal(clientId, (string)p.Attribute("client-id")));
            Assert.DoesNotContain(detailed, PushCache.Messages);
            Assert.DoesNotContain(plain, PushCache.Messages);
            server.Stop();
        }

        [Fact]
        public async Task PushReceiptStaysCachedWhenTheServerIsDown()
        {
            // Stopping the replacement leaves the root pointing at a port with no listener, so the
            // send fails. The message must stay cached with PreparingToSend reset to false.
            TestServer.Start().Stop();
            var message = new LpPushMessage { PushId = 5 };
            PushCache.Messages.Add(message);

            await new PushMessageArrivedTask(message).DoActions();

            Assert.Contains(message, PushCache.Messages);
            Assert.False(message.PreparingToSend);
        }
    }
}
