/*
 * Tests run an HGIO_UdpServer on loopback with two client sockets, a and b. The server's handler
 * queues each sender and text into received. Send waits for that entry, so every step waits until
 * the server has handled the datagram. xUnit builds a fresh instance for each test, and Dispose
 * stops the server.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace HGLibrary_IOLayer.Tests
{
    public class UdpServerTests : IDisposable
    {
        readonly BlockingCollection<Tuple<IPEndPoint, string>> received = new BlockingCollection<Tuple<IPEndPoint, string>>();
        readonly int port;
        HGIO_UdpServer server;
        readonly UdpClient a = Peer(), b = Peer();

        public UdpServerTests()
        {
            // Binding to port 0 lets the system pick a free port; the probe is released so the
            // server can bind that port.
            using (var probe = Peer())
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            server = new HGIO_UdpServer("127.0.0.1", port, (client, message) => received.Add(Tuple.Create(client, message)));
        }

        static UdpClient Peer()
        {
            // The receive timeout makes Receive throw after 5 s rather than block a failing test
            // forever.
            return new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } };
        }

        static IPEndPoint EndPoint(UdpClient peer)
        {
            return (IPEndPoint)peer.Client.LocalEndPoint;
        }

        Tuple<IPEndPoint, string> Send(UdpClient peer, string text)
        {
            // Encoding.Default is used on both sides, as in Program.
            byte[] bytes = Encoding.Default.GetBytes(text);
            peer.Send(bytes, bytes.Length, "127.0.0.1", port);
            Tuple<IPEndPoint, string> got;
            // If nothing arrives within 5 s, the assertion fails.
            Assert.True(received.TryTake(out got, 5000));
            return got;
        }

        static string Receive(UdpClient peer)
        {
            IPEndPoint from = null;
            return Encoding.Default.GetString(peer.Receive(ref from));
        }

        [Fact]
        public void HandlerGetsEachSenderAndClientsAreListedOnceInOrder()
        {
            Assert.Equal(Tuple.Create(EndPoint(a), "a"), Send(a, "a"));
            Assert.Equal(Tuple.Create(EndPoint(b), "b"), Send(b, "b"));
            Send(a, "a");
            // Clients are listed in order of their first datagram; a's second message adds no
            // duplicate.
            Assert.Equal(new[] { EndPoint(a), EndPoint(b) }, server.getClientList());
        }

        [Fact]
        public void EmptyDatagramDropsItsSenderAndReceptionGoesOn()
        {
            Send(a, "x");
            // The empty datagram reaches no handler, since the next entry taken is b's, and it
            // removes a from the client list.
            a.Send(new byte[0], 0, "127.0.0.1", port);
            Assert.Equal(Tuple.Create(EndPoint(b), "y"), Send(b, "y"));
            Assert.Equal(new[] { EndPoint(b) }, server.getClientList());
        }

        [Fact]
        public void SendsReachPeersAndBadTargetsAreRefused()
        {
            Send(a, "a");
            Send(b, "b");
            // A message can be sent by endpoint or by IP and port, and a broadcast reaches every
            // listed client. A null endpoint or an unparsable IP gives false.
            Assert.True(server.sendMessage(EndPoint(a), "one"));
            Assert.Equal("one", Receive(a));
            Assert.True(server.sendMessage("127.0.0.1", EndPoint(b).Port, "two"));
            Assert.Equal("two", Receive(b));
            server.BoadcastMessage("all");
            Assert.Equal("all", Receive(a));
            Assert.Equal("all", Receive(b));
            Assert.False(server.sendMessage(null, "x"));
            Assert.False(server.sendMessage("not an ip", 1, "x"));
        }

        [Fact]
        public void StopServerForgetsClientsAndFreesThePort()
        {
            Send(a, "a");
            server.stopServer();
            Assert.Empty(server.getClientList());
            // Binding again on the same port shows that it was freed; the handler may be null. The
            // instance is assigned to server so that Dispose stops it.
            server = new HGIO_UdpServer("127.0.0.1", port, null);
        }

        [Fact]
        public void GetLocalIPGivesAnIPv4Address()
        {
            IPAddress ip;
            // Expected to be text that parses as an IPv4 address.
            Assert.True(IPAddress.TryParse(server.GetLocalIP(), out ip));
            Assert.Equal(AddressFamily.InterNetwork, ip.AddressFamily);
        }

        public void Dispose()
        {
            server.stopServer();
            a.Close();
            b.Close();
        }
    }
}
