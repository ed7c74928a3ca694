/*
 * Main window of the schedule client. It loads the settings XML, picks one save target (server or
 * CSV file) and shows the user's own YoteiData in labels. W_Main_Load runs mStart, which must come
 * before any other instance method because it creates Settings, Log and SaveManager.
 * W_Main_FormClosed runs mStop, which writes the window bounds back and disposes those objects.
 * The reload and edit buttons go through mLoadYotei and mSaveYotei; both redraw the labels with
 * _mShowYotei and report nonzero results through _mShowMessage, and ydCurrentYotei is the state
 * that display, edit dialog and save path share.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ActivitySchedule.Common;
using ActivitySchedule.Settings;
using ActivitySchedule.Yotei;
using L_YoteiCommon;
using Lorrabex.Tools;

namespace ActivitySchedule
{
    /// <summary>
    /// 行動予定のメイン画面（自分の予定を表示し、編集する）
    /// </summary>
    internal partial class W_Main : Form
    {
        // 製品名と著作権表示
        const string strPRODUCT_NAME = "行動予定 (ActivitySchedule)";
        const string strCOPYRIGHT = "Copyright (C) NORVIVAN";
        // 設定ファイル名とテンプレートファイル名
        const string strSETTINGS_FILE_NAME = "ActivityScheduleSettings.xml";
        const string strTEMPLATE_FILE_NAME = "ActivitySchedule.ytidt";
        const string strSETTINGS_ROOT_NAME = "ActivitySchedule";
        // サーバーに名乗る名前
        const string strEXT_NAME = "ActivitySchedule";

        /// <summary>
        /// Settings, Log, SaveManager and ydCurrentYotei all stay null until mStart fills them.
        /// </summary>
        private SettingParam Settings;
        private LogOutputManager Log;
        private YoteiDataSaveManager SaveManager;
        private YoteiData ydCurrentYotei;

        public W_Main()
        {
            InitializeComponent();
        }

        // 設定ファイルのパス
        public static string mGetSettingsFilePath()
        {
            // The file sits in the client's application-data folder as returned by CommonPath.
            return Path.Combine(CommonPath.mGetActivityScheduleAppDataFolderPath(), strSETTINGS_FILE_NAME);
        }

        // 設定を読み込む（ファイルが無い場合は既定値で作成する）
        public static SettingParam mLoadSettings()
        {
            SettingParam LoadParams = new SettingParam();
            // With no file (first run), the defaults are written out at once and returned. An
            // existing file is parsed by SettingParam from its root element, whatever that element
            // is named.
            if (File.Exists(mGetSettingsFilePath()) == false)
            {
                mSaveSettings(LoadParams);
                return LoadParams;
            }
            XmlDocument Doc = new XmlDocument();
            Doc.Load(mGetSettingsFilePath());
            LoadParams.mSetFromXmlElement(Doc.DocumentElement);
            return LoadParams;
        }

        // 設定を保存する
        public static void mSaveSettings(SettingParam SaveParams)
        {
            // XmlDocument.Save does not create folders, so the folder is made first;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(CommonPath.mGetActivityScheduleAppDataFolderPath());
            XmlDocument Doc = new XmlDocument();
            XmlElement Root = Doc.CreateElement(strSETTINGS_ROOT_NAME);
            Doc.AppendChild(Root);
            SaveParams.mGetXmlElement(Doc, Root);
            Doc.Save(mGetSettingsFilePath());
        }

        // 起動：設定・ログ・保存先を準備し、自分の予定を読み込む
        public int mStart(ref string strOutMessage)
        {
            Settings = mLoadSettings();

            FormWindowState WindowState = FormWindowState.Normal;
            int iX = 0, iY = 0, iWidth = 0, iHeight = 0;
            // Saved bounds are applied only when both width and height are positive, so a zero
            // size leaves the default start position. The window state is applied either way.
            Settings.mGetWindowSizeLocHdr().mGetWindowLocSize(ref WindowState, ref iX, ref iY, ref iWidth, ref iHeight);
            if (iWidth > 0 && iHeight > 0)
            {
                this.StartPosition = FormStartPosition.Manual;
                this.Bounds = new System.Drawing.Rectangle(iX, iY, iWidth, iHeight);
            }
            this.WindowState = WindowState;

            // The log writes into rtbLog, which the settings may hide. The WinForms timer (200 ms
            // in the designer) drives Log.mControlLoop on the UI thread.
            Log = new LogOutputManager(this.rtbLog);
            this.rtbLog.Visible = Settings.mGetLogStatus();
            this.tmLog.Start();

            SaveManager = new YoteiDataSaveManager();
            // SaveManager gets the log before a target is set, and exactly one target is chosen
            // from the settings.
            SaveManager.mPrepare(Log);
            if (Settings.mGetSaveTo() == YoteiDataSaveTo.Server)
            {
                WebCredentialInfo Credential = null;
                // Credential stays null when no user name is set.
                if (Settings.mGetAuthUsername() != "")
                {
                    Credential = new WebCredentialInfo(Settings.mGetAuthUsername(), Settings.mGetAuthHash());
                }
                // Address and port are joined as text, e.g. "host" and 7545 give "host:7545". The
                // default number is passed as a string.
                SaveManager.mSetDataTarget_Server(strEXT_NAME,
                    Settings.mGetSavingServerAddr() + ":" + Settings.mGetSavingServerPort().ToString(),
                    Settings.mGetDefaultNo().ToString(), Credential);
            }
            else
            {
                SaveManager.mSetDataTarget_CsvFile(Settings.mGetSavingFilePath());
            }

            // Because the record starts empty with the default number, the labels still show that
            // number if the first load fails.
            ydCurrentYotei = new YoteiData();
            ydCurrentYotei.mSetNo(Settings.mGetDefaultNo());
            return mLoadYotei(ref strOutMessage);
        }

        // 終了：ウィンドウの位置と大きさを設定に書き戻して保存する
        public int mStop()
        {
            // The timer stops first so that tmLog_Tick cannot reach Log after Log is disposed
            // below.
            this.tmLog.Stop();
            // Current bounds and state go into the settings before saving, so the next mStart
            // restores them.
            Settings.mGetWindowSizeLocHdr().mUpdateWindowLocSize(this.WindowState, this.Left, this.Top, this.Width, this.Height);
            mSaveSettings(Settings);
            SaveManager.Dispose();
            Log.Dispose();
            return 0;
        }

        // 自分の予定を読み込んで表示する
        public int mLoadYotei(ref string strOutMessage)
        {
            YoteiData ydLoaded = null;
            int iResult;
            // The using block limits AutoWaitCursor to the load call alone.
            using (new AutoWaitCursor())
            {
                iResult = SaveManager.mLoadYoteiData(Settings.mGetDefaultNo(), ref ydLoaded, ref strOutMessage);
            }
            // On a nonzero result or a null record, the previous record is kept. The labels are
            // redrawn and the code is returned in both cases.
            if (iResult == 0 && ydLoaded != null)
            {
                ydCurrentYotei = ydLoaded;
            }
            _mShowYotei();
            return iResult;
        }

        // 予定を保存し、保存した予定を表示する
        public int mSaveYotei(YoteiData ydInNewYotei, ref string strOutMessage)
        {
            YoteiData ydOldYotei = null;
            int iResult;
            using (new AutoWaitCursor())
            {
                iResult = SaveManager.mSaveYoteiData(ydInNewYotei, ref ydOldYotei, ref strOutMessage);
            }
            // Only a zero result replaces ydCurrentYotei, and it is replaced with a new YoteiData
            // built from the input rather than with the caller's object.
            if (iResult == 0)
            {
                ydCurrentYotei = new YoteiData(ydInNewYotei);
            }
            _mShowYotei();
            return iResult;
        }

        // 現在の予定
        public YoteiData mGetCurrentYotei()
        {
            // Returns a new YoteiData built from the current one, so callers never hold the field
            // itself.
            return new YoteiData(ydCurrentYotei);
        }

        // テンプレートファイルのパス
        public static string mGetTemplateFilePath()
        {
            return Path.Combine(CommonPath.mGetActivityScheduleAppDataFolderPath(), strTEMPLATE_FILE_NAME);
        }

        private void _mShowYotei()
        {
            this.lbNo.Text = ydCurrentYotei.mGetNo().ToString();
            this.lbNamae.Text = ydCurrentYotei.mGetNamae();
            // Any side other than SideA is shown as 裏.
            this.lbNamaePlate.Text = (ydCurrentYotei.mGetNamaePlateSide() == NamaePlateSide.SideA) ? "表" : "裏";
            this.lbYotei.Text = ydCurrentYotei.mGetYotei();
            this.lbJikoku.Text = ydCurrentYotei.mGetJikoku();
            this.lbBikou.Text = ydCurrentYotei.mGetBikou();
        }

        private static void _mShowMessage(int iResult, string strMessage)
        {
            // Zero means success and shows nothing. Otherwise an empty message is replaced by a
            // generic text ending in the code, e.g. a result of 2 ends in "(2)".
            if (iResult != 0)
            {
                MessageBox.Show((strMessage != "") ? strMessage : "予定データを読み書きできませんでした。(" + iResult.ToString() + ")",
                    strPRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void W_Main_Load(object sender, EventArgs e)
        {
            string strMessage = "";
            // A failed start is reported in a dialog, but the window still opens.
            _mShowMessage(mStart(ref strMessage), strMessage);
        }

        private void W_Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            mStop();
        }

        private void tmLog_Tick(object sender, EventArgs e)
        {
            Log.mControlLoop();
        }

        private void btReload_Click(object sender, EventArgs e)
        {
            string strMessage = "";
            _mShowMessage(mLoadYotei(ref strMessage), strMessage);
        }

        // 編集画面を開き、決定したら保存する
        private void btEdit_Click(object sender, EventArgs e)
        {
            YoteiData ydNewYotei = null;
            // The dialog gets the template path and the current record. Cancelling returns before
            // anything is saved.
            using (W_EditYotei frmEdit = new W_EditYotei())
            {
                frmEdit.mPrepare(mGetTemplateFilePath());
                frmEdit.mSetParam(ydCurrentYotei);
                if (frmEdit.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The result is read before the using block disposes the dialog.
                frmEdit.mGetParam(ref ydNewYotei);
            }
            string strMessage = "";
            _mShowMessage(mSaveYotei(ydNewYotei, ref strMessage), strMessage);
        }

        private void btVersion_Click(object sender, EventArgs e)
        {
            using (W_Version frmVersion = new W_Version())
            {
                // The version text comes from the running assembly's version number.
                frmVersion.mPrepare(strPRODUCT_NAME, Assembly.GetExecutingAssembly().GetName().Version.ToString(), strCOPYRIGHT, this.Icon);
                frmVersion.ShowDialog(this);
            }
        }
    }
}
