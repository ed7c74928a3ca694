/*
 * Hosts the schedule server in a window. On Load, mStart creates the log and reads the settings.
 * It prepares the schedule file store for 100 entries and prepares the server with source names
 * "1" to "100". It pairs each returned pool with a YoteiDataControl, applies the settings and
 * starts the 100 ms timer. Each tick runs mControlLoop, which services the log, the server and
 * every data control in turn. The settings button edits the shared Settings object, saves it and
 * applies it again, and closing the window runs mStop to tear everything down.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ActivitySchedule;
using ActivitySchedule.Yotei;
using ExtServerLib;
using ExtMediaServerLib;
using Lorrabex.Tools;

namespace ActivityScheduleServer
{
	// 行動予定サーバーのメイン画面（ログを表示し、サーバーを動かす）
	internal partial class W_Main : Form
	{
		// 予定データの件数（ソース名は "1"～この件数）
		public const int iYOTEI_DATA_NUM = 100;
		// 認証のレルム名
		public const string strREALM = "ActivityScheduleServer";
		// 設定ファイル名とログファイル名
		private const string strSETTINGS_FILE_NAME = "ActivityScheduleServerSettings.xml";
		private const string strLOG_FILE_BASE_NAME = "ActivityScheduleServerLog";
		private const string strSETTINGS_ROOT_NAME = "ActivityScheduleServer";

		private LogOutputManager Log;
		private CommonSettingParam Settings;
		private YoteiFileControl yfcFileControl;
		private YoteiDataExtMediaServerControl ServerControl;
		private YoteiDataControl[] DataControls;

		public W_Main()
		{
			InitializeComponent();
		}

		// 設定ファイルのパス
		public static string mGetSettingsFilePath()
		{
			// The settings file lives in the server's application data folder, the same folder
			// that holds the log files.
			return Path.Combine(CommonPath.mGetActivityScheduleServerAppDataFolderPath(), strSETTINGS_FILE_NAME);
		}

		// 設定を読み込む（ファイルが無い場合は既定値）
		public static CommonSettingParam mLoadSettings()
		{
			CommonSettingParam LoadParams = new CommonSettingParam();
			// A missing file yields default settings. A file that cannot be parsed makes Doc.Load
			// throw, and mStart catches that and falls back to defaults.
			if (File.Exists(mGetSettingsFilePath()))
			{
				XmlDocument Doc = new XmlDocument();
				Doc.Load(mGetSettingsFilePath());
				LoadParams.mSetFromXmlElement(Doc.DocumentElement);
			}
			return LoadParams;
		}

		// 設定を保存する
		public static void mSaveSettings(CommonSettingParam SaveParams)
		{
			// The folder is created first because it may not exist on first save; the call does
			// nothing if it already exists.
			Directory.CreateDirectory(CommonPath.mGetActivityScheduleServerAppDataFolderPath());
			XmlDocument Doc = new XmlDocument();
			XmlElement Root = Doc.CreateElement(strSETTINGS_ROOT_NAME);
			Doc.AppendChild(Root);
			SaveParams.mGetXmlElement(Doc, Root);
			Doc.Save(mGetSettingsFilePath());
		}

		// 起動：ログ・設定・予定データ・サーバーを準備して動かす
		public int mStart()
		{
			Log = new LogOutputManager(this.rtbLog);
			Log.mSetLogSettings(true, Path.Combine(CommonPath.mGetActivityScheduleServerAppDataFolderPath(), strLOG_FILE_BASE_NAME));
			try
			{
				Settings = mLoadSettings();
			}
			catch (Exception ex)
			{
				Log.mOutputLog(LogingSpace.enLocalError, "設定ファイルを読み込めません。既定の設定で起動します。" + ex.Message);
				Settings = new CommonSettingParam();
			}

			yfcFileControl = new YoteiFileControl();
			yfcFileControl.mPrepare(iYOTEI_DATA_NUM, Log);

			// Names are one-based text, so index 0 holds "1" and index 99 holds "100".
			string[] strarrSourceNames = new string[iYOTEI_DATA_NUM];
			for (int i = 0; i < strarrSourceNames.Length; i++)
			{
				strarrSourceNames[i] = (i + 1).ToString();
			}
			// Must be null going in, because the server's mPrepare refuses a non-null array and
			// fills it itself.
			FileDataSendConnectionPool[] Pools = null;
			ServerControl = new YoteiDataExtMediaServerControl();
			ServerControl.mPrepare(Log, strarrSourceNames, strREALM, ref Pools);
			// Pool i serves source name i+1, so its data control gets number i+1. For example,
			// Pools[6] serves "7" and is paired with data number 7.
			DataControls = new YoteiDataControl[Pools.Length];
			for (int i = 0; i < Pools.Length; i++)
			{
				DataControls[i] = new YoteiDataControl();
				DataControls[i].mPrepare(i + 1, yfcFileControl, Pools[i], Log);
			}

			// Settings are applied before the timer starts, so the server is configured before the
			// first tick.
			_mApplySettings();
			this.tmControlLoop.Start();
			return 0;
		}

		// 設定を予定データとサーバーに反映する
		private int _mApplySettings()
		{
			string strCsvFilePath = Settings.mGetCsvFilePath();
			// The same CSV path is passed as both the database file and the realtime file. A
			// non-zero result is only logged and startup continues.
			if (yfcFileControl.mLoadYoteiData(strCsvFilePath, strCsvFilePath, Settings.mGetCreateMD5HashFile()) != 0)
			{
				Log.mOutputLog(LogingSpace.enLocalError, "予定データCSVファイルを開けません。-> " + strCsvFilePath);
			}

			MediaServerMode msMode = MediaServerMode.Off;
			string strAddress = "";
			int iPort = -1;
			int iUserCount = 0;
			string[] strarrUserNames = null;
			string[] strarrHashes = null;
			Settings.mGetServerSettingParam().mGetServerParams(ref msMode, ref strAddress, ref iPort);
			Settings.mGetServerSettingParam().mGetAuthParams(ref iUserCount, ref strarrUserNames, ref strarrHashes);
			ExtAuthParameter[] AuthParams = null;
			// With no users configured, AuthParams stays null, and that null also turns
			// authentication bypass on. With two users, a two-entry array is built and bypass is
			// off.
			if (iUserCount > 0)
			{
				AuthParams = new ExtAuthParameter[iUserCount];
				for (int i = 0; i < iUserCount; i++)
				{
					AuthParams[i] = new ExtAuthParameter(strarrUserNames[i], strREALM, strarrHashes[i]);
				}
			}
			return ServerControl.mSetParam(msMode, strAddress, iPort, AuthParams, AuthParams == null);
		}

		// 1周期処理（タイマーから呼ぶ）
		public int mControlLoop()
		{
			// Runs on the UI thread from the timer: log first, then the server's connection
			// handling, then each data control.
			Log.mControlLoop();
			ServerControl.mControlLoop();
			for (int i = 0; i < DataControls.Length; i++)
			{
				DataControls[i].mControlLoop();
			}
			return 0;
		}

		// 予定データベースをリセットする（全件を空にしてCSVに書き込む）
		private void _mDeleteDatabaseFile()
		{
			// Every entry number from 1 to 100 is overwritten with a fresh YoteiData that carries
			// only its number.
			for (int i = 1; i <= iYOTEI_DATA_NUM; i++)
			{
				YoteiData ydEmpty = new YoteiData();
				ydEmpty.mSetNo(i);
				YoteiData ydCurrent = null;
				yfcFileControl.mGetAndSetYoteiData(i, false, ydEmpty, ref ydCurrent);
			}
			Log.mOutputLog(LogingSpace.enOut3, "予定データベースをリセットしました。");
		}

		// 予定データベースの保存先フォルダを開く
		private void _mShowDatabaseFolder()
		{
			try
			{
				// Opens the folder containing the CSV file through the shell; any failure, such as
				// a missing folder, is only logged.
				System.Diagnostics.Process.Start(Path.GetDirectoryName(Settings.mGetCsvFilePath()));
			}
			catch (Exception ex)
			{
				Log.mOutputLog(LogingSpace.enLocalError, "フォルダを開けません。" + ex.Message);
			}
		}

		private void W_Main_Load(object sender, EventArgs e)
		{
			mStart();
			// The start message is shown only when the setting asks for it, after the server is
			// already running.
			if (Settings.mGetShowMessageOnStart())
			{
				MessageBox.Show("行動予定サーバーを起動しました。", this.Text);
			}
		}

		private void tmControlLoop_Tick(object sender, EventArgs e)
		{
			mControlLoop();
		}

		// 設定画面を開き、決定したら保存して反映する
		private void btSettings_Click(object sender, EventArgs e)
		{
			// The dialog is disposed when the block ends. Its two events let it reset the database
			// or open its folder while it is still open.
			using (W_Settings frmSettings = new W_Settings())
			{
				frmSettings.mPrepare(yfcFileControl);
				frmSettings.mSetSettingParam(Settings, strREALM);
				frmSettings.eDeleteDatabaseFile += _mDeleteDatabaseFile;
				frmSettings.eShowDatabaseFolder += _mShowDatabaseFolder;
				// Cancel leaves Settings untouched and skips saving and applying.
				if (frmSettings.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				// New values are written into the existing Settings object, which the rest of the
				// window keeps using.
				frmSettings.mGetNewSettingParam(Settings);
			}
			// Saved before being applied, so the file holds the new values even if the server then
			// fails to start.
			mSaveSettings(Settings);
			_mApplySettings();
		}

		private void W_Main_FormClosed(object sender, FormClosedEventArgs e)
		{
			mStop();
		}

		// 終了：サーバーを止め、予定データを保存する
		public int mStop()
		{
			// The timer stops first, so no tick runs against parts being disposed. Each field is
			// set to null after disposal, so a second call skips it.
			this.tmControlLoop.Stop();
			if (ServerControl != null)
			{
				ServerControl.Dispose();
				ServerControl = null;
			}
			if (yfcFileControl != null)
			{
				yfcFileControl.Dispose();
				yfcFileControl = null;
			}
			if (Log != null)
			{
				// The log is handled last, after the parts that were given it, and gets one more
				// control cycle before it is disposed.
				Log.mControlLoop();
				Log.Dispose();
				Log = null;
			}
			return 0;
		}
	}
}
