/*
 * Drives the client main window end to end in two storage modes: a CSV file, and a network server
 * started in the same process. Each test writes settings and starts a fresh client through
 * mStartClient, then checks start results, saved records and messages. Some private click handlers
 * open modal dialogs and are invoked by reflection. mAnswerDialog registers a callback for such a
 * dialog before the handler runs, so the test never waits on it. The server test pumps the
 * server's control loop on its own thread and stops that thread before stopping the server.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ActivitySchedule;
using ActivitySchedule.Settings;
using ActivitySchedule.Yotei;
using ActivityScheduleServer;
using ExtServerLib;
using Tests.Server;
using Tests.ServerLib;
using Xunit;
using ClientMain = ActivitySchedule.W_Main;
using ServerMain = ActivityScheduleServer.W_Main;

namespace Tests.Client
{
    public class ClientTests
    {
        /// <summary>
        /// Saves the settings first and only then builds and starts a new window, so the start uses
        /// the chosen target, path, port, default record number and credentials. Result and message
        /// come back through the refs. The window is returned even when the start fails, so the
        /// caller can still stop it.
        /// </summary>
        internal static ClientMain mStartClient(YoteiDataSaveTo saveTo, string csvPath, int port, int no, string user, string hash, ref int result, ref string message)
        {
            var settings = new SettingParam();
            settings.mSetSaveTo(saveTo);
            settings.mSetSavingFilePath(csvPath);
            settings.mSetSavingServerAddr("127.0.0.1");
            settings.mSetSavingServerPort(port);
            settings.mSetDefaultNo(no);
            settings.mSetAuthUsername(user);
            settings.mSetAuthHash(hash);
            ClientMain.mSaveSettings(settings);
            var main = new ClientMain();
            message = "";
            result = main.mStart(ref message);
            return main;
        }

        // モーダル画面が開いたら answer で応答する（応答したらtrueを返す）
        internal static void mAnswerDialog(Func<Form, bool> answer)
        {
            // A Windows Forms timer ticks on the UI thread's message loop, which a modal dialog
            // keeps pumping. The callback therefore still runs while ShowDialog blocks, so it must
            // be registered before the code that opens the dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Every open form is offered to the callback every 100 ms; forms it does not
                // recognize return false and are left alone.
                foreach (Form form in Application.OpenForms)
                {
                    if (answer(form))
                    {
                        // Stopping on the first true makes one registration answer one dialog; if
                        // no form ever matches, the timer keeps ticking.
                        timer.Stop();
                        return;
                    }
                }
            };
            timer.Start();
        }

        [Fact]
        public void CsvTarget_CreatesReadsAndWrites_ReportsMissingFolderAndOversize()
        {
            string csv = ServerTests.mNewCsvPath();
            int result = -1;
            string message = null;
            ClientMain main = mStartClient(YoteiDataSaveTo.CsvFile, csv, 0, 4, "", "", ref result, ref message);
            Assert.Equal(0, result);
            // The first start on a fresh path is expected to create the CSV file and return 0.
            Assert.True(File.Exists(csv));
            YoteiData edited = main.mGetCurrentYotei();
            Assert.Equal(4, edited.mGetNo());
            edited.mSetYotei("外出");
            // The edit is saved and the window stopped, so the second start below must read it
            // back from the file.
            Assert.Equal(0, main.mSaveYotei(edited, ref message));
            main.mStop();

            main = mStartClient(YoteiDataSaveTo.CsvFile, csv, 0, 4, "", "", ref result, ref message);
            Assert.Equal("外出", main.mGetCurrentYotei().mGetYotei());
            main.mStop();

            // The folder csv + ".missing" is never created, so start reports result 2 with the
            // missing-folder message.
            main = mStartClient(YoteiDataSaveTo.CsvFile, Path.Combine(csv + ".missing", "x.csv"), 0, 4, "", "", ref result, ref message);
            Assert.Equal(2, result);
            Assert.Contains("フォルダが存在しません", message);
            main.mStop();

            // 10001 characters overwrite the CSV file, and start then refuses it with result 1 and
            // the file-too-large message.
            File.WriteAllText(csv, new string('x', 10001));
            main = mStartClient(YoteiDataSaveTo.CsvFile, csv, 0, 4, "", "", ref result, ref message);
            Assert.Equal(1, result);
            Assert.Contains("ファイルサイズが大きすぎます", message);
            main.mStop();
        }

        [Fact]
        public void ServerTarget_ReadsAndWritesWithAndWithoutUser_AndTimesOut()
        {
            int port = ExtFileDataServerTests.mGetFreePort();
            // stored is the A1 hash of taro/secret in the server's realm. It is given to the
            // server as the registered user's secret and to the client as its auth hash.
            string stored = ExtAuthParameter.CreateFromParameter("taro", "secret", ServerMain.strREALM).A1Hash;
            string serverCsv = ServerTests.mNewCsvPath();
            // The same scenario runs twice on one port and one server CSV: once with taro
            // registered and sent, once with no user on either side.
            foreach (bool withUser in new[] { true, false })
            {
                ServerMain server = withUser
                    ? ServerTests.mStartServer(MediaServerMode.NetworkMode, "127.0.0.1", port, false, serverCsv, "taro", stored)
                    : ServerTests.mStartServer(MediaServerMode.NetworkMode, "127.0.0.1", port, false, serverCsv);
                bool stop = false;
                // The client's requests are served while this thread keeps calling mControlLoop
                // every 20 ms, until stop is set in finally.
                var loop = new Thread(() => { while (!stop) { server.mControlLoop(); Thread.Sleep(20); } });
                loop.Start();
                try
                {
                    int result = -1;
                    string message = null;
                    ClientMain main = mStartClient(YoteiDataSaveTo.Server, "", port, 6,
                        withUser ? "taro" : "", withUser ? stored : "", ref result, ref message);
                    // message is checked before result so that a failed start shows its text in
                    // the test output.
                    Assert.Equal("", message);
                    Assert.Equal(0, result);
                    Assert.Equal(6, main.mGetCurrentYotei().mGetNo());
                    YoteiData edited = main.mGetCurrentYotei();
                    edited.mSetBikou(withUser ? "with user" : "without user");
                    Assert.Equal(0, main.mSaveYotei(edited, ref message));
                    // Reloading after the save and checking bikou shows the change made the round
                    // trip through the server.
                    Assert.Equal(0, main.mLoadYotei(ref message));
                    Assert.Equal(withUser ? "with user" : "without user", main.mGetCurrentYotei().mGetBikou());
                    main.mStop();
                    // Both runs share the server CSV, so the wait is for this run's own bikou
                    // text.
                    ServerTests.mWaitFileContains(serverCsv, withUser ? "with user" : "without user");
                }
                finally
                {
                    // The pumping thread is stopped and joined before mStop, so mControlLoop is
                    // not called while the server is being stopped.
                    stop = true;
                    loop.Join();
                    server.mStop();
                }
            }

            // Both servers are stopped by now, so a client aimed at the same port gets result 1
            // and the timeout message.
            int timeoutResult = -1;
            string timeoutMessage = null;
            ClientMain alone = mStartClient(YoteiDataSaveTo.Server, "", port, 6, "", "", ref timeoutResult, ref timeoutMessage);
            Assert.Equal(1, timeoutResult);
            Assert.Equal("サーバーへの接続がタイムアウトしました", timeoutMessage);
            alone.mStop();
        }

        [Fact]
        public void EditDialog_CancelKeepsRecord_OkSavesEditedFields()
        {
            string csv = ServerTests.mNewCsvPath();
            int result = -1;
            string message = null;
            ClientMain main = mStartClient(YoteiDataSaveTo.CsvFile, csv, 0, 3, "", "", ref result, ref message);
            try
            {
                // btEdit_Click opens W_EditYotei modally, so this answer is registered before the
                // handler is invoked. It types into the dialog and then cancels.
                mAnswerDialog(form =>
                {
                    if (!(form is W_EditYotei)) return false;
                    ServerTests.mGetField<TextBox>(form, "tbYotei").Text = "canceled";
                    ServerTests.mGetField<Button>(form, "btCancel").PerformClick();
                    return true;
                });
                ServerTests.mInvoke(main, "btEdit_Click", null, EventArgs.Empty);
                // Cancel must leave the record untouched, so the text typed into tbYotei is
                // dropped and yotei stays empty.
                Assert.Equal("", main.mGetCurrentYotei().mGetYotei());

                mAnswerDialog(form =>
                {
                    if (!(form is W_EditYotei)) return false;
                    ServerTests.mGetField<TextBox>(form, "tbBikou").Text = "cleared";
                    // btReset must clear the bikou typed just before it. The three fields are then
                    // filled and confirmed with OK.
                    ServerTests.mGetField<Button>(form, "btReset").PerformClick();
                    Assert.Equal("", ServerTests.mGetField<TextBox>(form, "tbBikou").Text);
                    ServerTests.mGetField<TextBox>(form, "tbYotei").Text = "会議";
                    ServerTests.mGetField<TextBox>(form, "tbJikoku").Text = "10:00";
                    ServerTests.mGetField<TextBox>(form, "tbBikou").Text = "本社";
                    ServerTests.mGetField<Button>(form, "btOK").PerformClick();
                    return true;
                });
                ServerTests.mInvoke(main, "btEdit_Click", null, EventArgs.Empty);
                YoteiData saved = main.mGetCurrentYotei();
                Assert.Equal(3, saved.mGetNo());
                Assert.Equal(new[] { "会議", "10:00", "本社" }, new[] { saved.mGetYotei(), saved.mGetJikoku(), saved.mGetBikou() });
                // The CSV holds the value in double quotes, showing that OK also saved the record
                // to the file.
                Assert.Contains("\"会議\"", File.ReadAllText(csv));
            }
            finally { main.mStop(); }
        }

        [Fact]
        public void VersionDialog_AndWindowPlaceComeBack()
        {
            string csv = ServerTests.mNewCsvPath();
            int result = -1;
            string message = null;
            ClientMain main = mStartClient(YoteiDataSaveTo.CsvFile, csv, 0, 1, "", "", ref result, ref message);
            string shown = null;
            // Reads the product name and version labels and closes the version window, so
            // btVersion_Click can return.
            mAnswerDialog(form =>
            {
                if (!(form is ActivitySchedule.Common.W_Version)) return false;
                shown = ServerTests.mGetField<Label>(form, "lbProductName").Text + " " + ServerTests.mGetField<Label>(form, "lbProductVersion").Text;
                form.Close();
                return true;
            });
            ServerTests.mInvoke(main, "btVersion_Click", null, EventArgs.Empty);
            Assert.Equal("行動予定 (ActivitySchedule) 1.0.0.0", shown);

            // The bounds are set just before mStop and then read from the saved settings, so
            // stopping is expected to store the window's place and size.
            main.Bounds = new System.Drawing.Rectangle(40, 50, 420, 380);
            main.mStop();
            var settings = ClientMain.mLoadSettings();
            FormWindowState state = FormWindowState.Maximized;
            int x = 0, y = 0, w = 0, h = 0;
            // state and the four numbers only receive values here; state is not checked.
            settings.mGetWindowSizeLocHdr().mGetWindowLocSize(ref state, ref x, ref y, ref w, ref h);
            Assert.Equal(new[] { 40, 50, 420, 380 }, new[] { x, y, w, h });

            // A new window started without saving settings again must come back at the stored
            // place and size.
            main = new ClientMain();
            main.mStart(ref message);
            Assert.Equal(new System.Drawing.Rectangle(40, 50, 420, 380), main.Bounds);
            main.mStop();
        }
    }
}
