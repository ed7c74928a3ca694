/*
 * Exercises ExtTcpConnection over loopback sockets, with a plain TcpListener supplying the
 * accepted clients. The tests check three things: a closing peer is seen as Disconnected, and a
 * reused connection object sends a second client none of the first client's unsent bytes. The last
 * checks that ExtServerControlTest reports a listen failure while its port is taken.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExtServerLib;
using Xunit;

namespace Tests.ServerLib
{
    public class ExtTcpConnectionTests
    {
        // 待受から受け付けた接続と、その相手側を返す
        private static TcpClient mAccept(TcpListener listener, out TcpClient remote)
        {
            // The connect completes through the listener's backlog, so AcceptTcpClient returns at
            // once on the same thread.
            remote = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            return listener.AcceptTcpClient();
        }

        [Fact]
        public void PeerClosing_IsFlaggedAsDisconnected()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var connection = new ExtTcpConnection())
            {
                TcpClient remote;
                connection.mPrepare("test", null);
                Assert.Equal(0, connection.mSetConnection(mAccept(listener, out remote)));
                remote.Close();
                // Polls up to 100 times at 20 ms while the state is still Connected.
                for (int i = 0; i < 100 && connection.mGetConnectionStatus() == ExtTcpConnection.ClientConnectionStatus.Connected; i++)
                {
                    Thread.Sleep(20);
                }
                Assert.Equal(ExtTcpConnection.ClientConnectionStatus.Disconnected, connection.mGetConnectionStatus());
            }
            listener.Stop();
        }

        [Fact]
        public void ReusedConnection_DoesNotSendTheFormerClientsData()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var connection = new ExtTcpConnection())
            {
                TcpClient former, latter;
                connection.mPrepare("test", null);
                Assert.Equal(0, connection.mSetConnection(mAccept(listener, out former)));
                // 相手が読まないので送信バッファに残る
                byte[] chunk = new byte[65536];
                // 16 × 65536 bytes, 1 MiB in all, are queued to a peer that never reads.
                for (int i = 0; i < 16; i++)
                {
                    connection.mSendData(chunk, 0, chunk.Length);
                }
                Thread.Sleep(300);
                // The first client is disconnected and closed, with a pause on each side, before
                // the object is reused.
                connection.mDisconnect();
                former.Close();
                Thread.Sleep(300);

                // The same object takes the second client, which must read exactly the one byte 7;
                // Read returning 1 shows nothing left from the first client was sent.
                // ReceiveTimeout makes the read fail instead of hanging.
                Assert.Equal(0, connection.mSetConnection(mAccept(listener, out latter)));
                Assert.Equal(0, connection.mSendData(new byte[] { 7 }, 0, 1));
                latter.ReceiveTimeout = 3000;
                byte[] received = new byte[16];
                Assert.Equal(1, latter.GetStream().Read(received, 0, received.Length));
                Assert.Equal(7, received[0]);
                latter.Close();
            }
            listener.Stop();
        }

        [Fact]
        public void ServerControlTest_ListenFailure_IsReported()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener still holds the port, so the first mStartTest must fail; once it is
            // stopped, the same object starts.
            using (var server = new ExtServerControlTest("127.0.0.1", port, "test"))
            {
                Assert.NotEqual(0, server.mStartTest("test", null, new[] { "media" }, 1));
                listener.Stop();
                Assert.Equal(0, server.mStartTest("test", null, new[] { "media" }, 1));
            }
        }
    }
}
