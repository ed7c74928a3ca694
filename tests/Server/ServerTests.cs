/*
 * Runs the ActivityScheduleServer main window W_Main in-process and talks to it as a client would.
 * mStartServer saves settings through W_Main.mSaveSettings before constructing and starting
 * W_Main. mRequest pumps the window's mControlLoop from the test thread while an ExtClientControl
 * sends a request CSV and an ExtFileDataAssembler rebuilds the receive.csv reply. Private members
 * are reached by reflection through mGetField and mInvoke. The tests cover listening per mode,
 * answered and stored records, user hashes, database reset and the folder error log.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Linq;
using System.Windows.Forms;
using ActivityScheduleServer;
using ExtServerLib;
using ExtServerLib.Tools;
using Lorrabex.ExtClient;
using Lorrabex.ExtMediaTools;
using Lorrabex.Tools;
using Tests.ServerLib;
using Xunit;

namespace Tests.Server
{
    public class ServerTests
    {
        internal static T mGetField<T>(object target, string name)
        {
            // Finds only non-public instance fields of the runtime type; an unknown name makes
            // GetField return null, and the call then fails with NullReferenceException.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        internal static void mInvoke(object target, string name, params object[] args)
        {
            // Takes the first non-public instance method with that name and argument count.
            // Overloads with the same count are not told apart, and the return value is dropped.
            target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        // 設定ファイルを書いてから、プログラムと同じ順序で起動する
        internal static W_Main mStartServer(MediaServerMode mode, string address, int port, bool md5, string csvPath, params string[] userAndHash)
        {
            var settings = new CommonSettingParam();
            settings.mSetCsvPath(csvPath);
            settings.mSetCreateMD5HashFile(md5);
            var server = new MediaServerSettingParam();
            server.mSetServerParams(mode, address, port);
            // userAndHash is read as name, hash pairs, so ("taro", h) makes one user; an odd last
            // item is dropped by the integer division.
            int users = userAndHash.Length / 2;
            var names = new string[users];
            var hashes = new string[users];
            for (int i = 0; i < users; i++) { names[i] = userAndHash[2 * i]; hashes[i] = userAndHash[2 * i + 1]; }
            // With no users, both arrays are passed as null rather than empty.
            server.mSetAuthParams(users, users > 0 ? names : null, users > 0 ? hashes : null);
            settings.mSetServerSettingParam(server);
            W_Main.mSaveSettings(settings);
            var main = new W_Main();
            main.mStart();
            return main;
        }

        internal static string mNewCsvPath()
        {
            // A fresh folder per call keeps tests from sharing CSV files; "N" formats the Guid as
            // 32 hex digits without hyphens.
            string folder = Path.Combine(Path.GetTempPath(), "yotei-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "yotei.csv");
        }

        internal static string mRequestCsv(string no, string namae, string yotei, string jikoku, string bikou, string operation)
        {
            // Nine quoted lines joined by CRLF: the first two arguments, the fixed "SHOW", the
            // next three arguments, the operation, a unique "SendNo:" tag and "taro".
            return string.Join("\r\n", new[] { no, namae, "SHOW", yotei, jikoku, bikou, operation, "SendNo:" + Guid.NewGuid().ToString("N"), "taro" }
                .Select(s => "\"" + s + "\""));
        }

        // 予定データの要求を送り、receive.csv を受け取る（認証や接続に失敗した場合はnull）
        internal static string mRequest(W_Main main, int port, int source, string requestCsv, WebCredentialInfo credential)
        {
            using (var client = new ExtClientControl())
            using (var assembler = new ExtFileDataAssembler())
            {
                client.mPrepare(null, 1048576, 1000, 1000);
                assembler.mPrepare(52428800);
                client.mStartConnect("127.0.0.1:" + port, "\"MediaRequest\",\"" + source + "\"", credential);
                bool sent = false;
                for (int i = 0; i < 400; i++)
                {
                    // Each pass pumps the server with mControlLoop from this thread before
                    // checking the client.
                    main.mControlLoop();
                    int status = client.mGetConnectionStatus();
                    // 8 and 32 end the request with null, the failure result the Users test
                    // expects.
                    if (status == 8 || status == 32) return null;
                    // The request is sent once, on a pass that sees state 0; sent stays false
                    // while mSetMessageData returns nonzero, so it is retried.
                    if (status == 0 && !sent) sent = client.mSetMessageData(ExtCommunicationMessage.I_COMMUNICATION_DATA, requestCsv) == 0;
                    ExtMediaData media = null;
                    if (client.mGetMediaData(ref media) == 0)
                    {
                        assembler.mSetMediaData(media.mGetMediaDataHdr());
                        string name = null, type = null;
                        MemoryStream data = null;
                        if (assembler.mGetLockedFileData(ref name, ref type, ref data) == 0)
                        {
                            Assert.Equal("receive.csv", name);
                            string csv = Encoding.UTF8.GetString(data.ToArray());
                            assembler.mReleaseLockedFileData(ref data);
                            // 接続時に届く前回の返信は読み飛ばす（SendNoで照合する。ERRORの返信はSendNoが空）
                            string sendNo = requestCsv.Substring(requestCsv.LastIndexOf("\"SendNo:")).Split('\r')[0];
                            // A reply to an earlier request is skipped, and polling continues on
                            // the same connection.
                            if (!csv.EndsWith(sendNo) && !csv.EndsWith("\"\"")) continue;
                            client.mRequireEndConnect();
                            // サーバー側の接続がプールから外れるまで回す
                            for (int j = 0; j < 30; j++) { main.mControlLoop(); Thread.Sleep(10); }
                            return csv;
                        }
                    }
                    Thread.Sleep(10);
                }
                // 400 passes of at least 10 ms each end here without a matching reply.
                throw new TimeoutException("no reply");
            }
        }

        internal static string mWaitFileContains(string path, string text)
        {
            // Retries for about 6 seconds, 60 × 100 ms, ignoring IOException while the file or
            // folder is missing or still being written. An empty text returns as soon as the file
            // can be read.
            for (int i = 0; i < 60; i++)
            {
                try
                {
                    string content = File.ReadAllText(path);
                    if (content.Contains(text)) return content;
                }
                catch (IOException) { }
                Thread.Sleep(100);
            }
            throw new TimeoutException(path + " does not contain " + text);
        }

        private static bool mCanConnect(string address, int port)
        {
            // Any SocketException counts as not listening; a successful connect is closed at once.
            try { using (new TcpClient(address, port)) return true; }
            catch (SocketException) { return false; }
        }

        [Fact]
        public void Start_OpensCsv_AndListensByMode()
        {
            int port = ExtFileDataServerTests.mGetFreePort();
            string csv = mNewCsvPath();
            W_Main main = mStartServer(MediaServerMode.LocalMode, "", port, false, csv);
            try
            {
                Assert.True(mCanConnect("127.0.0.1", port));
                string content = mWaitFileContains(csv, "\"100\"");
                Assert.StartsWith("\"1\",", content);
            }
            finally { main.mStop(); }

            main = mStartServer(MediaServerMode.NetworkMode, "127.0.0.2", port, false, csv);
            try
            {
                Assert.True(mCanConnect("127.0.0.2", port));
                Assert.False(mCanConnect("127.0.0.1", port));
            }
            finally { main.mStop(); }

            // Off is expected to open no listener at all.
            main = mStartServer(MediaServerMode.Off, "", port, false, csv);
            try { Assert.False(mCanConnect("127.0.0.1", port)); }
            finally { main.mStop(); }
        }

        [Fact]
        public void ReadSetAndWrongNo_AreAnsweredAndStored()
        {
            int port = ExtFileDataServerTests.mGetFreePort();
            string csv = mNewCsvPath();
            W_Main main = mStartServer(MediaServerMode.LocalMode, "", port, true, csv);
            try
            {
                string reply = mRequest(main, port, 3, mRequestCsv("3", "", "", "", "", "READONLY"), null);
                Assert.StartsWith("\"3\"\r\n", reply);
                Assert.Contains("\"SUCCESS\"", reply);

                // SET stores the fields given; the next request, with an empty number on source 3,
                // gets record 3 back with them, "SHOW","HIDE" on its third line.
                reply = mRequest(main, port, 3, mRequestCsv("3", "山田", "会議", "15:00", "本社", "SET"), null);
                Assert.Contains("\"SUCCESS\"", reply);
                reply = mRequest(main, port, 3, mRequestCsv("", "", "", "", "", "READONLY"), null);
                Assert.Contains("\"山田\"\r\n\"SHOW\",\"HIDE\"\r\n\"会議\"\r\n\"15:00\"\r\n\"本社\"\r\n\"SUCCESS\"", reply);

                string content = mWaitFileContains(csv, "\"山田\"");
                Assert.Contains("\"3\",\"山田\",\"SHOW\",\"HIDE\",\"会議\",\"15:00\",\"本社\"", content);
                // With the MD5 option on, the .md5.txt file must hold the MD5 hex string of the
                // CSV's exact bytes.
                string md5 = mWaitFileContains(csv + ".md5.txt", "");
                Assert.Equal(MP.mGetDataHashMD5HexString(File.ReadAllBytes(csv)), md5);

                // Number 4 sent on source 3 is answered with ERROR.
                reply = mRequest(main, port, 3, mRequestCsv("4", "", "", "", "", "READONLY"), null);
                Assert.Contains("\"ERROR\"", reply);
            }
            finally { main.mStop(); }
        }

        [Fact]
        public void Users_HashHolderServed_WrongRefused()
        {
            int port = ExtFileDataServerTests.mGetFreePort();
            // The server holds the A1 hash of taro and "secret". The test expects the plain secret
            // to be refused and the hash itself to be served.
            string stored = ExtAuthParameter.CreateFromParameter("taro", "secret", W_Main.strREALM).A1Hash;
            W_Main main = mStartServer(MediaServerMode.LocalMode, "", port, false, mNewCsvPath(), "taro", stored);
            try
            {
                string request = mRequestCsv("5", "", "", "", "", "READONLY");
                Assert.Null(mRequest(main, port, 5, request, new WebCredentialInfo("taro", "secret")));
                Thread.Sleep(300);
                Assert.Contains("\"SUCCESS\"", mRequest(main, port, 5, request, new WebCredentialInfo("taro", stored)));
            }
            finally { main.mStop(); }
        }

        [Fact]
        public void ResetDatabase_EmptiesRecords_AndFolderFailureIsLogged()
        {
            int port = ExtFileDataServerTests.mGetFreePort();
            string csv = mNewCsvPath();
            W_Main main = mStartServer(MediaServerMode.LocalMode, "", port, false, csv);
            try
            {
                mRequest(main, port, 2, mRequestCsv("2", "佐藤", "外出", "", "", "SET"), null);
                mWaitFileContains(csv, "\"佐藤\"");
                // Calls the private reset directly; record 2 must come back with empty fields but
                // still "SHOW","HIDE".
                mInvoke(main, "_mDeleteDatabaseFile");
                mWaitFileContains(csv, "\"2\",\"\",\"SHOW\",\"HIDE\",\"\",\"\",\"\"");

                // With the CSV folder deleted, _mShowDatabaseFolder runs and one mControlLoop pass
                // follows before the log text box is read for the folder error.
                Directory.Delete(Path.GetDirectoryName(csv), true);
                mInvoke(main, "_mShowDatabaseFolder");
                main.mControlLoop();
                Assert.Contains("フォルダを開けません", mGetField<RichTextBox>(main, "rtbLog").Text);
            }
            finally { main.mStop(); }
        }
    }
}
