/*
 * Checks ExtFileDataServer at the socket level. A raw TcpClient sends one hand-built first packet,
 * and the connection raised by NewClientConnected is polled for the source name it parsed.
 * mGetFreePort is shared with the other test classes for picking loopback ports.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExtMediaServerLib;
using ExtServerLib.Log;
using ExtServerLib.Tools;
using Xunit;

namespace Tests.ServerLib
{
    public class ExtFileDataServerTests : IServerCommLog
    {
        /// <summary>
        /// Log sink that drops every message.
        /// </summary>
        public int mOutputLog(LogingSpace OutputSpace, string strOutputText) { return 0; }

        /// <summary>
        /// Binding port 0 lets the OS choose a free port, read back from LocalEndpoint. The
        /// listener is stopped again so the caller can bind that port.
        /// </summary>
        internal static int mGetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // protocol.md §1.3 の最初のパケット (MediaControl / GetMediaParameter)
        private static byte[] mGetFirstPacket(string sourceName)
        {
            // The length written next is the UTF-8 byte count, not the character count.
            byte[] src = Encoding.UTF8.GetBytes(sourceName);
            var body = new List<byte>();
            body.AddRange(WebBitConvert.mGetBytes(1));          // version
            body.AddRange(WebBitConvert.mGetBytes(1));          // seqNo
            body.AddRange(WebBitConvert.mGetBytes(src.Length));
            body.AddRange(src);
            body.AddRange(WebBitConvert.mGetBytes(2));          // MediaControl
            body.AddRange(WebBitConvert.mGetBytes(0));          // GetMediaParameter
            var packet = new List<byte>();
            // A fixed leading integer, then the total length: the body plus the 8 bytes of these
            // two fields.
            packet.AddRange(WebBitConvert.mGetBytes(1467504629));
            packet.AddRange(WebBitConvert.mGetBytes(body.Count + 8));
            packet.AddRange(body);
            return packet.ToArray();
        }

        // サーバーを起動して最初のパケットを送り、接続が読み取ったソース名（失敗した場合は例外）を返す
        private Exception mSendFirstPacket(string sourceName, ref string outSource)
        {
            int port = mGetFreePort();
            var server = new ExtFileDataServer("127.0.0.1", port, 4, 50, 10000, this);
            ExtMediaConnection connection = null;
            var connected = new ManualResetEvent(false);
            // The handler stores the connection and signals; the packet is written only after
            // waiting up to 5 seconds for it.
            server.NewClientConnected += e => { connection = e.GetConnectionHdr(); connected.Set(); };
            server.StartServer();
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    Assert.True(connected.WaitOne(5000));
                    byte[] packet = mGetFirstPacket(sourceName);
                    client.GetStream().Write(packet, 0, packet.Length);
                    // Polls up to 100 times at 50 ms while GetRequiredSourceName returns false. An
                    // InvalidOperationException is returned rather than thrown, so the caller can
                    // assert that a name was refused.
                    for (int i = 0; i < 100; i++)
                    {
                        try
                        {
                            if (connection.GetRequiredSourceName(ref outSource)) break;
                        }
                        catch (InvalidOperationException ex)
                        {
                            return ex;
                        }
                        Thread.Sleep(50);
                    }
                }
                server.StopServer();
                // A fresh connect must fail with SocketException once StopServer has run, showing
                // the port is no longer listening.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
                return null;
            }
            finally
            {
                // connection stays null if no client was accepted.
                connection?.Dispose();
                server.Dispose();
            }
        }

        [Fact]
        public void AcceptsClient_ReadsSourceName_AndStops()
        {
            // With four-byte integers the body is 4+4+4+18+4+4 = 38 bytes, and the two leading
            // fields add 8 for the 46 checked here, which is also the value in the length field.
            Assert.Equal(46, mGetFirstPacket("\"MediaRequest\",\"1\"").Length);
            string source = null;
            Assert.Null(mSendFirstPacket("\"MediaRequest\",\"1\"", ref source));
            Assert.Equal("1", source);
        }

        [Fact]
        public void SourceNameWithAnotherUsage_IsRefused()
        {
            string source = null;
            // The "Other" usage makes the connection throw, and outSource is left at its starting
            // null.
            Assert.NotNull(mSendFirstPacket("\"Other\",\"1\"", ref source));
            Assert.Null(source);
        }
    }
}
