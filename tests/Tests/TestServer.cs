using System;
using System.Net;
using System.Net.Sockets;
using Replacement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class TestServer
    {
        /// <summary>Starts the server replacement on a free loopback port and points the app's setting at it.</summary>
        public static ServerReplacement Start(params string[] cardMasks)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Environment.SetEnvironmentVariable("RELEASE_SERVER_ROOT", "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            return new ServerReplacement(cardMasks);
        }
    }
}
