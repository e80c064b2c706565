/*
 * Two xunit tests run MxNetwork over loopback TCP. In the first, a real listener's observer
 * answers each request with an ack. The client then checks that the ack keeps the request's ID and
 * token, has a zero result, and carries the computed values. In the second, a raw TcpListener
 * plays the server. It reads the first 28 bytes the client sends and returns a hand-built message
 * so the handshake completes. It then sends bytes declaring a length below the header size and
 * expects the client to disconnect with nothing delivered. The test thread learns of network
 * events through the Client observer's events and queue, each awaited with a ten-second timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MxNetwork;
using Xunit;

// A client and a server exchange packets over MxNetwork.
public class MxNetworkTests
{
    /// <summary>
    /// The ack is expected to come back with this same packet ID, so SendAck has to carry it over
    /// from the request.
    /// </summary>
    const uint RequestID = 0x64000042;

    class EchoServer : MxNwkObsChannel
    {
        /// <summary>
        /// Reads the fields in the order the client wrote them, first the int and then the string.
        /// For 21 and "tribe" the ack holds 42 and "tribe:21". It answers through SendAck with the
        /// request so the reply can be matched to it.
        /// </summary>
        public override bool OnRecvPacket(int hChl, MxNwkPacket request)
        {
            int number = request.ReadInt32();
            string text = request.ReadString();
            MxNwkPacket ack = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_ACK);
            ack.Write(number * 2);
            ack.Write(text + ":" + number);
            MxNetworkManager.GetInstance().SendAck(request, ack);
            return true;
        }
    }

    class Client : MxNwkObsChannel
    {
        /// <summary>
        /// Stays -1 until OnConnected runs, so read it only after Connected has been set.
        /// </summary>
        public int Channel = -1;
        public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();
        public readonly ManualResetEventSlim Disconnected = new ManualResetEventSlim();
        /// <summary>
        /// A blocking queue lets the test thread wait with TryTake and a timeout for packets
        /// delivered from callbacks.
        /// </summary>
        public readonly BlockingCollection<MxNwkPacket> Received = new BlockingCollection<MxNwkPacket>();

        public override bool OnConnected(int hChannel, uint LocalType, uint LocalID, uint RemoteType, uint RemoteID, string IP)
        {
            Channel = hChannel;
            Connected.Set();
            return true;
        }

        public override bool OnDisConnected(int hChannel, int ErrorCode, uint LocalType, uint LocalID, uint RemoteType, uint RemoteID, string IP)
        {
            Disconnected.Set();
            return true;
        }

        public override bool OnRecvPacket(int hChl, MxNwkPacket pPkt)
        {
            Received.Add(pPkt);
            return true;
        }
    }

    /// <summary>
    /// Binding port 0 makes the OS pick an unused port. The probe is stopped so the listener can
    /// bind that port afterwards.
    /// </summary>
    static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Starts a connecter from a GameClient node to a GameServer node and returns at once; callers
    /// wait on Connected before using Channel.
    /// </summary>
    static Client Connect(int port)
    {
        Client client = new Client();
        MxNetworkManager.GetInstance().CreateConnecter(
            new MxNwkConnecterDesc("127.0.0.1", port, false, (uint)NetworkDefine.Node.GameClient, 0, (uint)NetworkDefine.Node.GameServer, 0),
            new MxNwkObsConnecter(), client, false);
        return client;
    }

    [Fact]
    public void RequestIsAnsweredWithAckCarryingItsTokenAndComputedValues()
    {
        int port = FreePort();
        MxNwkListener listener = MxNetworkManager.GetInstance().CreateListener(
            new MxNwkListenerDesc("127.0.0.1", port, false, (uint)NetworkDefine.Node.GameServer, 0),
            new MxNwkObsListener(), new EchoServer());
        // The finally block disposes the listener even when an assertion throws, so a failed run
        // leaves no port bound.
        try
        {
            Client client = Connect(port);
            Assert.True(client.Connected.Wait(TimeSpan.FromSeconds(10)), "handshake did not complete");

            MxNwkPacket request = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
            request.SetPacketID(RequestID);
            request.Write(21);
            request.Write("tribe");
            Assert.True(MxNetworkManager.GetInstance().SendRequest(client.Channel, request));

            // Waits up to ten seconds for the echo server's reply to reach the client's queue.
            Assert.True(client.Received.TryTake(out MxNwkPacket ack, TimeSpan.FromSeconds(10)), "no ack arrived");
            Assert.Equal((byte)MxNwkPacket.MxNwkPacketType.NPT_ACK, ack.GetPacketType());
            Assert.Equal(RequestID, ack.GetPacketID());
            // The token is the only field tying this ack to its request, so it must match exactly.
            Assert.Equal(request.GetPacketToken(), ack.GetPacketToken());
            Assert.Equal(0u, ack.GetPacketResult());
            Assert.Equal(42, ack.ReadInt32());
            Assert.Equal("tribe:21", ack.ReadString());
            MxNetworkManager.GetInstance().CloseChannel(client.Channel);
        }
        finally
        {
            listener.Dispose();
        }
    }

    [Fact]
    public void PacketWithLengthBelowHeaderDropsTheConnection()
    {
        TcpListener raw = new TcpListener(IPAddress.Loopback, 0);
        raw.Start();
        try
        {
            Client client = Connect(((IPEndPoint)raw.LocalEndpoint).Port);
            using (Socket server = raw.AcceptSocket())
            {
                // Receive may return fewer bytes than asked for, so the loop keeps reading until
                // all 28 have arrived.
                byte[] hello = new byte[28];
                int got = 0;
                while (got < hello.Length)
                    got += server.Receive(hello, got, hello.Length - got, SocketFlags.None);
                // A message with a single zero uint completes the handshake. SetPacketRealSize has
                // to run before GetRealSize gives the byte count sent from GetData.
                MxNwkPacket reply = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_MESSAGE);
                reply.SetPacketID(1u);
                reply.Write(0u);
                reply.SetPacketRealSize();
                server.Send(reply.GetData(), (int)reply.GetRealSize(), SocketFlags.None);
                Assert.True(client.Connected.Wait(TimeSpan.FromSeconds(10)), "handshake did not complete");

                // The test's name says these bytes declare a packet length shorter than a header,
                // which the client must treat as fatal.
                server.Send(new byte[] { 2, 0, 0, 0, 9, 9, 9, 9 });
                Assert.True(client.Disconnected.Wait(TimeSpan.FromSeconds(10)), "a bad length did not drop the connection");
                // The bad packet must be dropped, not delivered to OnRecvPacket.
                Assert.Empty(client.Received);
            }
        }
        finally
        {
            raw.Stop();
        }
    }
}
