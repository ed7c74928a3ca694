/*
 * Runs a real ExtFileDataServer on a loopback port inside FileDataTestServer and drives
 * ExtClientControl against it end to end. The server's background loop takes each new connection
 * out of the waiting pool. A client asking for source "1" goes into the file-data send pool; any
 * other client is told the source is unavailable. The loop also disconnects whatever the send pool
 * hands back. Tests connect with mConnect, poll the client state with mWaitStatus, exchange
 * message text and file data, and rebuild received media with ExtFileDataAssembler; the last test
 * checks the assembler's refusals without any network.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using ExtMediaServerLib;
using ExtServerLib;
using ExtServerLib.Log;
using Lorrabex.ExtClient;
using Lorrabex.ExtMediaTools;
using Lorrabex.Tools;
using Tests.ServerLib;
using Xunit;

namespace Tests.ExtClient
{
    // 042YoteiDataExtMediaServerControl と同じ組み合わせ：ソース "1" だけを持つサーバー
    internal class FileDataTestServer : IServerCommLog, IDisposable
    {
        /// <summary>
        /// Realm given to SetInitialMediaParameters; the Users test builds its A1 hashes with the
        /// same value so they match the server side.
        /// </summary>
        public const string strREALM = "ActivitySchedule";
        /// <summary>
        /// Chosen once per instance by briefly binding port 0; clients use it to reach this server.
        /// </summary>
        public readonly int iPort = ExtFileDataServerTests.mGetFreePort();
        /// <summary>
        /// Constructed with 1; when AddConnection refuses a connection the loop records
        /// bPoolWasFull and disposes it. Tests read incoming messages from this pool and send file
        /// data through it.
        /// </summary>
        public readonly FileDataSendConnectionPool Pool = new FileDataSendConnectionPool(1);
        /// <summary>
        /// Every connection raised by NewClientConnected lands here first; only the loop thread
        /// drains it, through PutConfirmedConnections.
        /// </summary>
        private readonly SourceNameWaitConnectionPool WaitingPool = new SourceNameWaitConnectionPool(10);
        /// <summary>
        /// Holds connections that were sent SendSourceNotAvailable; nothing in this class reads
        /// them back.
        /// </summary>
        private readonly ExtMediaConnectionPool NotSupportedPool = new ExtMediaConnectionPool(10);
        private readonly ExtFileDataServer Server;
        private readonly Thread threadLoop;
        /// <summary>
        /// Set by Dispose and checked by the loop thread on every pass; volatile so the change is
        /// seen without a lock.
        /// </summary>
        private volatile bool bStop;
        /// <summary>
        /// Written on the loop thread and read by a test thread after its clients are closed, hence
        /// volatile.
        /// </summary>
        public volatile bool bPoolWasFull;

        public FileDataTestServer(ExtAuthParameter[] users)
        {
            Server = new ExtFileDataServer("127.0.0.1", iPort, 10, 50, 10000, this);
            // The handler runs on the server's accept path and only queues the connection, leaving
            // all routing by source name to the loop thread.
            Server.NewClientConnected += e => WaitingPool.AddConnection(e.GetConnectionHdr());
            // The server starts before the loop thread exists, so early connections simply wait in
            // WaitingPool until the first pass.
            Server.StartServer();
            threadLoop = new Thread(() =>
            {
                while (!bStop)
                {
                    // A null result from the pool is replaced by an empty array, so a pass with
                    // nothing confirmed just moves on.
                    foreach (ExtMediaConnection c in WaitingPool.PutConfirmedConnections() ?? new ExtMediaConnection[0])
                    {
                        string source = "";
                        // Fills source with the parsed name; the request "MediaRequest","1" yields
                        // "1", as ExtFileDataServerTests also checks.
                        c.GetRequiredSourceName(ref source);
                        if (source == "1")
                        {
                            // Offers the single media name "file-data". The last argument is true
                            // only when no user list was given, so the Users test, which supplies
                            // a list, gets false.
                            c.SetInitialMediaParameters(new[] { "file-data" }, strREALM, users, users == null);
                            // A refused add is recorded instead of thrown so the loop thread keeps
                            // running; the Users test asserts it never happened.
                            if (!Pool.AddConnection(c))
                            {
                                bPoolWasFull = true;
                                c.Dispose();
                            }
                        }
                        else
                        {
                            c.SendSourceNotAvailable();
                            NotSupportedPool.AddConnection(c);
                        }
                    }
                    // Connections the send pool gives back are disconnected before being disposed.
                    foreach (ExtMediaConnection c in Pool.PutDisconnectRequiredConnections() ?? new ExtMediaConnection[0])
                    {
                        c.Disconnect();
                        c.Dispose();
                    }
                    // A 10 ms pause per pass, which also bounds how long Dispose waits in Join.
                    Thread.Sleep(10);
                }
            });
            threadLoop.Start();
        }

        /// <summary>
        /// Log sink that drops every message and reports 0.
        /// </summary>
        public int mOutputLog(ExtServerLib.Log.LogingSpace OutputSpace, string strOutputText) { return 0; }

        public void Dispose()
        {
            // The loop is stopped and joined first so it no longer touches the pools; only then is
            // the server stopped, the pooled connections dropped and the server disposed.
            bStop = true;
            threadLoop.Join();
            Server.StopServer();
            Pool.DisconnectAll();
            Server.Dispose();
        }
    }

    public class ExtClientControlTests
    {
        /// <summary>
        /// Source request that the test server routes into the send pool.
        /// </summary>
        private const string strSOURCE_1 = "\"MediaRequest\",\"1\"";

        /// <summary>
        /// Polls up to 200 times at 25 ms, about 5 seconds, until the state is one of until. It
        /// returns the last state read even when none matched, so the caller's Assert shows the
        /// real value.
        /// </summary>
        private static int mWaitStatus(ExtClientControl client, params int[] until)
        {
            int status = client.mGetConnectionStatus();
            for (int i = 0; i < 200 && Array.IndexOf(until, status) < 0; i++)
            {
                Thread.Sleep(25);
                status = client.mGetConnectionStatus();
            }
            return status;
        }

        /// <summary>
        /// Asserts 0 from both mPrepare and mStartConnect but does not wait for the connection to
        /// settle; callers do that with mWaitStatus.
        /// </summary>
        private static ExtClientControl mConnect(int port, string source, WebCredentialInfo credential)
        {
            var client = new ExtClientControl();
            Assert.Equal(0, client.mPrepare(null, 1048576, 1000, 1000));
            Assert.Equal(0, client.mStartConnect("127.0.0.1:" + port, source, credential));
            return client;
        }

        [Fact]
        public void Bypass_ReadyMediaParamsMessageFileAndEnd()
        {
            using (var server = new FileDataTestServer(null))
            using (var client = mConnect(server.iPort, strSOURCE_1, null))
            {
                // Waits for any of 0, 8 or 32 and then requires 0; the Users test expects 8 for
                // refused clients.
                Assert.Equal(0, mWaitStatus(client, 0, 8, 32));
                string[] names = null;
                // Returns the media names the server offered in SetInitialMediaParameters.
                Assert.Equal(0, client.mGetMediaParams(ref names));
                Assert.Equal(new[] { "file-data" }, names);

                // Sends a two-line CSV message; the loop below gathers what reaches the server
                // pool until READONLY appears or about 5 seconds pass.
                Assert.Equal(0, client.mSetMessageData(ExtCommunicationMessage.I_COMMUNICATION_DATA, "\"1\"\r\n\"READONLY\""));
                string received = "";
                for (int i = 0; i < 200 && !received.Contains("READONLY"); i++)
                {
                    Thread.Sleep(25);
                    // GetMessage may give null or several pieces, so pieces are concatenated in
                    // arrival order.
                    string[] messages = server.Pool.GetMessage();
                    if (messages != null) received += string.Join("", messages);
                }
                Assert.Contains("\"1\"\r\n\"READONLY\"", received);

                // メディアのないファイルデータは送るものがないので受け付ける
                var nothing = new ExtFileData();
                Assert.True(server.Pool.SendFileData(ref nothing));

                // 70000 'x' bytes plus a three-byte UTF-8 character make 70003 bytes, so the byte
                // comparison also checks that the multibyte tail arrives intact.
                byte[] content = Encoding.UTF8.GetBytes(new string('x', 70000) + "終");
                var file = new ExtFileData();
                file.Create(new MemoryStream(content), content.Length, "receive.csv", "", new ExtFileDataTimestampCreator());
                Assert.True(server.Pool.SendFileData(ref file));

                using (var assembler = new ExtFileDataAssembler())
                {
                    // The same limit mPrepare sets in the last test, here 52428800 = 50 × 1048576
                    // bytes.
                    assembler.mPrepare(52428800);
                    string fileName = null, contentType = null;
                    MemoryStream data = null;
                    // Keeps feeding pieces while mGetLockedFileData returns 1, for at most 400
                    // passes; once it stops returning 1, fileName and data are checked below.
                    for (int i = 0; i < 400 && assembler.mGetLockedFileData(ref fileName, ref contentType, ref data) == 1; i++)
                    {
                        ExtMediaData media = null;
                        int ret = client.mGetMediaData(ref media);
                        // Only 0 or 1 are accepted here; a null media means nothing has arrived
                        // yet, so the pass waits 10 ms.
                        Assert.True(ret == 0 || ret == 1);
                        if (media == null) { Thread.Sleep(10); continue; }
                        Assert.Equal("file-data", media.mGetMediaName());
                        Assert.Equal(0, assembler.mSetMediaData(media.mGetMediaDataHdr()));
                        // Each piece is released only after the assembler has taken its header
                        // bytes.
                        client.mReleaseMediaData(media);
                    }
                    Assert.Equal("receive.csv", fileName);
                    Assert.Equal(content, data.ToArray());
                    assembler.mReleaseLockedFileData(ref data);
                }

                // Asks to end and waits for state 16. mEndConnect is then called twice, so a
                // repeated call must not throw.
                client.mRequireEndConnect();
                Assert.Equal(16, mWaitStatus(client, 16));
                client.mEndConnect();
                client.mEndConnect();
            }
        }

        [Fact]
        public void Users_RightSecretServed_WrongSecretAndUnknownSourceRefused()
        {
            // stored is the A1 hash of taro and "password" in this realm. The server list uses
            // that hash as the secret, so the test expects a client presenting the hash to be
            // served and one presenting the plain password to be refused.
            string stored = ExtAuthParameter.CreateFromParameter("taro", "password", FileDataTestServer.strREALM).A1Hash;
            var users = new[] { ExtAuthParameter.CreateFromParameter("taro", stored, FileDataTestServer.strREALM) };
            using (var server = new FileDataTestServer(users))
            {
                // Source "9" is answered with SendSourceNotAvailable, and the client is expected
                // to settle in 8.
                using (var client = mConnect(server.iPort, "\"MediaRequest\",\"9\"", new WebCredentialInfo("taro", stored)))
                {
                    Assert.Equal(8, mWaitStatus(client, 0, 8, 32));
                }
                using (var client = mConnect(server.iPort, strSOURCE_1, new WebCredentialInfo("taro", "password")))
                {
                    Assert.Equal(8, mWaitStatus(client, 0, 8, 32));
                }
                Thread.Sleep(500);
                // Only this third client is expected to reach state 0 and then end normally with
                // 16.
                using (var client = mConnect(server.iPort, strSOURCE_1, new WebCredentialInfo("taro", stored)))
                {
                    Assert.Equal(0, mWaitStatus(client, 0, 8, 32));
                    client.mRequireEndConnect();
                    Assert.Equal(16, mWaitStatus(client, 16));
                }
                // No connection was refused by the send pool during the three attempts.
                Assert.False(server.bPoolWasFull);
            }
        }

        [Fact]
        public void FileDataAssembler_RefusesOversizeAndMalformedHeaders()
        {
            // Builds a 100-byte file and takes its first send piece. Only the first
            // GetMediaDataLength bytes of the locked buffer belong to that piece, so exactly those
            // are copied into header.
            var file = new ExtFileData();
            file.Create(new MemoryStream(new byte[100]), 100, "a.csv", "text/csv", new ExtFileDataTimestampCreator());
            ExtSendMediaData media0 = file.GetMediaData()[0];
            byte[] locked = media0.LockMediaData();
            byte[] header = new byte[media0.GetMediaDataLength()];
            Array.Copy(locked, header, header.Length);
            using (var assembler = new ExtFileDataAssembler())
            {
                assembler.mPrepare(99);
                // The limit of 99 is one byte below the 100-byte file, and the header alone is
                // already refused with 4.
                Assert.Equal(4, assembler.mSetMediaData(header));
                assembler.mPrepare(100);
                byte[] broken = (byte[])header.Clone();
                // Flipping every bit of the first byte breaks the header; the 10-byte zero array
                // is refused as well.
                broken[0] ^= 0xFF;
                Assert.NotEqual(0, assembler.mSetMediaData(broken));
                Assert.NotEqual(0, assembler.mSetMediaData(new byte[10]));
                // The intact header is still accepted at limit 100 after the refusals, and a
                // 101-byte piece that follows it is refused.
                Assert.Equal(0, assembler.mSetMediaData(header));
                Assert.NotEqual(0, assembler.mSetMediaData(new byte[101]));
            }
        }
    }
}
