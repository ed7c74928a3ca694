/*
 * Collects timestamped log lines in a buffer and, on each periodic mControlLoop call, copies them
 * to a RichTextBox and a dated log file, then empties the buffer. mOutputLog adds entries through
 * _mAddToLogBuffer, and _mAppendLog writes them out, each under a MemoryResourceAutoLock on
 * mrLogMan, which the reset path also takes. The file receives only enOut3 entries. The text box
 * receives communication, warning, error and enOut3 entries, in colour, trimmed to about
 * LOG_MAX_LINE_LENGTH lines. mSetLogSettings must succeed in finding or creating the log folder
 * before file output is turned on.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using ExtServerLib.Tools;
using Lorrabex.Tools;
using System.IO;

// ログ出力管理
namespace ActivitySchedule
{
    // ログ出力管理
    public class LogOutputManager : Lorrabex.Tools.ILogingTool, IDisposable
    {
        // ログ出力最大行数
        const int LOG_MAX_LINE_LENGTH = 1000;

        // 出力処理がないため,出力しない場所をfalseに置き換えて動作
        const bool LOG_SHOW_ONLY_COMM_WARN_ERR_OUTPUT3 = true;  // プロセスとしてのデバッグ出力を表示しない
        /// <summary>
        /// Because LOG_SHOW_ONLY_COMM_WARN_ERR_OUTPUT3 is true, the text box skips any category
        /// other than communication, warning, error and enOut3.
        /// </summary>
        const bool LOG_APPEND_TO_FLE_ONLY_OUTPUT3 = true;       // ファイルへ出力するのは、通信・警告・エラー
        
        // クラスメンバ変数
        private bool bSaveLogFile = false;                          // log file save enable
        /// <summary>
        /// Holds the path prefix only, and the date suffix and .txt are added when the file is
        /// written.
        /// </summary>
        private String strLogFileBasePath = "";                     // log care path

        // Log Box
        private RichTextBox rtbLogTextBox;

        // Log Buffer
        private ExtServerLib.Tools.DataStructure LogBuffer;
        private ExtServerLib.Tools.MemoryResourceManager mrLogMan;

        // コンストラクタ
        public LogOutputManager(RichTextBox InTextBox)
        {
            rtbLogTextBox = InTextBox;
            LogBuffer = new DataStructure();
            mrLogMan = new MemoryResourceManager(1);

            // Starts with an empty buffer and clears any text already in the supplied box.
            _mResetLog();
        }

        // IDispose
        public void Dispose()
        {
            this.Dispose(true);
        }
        // IDisposable用 (GCが動いた際にFinalizeを行う程度で良い)
        protected void Dispose(bool bDisposing)
        {
            // Only the explicit Dispose path releases the buffer and drops the references, and
            // later calls would then reach null fields.
            if (bDisposing) {
                LogBuffer.Dispose();
                LogBuffer = null;

                mrLogMan = null;
                rtbLogTextBox = null;
            }
        }

        // ファイルパス取得(ファイルパスの後に_yyyymmdd を付ける)
        private String _mGetLogFilePath()
        {
            // An empty result tells _mAppendLogToFile to write nothing, both when saving is off
            // and when no base path was set.
            if (bSaveLogFile == false) return "";
            if (strLogFileBasePath == "") return "";

            DateTime tdtNow = DateTime.Now;

            String strYear, strMonth, strDay;
            strYear = tdtNow.Year.ToString("D4");
            strMonth = tdtNow.Month.ToString("D2"); ;
            strDay = tdtNow.Day.ToString("D2"); ;

            // The suffix uses a four-digit year and two-digit month and day, so month 3, day 7
            // gives "_YYYY0307.txt" appended to the base path, starting a new file each calendar
            // day.
            String strOutputFilePath = strLogFileBasePath + "_" + strYear + strMonth + strDay + ".txt";

            return strOutputFilePath;
        }

        // ファイルへの添付
        private int _mAppendLogToFile()
        {
            // フォルダ作る?
            String strFilePath = _mGetLogFilePath();
            if (strFilePath == "") return 0;

            // Open Stream
            StreamWriter file = null;
            try {
                // AppendText creates the file if it is missing, and if opening fails the method
                // returns 1 without writing and the entries stay in the buffer only until the
                // caller clears it.
                file = File.AppendText(strFilePath);
            } catch (Exception ee) {
                Debug.mWriteComment(Debug.enSpace.Error, "LogOutputManager._mAppendLogToFile -> " + ee.Message);
                return 1;
            }

            // Write Log to File
            DataIndex wdi = null;
            LogBuffer.mGetListHeadHdr(ref wdi);
            if (wdi != null) {
                while (wdi != null) {
                    var wlbd = ((LogBufferData)wdi.Data);
                    var wOutputSpace = wlbd.OutputSpace;
                    var wstrOutputText = wlbd.strOutputText;

                    bool bWrite = true;

                    // OUT3以降は,OUT2のセッティングとは別に出力するように変更(本番で流すことを考慮)
                    if (wOutputSpace == LogingSpace.enOut3) { bWrite = true; }
                    else {
                        bWrite = false;
                    }

                    // ファイルに出力
                    if (bWrite) {
                        file.Write(">" + wstrOutputText);
                        file.Write("\r\n");
                    }

                    wdi.mGetNext(ref wdi);
                }

            }
            // The writer is disposed only after the whole list has been walked, which flushes the
            // lines to disk.
            file.Dispose();

            return 0;
        }

        // ログのリセット
        private int _mResetLog()
        {
            using (new MemoryResourceAutoLock(this.mrLogMan))
            {
                // ログ情報クリア
                LogBuffer.mDeleteAllData();

                // 画面に表示しているログも削除
                rtbLogTextBox.Clear();

                return 0;
            }
        }

        // ログ画面へ添付
        private int _mAppendLogToTextBox()
        {
            DataIndex wdi = null;
            LogBuffer.mGetListHeadHdr(ref wdi);
            if (wdi != null) {
                // ReadOnly is turned off while appending and restored to its earlier value
                // afterwards.
                bool b = rtbLogTextBox.ReadOnly;
                rtbLogTextBox.ReadOnly = false;

                while (wdi != null) {
                    var wlbd = ((LogBufferData)wdi.Data);
                    var wOutputSpace = wlbd.OutputSpace;
                    var wstrOutputText = wlbd.strOutputText;

                    bool bAppend = true;

                    if (wOutputSpace == LogingSpace.enLocalComm) { bAppend = true; }
                    else if (wOutputSpace == LogingSpace.enLocalWarn) { bAppend = true; }
                    else if (wOutputSpace == LogingSpace.enLocalError) { bAppend = true; }
                    else if (wOutputSpace == LogingSpace.enOut3) { bAppend = true; }

                    else if (LOG_SHOW_ONLY_COMM_WARN_ERR_OUTPUT3 == false)      // それ以外の出力も出力SCREENに出力する
                {
                        bAppend = true;
                    }
                    else {
                        bAppend = false;
                    }

                    if (bAppend) {
                        // 最大数異常は削除
                        int iLineOverNum = rtbLogTextBox.Lines.Length - LOG_MAX_LINE_LENGTH;
                        if (iLineOverNum > 0) {
                            rtbLogTextBox.Select(0, rtbLogTextBox.GetFirstCharIndexFromLine(iLineOverNum));
                            rtbLogTextBox.SelectedText = "";
                        }

                        // ログ表示
                        rtbLogTextBox.Select(rtbLogTextBox.Text.Length, 0);
                        if (wOutputSpace == LogingSpace.enLocalError || wOutputSpace == LogingSpace.enLocalWarn) { // 異常はあか
                            rtbLogTextBox.SelectionColor = Color.FromArgb(255, 255, 0, 0);
                        } else if (wOutputSpace == LogingSpace.enLocalComm) {                                          // 通信は黒
                            rtbLogTextBox.SelectionColor = Color.FromArgb(255, 0, 0, 0);
                        }
                        else if (wOutputSpace == LogingSpace.enOut3) {                                            // 機器情報等はあお
                            rtbLogTextBox.SelectionColor = Color.FromArgb(255, 0, 0, 255);
                        }
                        else {                                                                                          // かんけい無いものはグレー
                            rtbLogTextBox.SelectionColor = Color.FromArgb(255, 160, 160, 160);
                        }
                        rtbLogTextBox.AppendText(">" + wstrOutputText);
                        rtbLogTextBox.AppendText("\r\n");
                        rtbLogTextBox.Select(rtbLogTextBox.Text.Length, 0);
                        // Each line is followed by scrolling to the end so the newest entry stays
                        // visible.
                        rtbLogTextBox.ScrollToCaret();
                    }
                    wdi.mGetNext(ref wdi);
                }

                rtbLogTextBox.ReadOnly = b;
            }

            return 0;
        }

        // ログの取得
        private int _mAppendLog()
        {
            // ログバッファから文字列を取得(慣れないと見にくいかも. 注意を要する. 非常に複雑になるが、ロックはここまでにしたい)
            using (var mrl = new MemoryResourceAutoLock(this.mrLogMan)) {
                // ログがあるか?.
                DataIndex dindex = null;
                // Checking for a head entry first avoids opening the log file and touching the
                // control when nothing was logged.
                LogBuffer.mGetListHeadHdr(ref dindex);
                if (dindex != null) {
                    // ログをファイルに出力
                    _mAppendLogToFile();

                    // ログをコントロールに出力
                    _mAppendLogToTextBox();

                    // ログ出力が終了したので次のログのために削除
                    LogBuffer.mDeleteAllData();
                }

                return 0;
            }
        }

        // ログバッファへデータ追加
        private int _mAddToLogBuffer(LogingSpace OutputSpace, String strOutputText)
        {
            // ログバッファにデータ追加
            using (var mrl = new MemoryResourceAutoLock(this.mrLogMan)) {
                LogBufferData wlbd = new LogBufferData();
                wlbd.OutputSpace = OutputSpace;
                wlbd.strOutputText = strOutputText;

                // Each entry goes on the tail, so output keeps the order in which mOutputLog was
                // called.
                LogBuffer.mAddDataToTail(wlbd);

                wlbd.Dispose();
                wlbd = null;
                return 0;
            }
        }


        // ファイルへのログ出力 設定
        public int mSetLogSettings(bool bInWriteToFile, String strInLogFileBasePath)
        {
            bool bWriteToFile = false;
            // ログをファイル促進する場合,フォルダが存在しないなら作成
            if (bInWriteToFile && strInLogFileBasePath != "") {
                // logフォルダ確認を行う
                String strBaseFolder = FilePath.mGetDirectoryPathFromFilePath(strInLogFileBasePath);
                if (FileControl.mGetIsDirectoryExists(strBaseFolder) == false) {
                    // CreateDirectory
                    if (FileControl.mCreateDirectory(strBaseFolder) == 0) {
                        bWriteToFile = true;
                    } else {
                        Debug.mWriteComment(Debug.enSpace.Error, "LogOutputManager.mSetLogSettings creating folder is not created.");
                    }
                } else {
                    bWriteToFile = true;
                }
            }

            bSaveLogFile = bWriteToFile;
            // The base path is stored even when writing stays disabled, but _mGetLogFilePath
            // ignores it while bSaveLogFile is false.
            strLogFileBasePath = strInLogFileBasePath;

            return 0;
        }


        //インターフェイス実装
        // ログ出力
        public int mOutputLog(LogingSpace OutputSpace, String strOutputText)
        {
            DateTime tdtNow = DateTime.Now;

            // The prefix is month/day hour:minute:second, all two digits, so month 3, day 7 at
            // 9:05:02 gives "03/07 09:05:02>> ".
            String strOutput = tdtNow.Month.ToString("D2") + "/" + tdtNow.Day.ToString("D2") + " " +
                                tdtNow.Hour.ToString("D2") + ":" + tdtNow.Minute.ToString("D2") + ":" + tdtNow.Second.ToString("D2")
                                + ">> ";
            _mAddToLogBuffer(OutputSpace, strOutput + strOutputText);

            return 0;
        }

        public int mResetLog()
        {
            _mResetLog();

            return 0;
        }

        // 1周期処理
        public int mControlLoop()
        {
            // Called once per cycle by the owner, so entries appear only on the next call and not
            // when they are logged.
            _mAppendLog();

            return 0;
        }

        // ログバッファデータ
        private class LogBufferData : IDataNode, IDisposable
        {
            /// <summary>
            /// New entries default to communication through mInitialize.
            /// </summary>
            public LogingSpace OutputSpace;
            public String strOutputText; //本体

            public LogBufferData()
            {
                mInitialize();
            }
            public void Dispose()
            {
                this.Dispose(true);
            }
            protected void Dispose(bool bDisposing)
            {
            }
            public LogBufferData(LogBufferData Object)
            {
                mCopy(Object);
            }

            public void mCopy(LogBufferData Object)
            {
                OutputSpace = Object.OutputSpace;
                strOutputText = Object.strOutputText;
            }

            public void mInitialize()
            {
                OutputSpace = LogingSpace.enLocalComm;
                strOutputText = "";
            }

            // IDataNode 実装用
            public int mCompareIndex(IDataNode CompareTo)   // インデックスなし.
            {
                // Returning 0 for every pair makes all entries compare equal, so no entry is
                // ordered ahead of another by an index.
                return 0;
            }

            // IDataNode 実装用
            public void mCopyData(IDataNode Original)
            {
                // The cast requires the source node to be a LogBufferData, and any other IDataNode
                // throws.
                mCopy((LogBufferData)Original);
            }

            // IDataNode 実装用
            public Object mCreateNewInstance()
            {
                return new LogBufferData();
            }

            // IDataNode 実装用
            public Object mCopyInstance()
            {
                // The copy constructor goes through mCopy, so the new node has the same category
                // and text.
                return new LogBufferData(this);
            }
        }
    }
}
