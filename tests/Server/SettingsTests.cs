/*
 * Exercises the server's settings dialog and the schedule file controller end to end. The dialog
 * tests fill a CommonSettingParam and push it into W_Settings. They then drive its private click
 * handlers and controls through the ServerTests reflection helpers, read the edited values back,
 * and save and reload them through W_Main. The file tests run a YoteiFileControl over temporary
 * CSV paths, dispose it, and start a fresh instance on the same files to check what stayed on
 * disk. They poll with ServerTests.mWaitFileContains instead of reading the file once.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ActivitySchedule.Yotei;
using ActivityScheduleServer;
using ExtServerLib;
using Lorrabex.Tools;
using Xunit;

namespace Tests.Server
{
    public class SettingsTests
    {
        /// <summary>
        /// Log sink handed to YoteiFileControl.mPrepare; it discards every line and reports 0.
        /// </summary>
        private class NullLog : ILogingTool
        {
            public int mOutputLog(LogingSpace OutputSpace, string strOutputText) { return 0; }
        }

        [Fact]
        public void SettingsDialog_KeepsValues_EditsUsers_AndSettingsFileRoundTrips()
        {
            // Each option is set to true or to a distinct value, so the reload at the end shows
            // that each one came through both the dialog and the settings file.
            var settings = new CommonSettingParam();
            settings.mSetAutoStart(true, 10);
            settings.mSetShowMessageOnStart(true);
            settings.mSetCreateMD5HashFile(true);
            settings.mSetCsvPath("/tmp/yotei/a.csv");
            var server = new MediaServerSettingParam();
            server.mSetServerParams(MediaServerMode.NetworkMode, "127.0.0.2", 8000);
            // Three users, each with its own hash; every hash must follow its name through the
            // reorders and the removal below.
            server.mSetAuthParams(3, new[] { "a", "b", "c" }, new[] { "ha", "hb", "hc" });
            settings.mSetServerSettingParam(server);

            using (var dialog = new W_Settings())
            {
                // The test expects 128 when no file controller is given and 0 once one is.
                Assert.Equal(128, dialog.mPrepare(null));
                Assert.Equal(0, dialog.mPrepare(new YoteiFileControl()));
                Assert.Equal(0, dialog.mSetSettingParam(settings, W_Main.strREALM));

                // Each handler acts on the current SelectedIndex, so the index is set before every
                // click. Starting from a b c, the clicks move c up, then move a down, then remove
                // b at index 2.
                var users = ServerTests.mGetField<ListBox>(dialog, "lbxServerUsers");
                users.SelectedIndex = 2;
                ServerTests.mInvoke(dialog, "btServerCredUp_Click", null, EventArgs.Empty);      // a c b
                users.SelectedIndex = 0;
                ServerTests.mInvoke(dialog, "btServerCredDown_Click", null, EventArgs.Empty);    // c a b
                users.SelectedIndex = 2;
                ServerTests.mInvoke(dialog, "btServerCredRemove_Click", null, EventArgs.Empty);  // c a
                // Resets the port field, so the 8000 set above is expected to come back as 7545.
                ServerTests.mInvoke(dialog, "btServerDefaultPort_Click", null, EventArgs.Empty);

                var result = new CommonSettingParam();
                Assert.Equal(0, dialog.mGetNewSettingParam(result));
                // Writes the edited values to the settings file that mLoadSettings reads after the
                // dialog is disposed.
                W_Main.mSaveSettings(result);
            }

            CommonSettingParam loaded = W_Main.mLoadSettings();
            bool autoStart = false;
            int hour = 0;
            loaded.mGetAutoStart(ref autoStart, ref hour);
            Assert.True(autoStart);
            Assert.True(loaded.mGetShowMessageOnStart());
            Assert.True(loaded.mGetCreateMD5HashFile());
            Assert.Equal("/tmp/yotei/a.csv", loaded.mGetCsvFilePath());
            MediaServerMode mode = MediaServerMode.Off;
            string address = null;
            int port = 0, count = 0;
            string[] names = null, hashes = null;
            loaded.mGetServerSettingParam().mGetServerParams(ref mode, ref address, ref port);
            loaded.mGetServerSettingParam().mGetAuthParams(ref count, ref names, ref hashes);
            Assert.Equal(MediaServerMode.NetworkMode, mode);
            Assert.Equal("127.0.0.2", address);
            Assert.Equal(7545, port);
            // Names and hashes stay paired after the moves: c with hc, a with ha.
            Assert.Equal(new[] { "c", "a" }, names);
            Assert.Equal(new[] { "hc", "ha" }, hashes);
        }

        /// <summary>
        /// Queues an answer for a message box. The predicate handles only a form whose type name is
        /// MessageBoxForm: it sets OK as its DialogResult and returns true. For any other form it
        /// returns false.
        /// </summary>
        internal static void mAnswerMessageBox()
        {
            Tests.Client.ClientTests.mAnswerDialog(form =>
            {
                if (form.GetType().Name != "MessageBoxForm") return false;
                form.DialogResult = DialogResult.OK;
                return true;
            });
        }

        [Fact]
        public void SettingsDialog_AddsUserWithRealmHash_RefusesEmptyNameAndBadPort()
        {
            using (var dialog = new W_Settings())
            {
                dialog.mSetSettingParam(new CommonSettingParam(), W_Main.strREALM);
                dialog.Show();
                bool refused = false;
                // The handler presses OK twice on the add-user form. The first press has empty
                // fields and must leave its DialogResult other than OK; the message box answer is
                // queued just before it. The second press comes after the name taro and the
                // password secret are filled in.
                Tests.Client.ClientTests.mAnswerDialog(form =>
                {
                    if (!(form is W_AddServerAuthUser)) return false;
                    mAnswerMessageBox();
                    ServerTests.mGetField<Button>(form, "btOK").PerformClick();
                    refused = form.DialogResult != DialogResult.OK;
                    ServerTests.mGetField<TextBox>(form, "tbUserName").Text = "taro";
                    ServerTests.mGetField<TextBox>(form, "tbPassword").Text = "secret";
                    ServerTests.mGetField<Button>(form, "btOK").PerformClick();
                    return true;
                });
                ServerTests.mInvoke(dialog, "btServerCredAdd_Click", null, EventArgs.Empty);
                Assert.True(refused);

                var port = ServerTests.mGetField<TextBox>(dialog, "tbServerPort");
                // 70000 is above the 65535 TCP port limit, so the test expects the OK handler to
                // show a message, restore 7545 and leave the dialog open.
                port.Text = "70000";
                mAnswerMessageBox();
                ServerTests.mInvoke(dialog, "btOK_Click", null, EventArgs.Empty);
                Assert.Equal("7545", port.Text);
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);

                var result = new CommonSettingParam();
                dialog.mGetNewSettingParam(result);
                int count = 0;
                string[] names = null, hashes = null;
                result.mGetServerSettingParam().mGetAuthParams(ref count, ref names, ref hashes);
                Assert.Equal(new[] { "taro" }, names);
                // The stored hash must equal the A1 hash that ExtAuthParameter derives from the
                // same name, password and W_Main.strREALM.
                Assert.Equal(ExtAuthParameter.CreateFromParameter("taro", "secret", W_Main.strREALM).A1Hash, hashes[0]);
            }
        }

        [Fact]
        public void FileControl_KeepsRecordsAcrossRestart_AndMd5FileFollowsTheOption()
        {
            string csv = ServerTests.mNewCsvPath();
            var control = new YoteiFileControl();
            // Three records are prepared. This first load passes true as its third argument, and
            // the test pairs that with the .md5.txt file existing.
            control.mPrepare(3, new NullLog());
            Assert.Equal(0, control.mLoadYoteiData(csv, csv, true));
            // Waits until the quoted 3 shows up in the CSV before any record is edited.
            ServerTests.mWaitFileContains(csv, "\"3\"");
            var record = new YoteiData();
            record.mSetNo(2);
            record.mSetNamae("鈴木");
            YoteiData previous = null;
            // With false as the second argument the call writes record into slot 2; with true, as
            // below, it reads that slot into the ref argument.
            Assert.Equal(0, control.mGetAndSetYoteiData(2, false, record, ref previous));
            ServerTests.mWaitFileContains(csv, "鈴木");
            Assert.True(File.Exists(csv + ".md5.txt"));
            control.Dispose();

            control = new YoteiFileControl();
            control.mPrepare(3, new NullLog());
            // The second instance loads the same CSV with false, so the checksum file is expected
            // to disappear within about four seconds, which is 40 polls of 100 ms.
            Assert.Equal(0, control.mLoadYoteiData(csv, csv, false));
            YoteiData current = null;
            Assert.Equal(0, control.mGetAndSetYoteiData(2, true, null, ref current));
            Assert.Equal("鈴木", current.mGetNamae());
            for (int i = 0; i < 40 && File.Exists(csv + ".md5.txt"); i++) Thread.Sleep(100);
            Assert.False(File.Exists(csv + ".md5.txt"));
            current = null;
            // Number 4 lies past the three prepared records, and the call is expected to return 1
            // instead of 0.
            Assert.Equal(1, control.mGetAndSetYoteiData(4, true, null, ref current));
            control.Dispose();
        }

        /// <summary>
        /// Writes a record that has only its number and name set, in write mode, and requires a
        /// return of 0.
        /// </summary>
        private static void mSetNamae(YoteiFileControl control, int no, string namae)
        {
            var record = new YoteiData();
            record.mSetNo(no);
            record.mSetNamae(namae);
            YoteiData previous = null;
            Assert.Equal(0, control.mGetAndSetYoteiData(no, false, record, ref previous));
        }

        [Fact]
        public void FileControl_CreatesRealtimeCsv_ReadsDatabaseOnly_AndRetriesFailedSaves()
        {
            string database = ServerTests.mNewCsvPath();
            string realtime = Path.Combine(Path.GetDirectoryName(database), "realtime.csv");
            // 保存先の設定直後に終了しても、まだないCSVは作られる
            var control = new YoteiFileControl();
            // Disposing right after the load must still leave the database CSV on disk. Its bytes
            // are saved so the test can later show that edits never touch it.
            control.mPrepare(3, new NullLog());
            Assert.Equal(0, control.mLoadYoteiData(database, database, false));
            control.Dispose();
            Assert.True(File.Exists(database));
            byte[] stored = File.ReadAllBytes(database);

            control = new YoteiFileControl();
            control.mPrepare(3, new NullLog());
            // The controller reads from the database and writes to realtime.csv in the same
            // folder, and no checksum file is expected next to the database.
            Assert.Equal(0, control.mLoadYoteiData(database, realtime, true));
            Assert.False(File.Exists(database + ".md5.txt"));
            // リアルタイムCSVが作られる前の編集
            mSetNamae(control, 2, "鈴木");
            ServerTests.mWaitFileContains(realtime, "鈴木");
            Assert.Equal(stored, File.ReadAllBytes(database));

            // 他のプロセスが開いている間に保存できなかった編集は、後でやり直される
            using (new FileStream(realtime, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // The exclusive FileShare.None handle makes this save fail. The sleep keeps the
                // file locked while the controller tries, and the name must still reach the file
                // once the handle is closed.
                mSetNamae(control, 2, "佐藤");
                Thread.Sleep(1500);
            }
            ServerTests.mWaitFileContains(realtime, "佐藤");
            control.Dispose();
        }
    }
}
