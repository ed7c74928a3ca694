/*
 * A modal settings dialog for startup options, the CSV output path, the server mode with its
 * address and port, and a list of server users. The caller calls mPrepare, then mSetSettingParam
 * to copy existing settings into the controls, shows the dialog, and on OK reads the edited values
 * back with mGetNewSettingParam. The server-mode radio buttons show or hide the address and port
 * panels, and the user-list selection enables the add, remove and move buttons. OK checks the port
 * before it closes the dialog. The database reset and open-folder buttons are passed to the owner
 * through two events.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ActivityScheduleServer
{
	internal partial class W_Settings : Form
	{
		// 最大枠数
		private int iMAX_SERVER_MAX_AUTH = 999;
		// 初期値
		private int iDEFAULT_SERVER_PORT = 7545;
		// yfControl
		private IYoteiFileControl yfcControl;
		// レルム名
		private string strRealm;
		// 更新前CSVファイルパス
		private string strOldCsvFilePath;
		// CSVファイルパス更新フラグ
		private bool bCsvFilePathUpdated;
		// 外部提供データベース削除要求
		public event ActivitySchedule.CommonDelegetes.deleCallback eDeleteDatabaseFile;

		// 外部提供データベース保存先を開く要求
		public event ActivitySchedule.CommonDelegetes.deleCallback eShowDatabaseFolder;

		// リストボックスウイジェット用の値
		private class lbx_Item_ServerAuthUsers
		{
			/// <summary>
			/// Pairs a user name with its hash; the list box stores these objects, so reading the
			/// list back casts each item to this type.
			/// </summary>
			public string strUserName;
			public string strHash;

			// リストボックスウィジェットで使う表示文字列の取得
			public override string ToString()
			{
				// The list box shows ToString, so only the name is displayed and the hash stays
				// hidden.
				return this.strUserName;
			}
		}
		// 初期化
		public W_Settings()
		{
			// Windows フォーム デザイナーで必要です。
			InitializeComponent();

			// メンバーの初期化
			this._mInitialize();
		}
		// メンバーの初期化
		private void _mInitialize()
		{
			// Runs after InitializeComponent, so the fields start empty until mPrepare and
			// mSetSettingParam fill them.
			yfcControl = null;
			strRealm = "";
			strOldCsvFilePath = "";
			bCsvFilePathUpdated = false;
		}
		// メンバーの解放
		private void _mFInalize()
		{
			// Drops the reference only; the control object is not disposed here.
			yfcControl = null;
		}
		// サーバーの設定画面の表示状態を変更する
		private int _mSetServerControlCondition()
		{
			// サーバー停止
			if (this.rbServerOff.Checked)
			{
				// アドレスは不要
				this.pnServerAddress.Visible = false;
				// ポートは不要
				this.pnServerPort.Visible = false;
			}
			// ローカル送信モード
			else if (this.rbServerSendLocal.Checked)
			{
				// アドレスは不要
				this.pnServerAddress.Visible = false;
				// ポートは必要
				this.pnServerPort.Visible = true;
			}
			// ネットワーク送信モード
			else if (this.rbServerSendNetwork.Checked)
			{
				// アドレスを表示
				this.pnServerAddress.Visible = true;
				// ポートを表示
				this.pnServerPort.Visible = true;
			}
			// それ以外はすべて非表示
			else
			{
				// アドレスは不要
				this.pnServerAddress.Visible = false;
				// ポートは不要
				this.pnServerPort.Visible = false;
			}

			// Every branch returns 0. When no radio button is checked, both panels are hidden, the
			// same as the stop mode.
			return 0;
		}
		// ユーザー削除の可不可を設定
		private int _mSetServerAuthControlCondition()
		{
			// 追加の可否を設定
			if (this.lbxServerUsers.Items.Count < this.iMAX_SERVER_MAX_AUTH)
			{
				// Add stays enabled while the list holds fewer than 999 entries; at 999 it is
				// disabled.
				this.btServerCredAdd.Enabled = true;
			}
			else
			{
				this.btServerCredAdd.Enabled = false;
			}
			// 削除の可否を設定
			if (this.lbxServerUsers.SelectedIndex != -1)
			{
				this.btServerCredRemove.Enabled = true;
			}
			else
			{
				this.btServerCredRemove.Enabled = false;
			}
			// 上へを設定
			if (this.lbxServerUsers.SelectedIndex != -1 && this.lbxServerUsers.SelectedIndex > 0)
			{
				// Up needs an item above the selection: no selection (-1) or index 0 disables it.
				this.btServerCredUp.Enabled = true;
			}
			else
			{
				this.btServerCredUp.Enabled = false;
			}
			// 下へを設定
			if (this.lbxServerUsers.SelectedIndex != -1 && this.lbxServerUsers.SelectedIndex != this.lbxServerUsers.Items.Count - 1)
			{
				// Down needs an item below the selection: with 3 items, index 2 disables it and
				// index 0 or 1 enables it.
				this.btServerCredDown.Enabled = true;
			}
			else
			{
				this.btServerCredDown.Enabled = false;
			}

			return 0;
		}

		private int _mCheckCsvPathAndShowMessage()
		{
			int iStatus = ExtServerLib.Tools.MP.mGetNetworkDriveStatus(this.lbCsvSavePath.Text);
			// A status of 4 or 1 clears the warning; any other status shows the red notice asking
			// for a UNC path.
			if (iStatus == 4 || iStatus == 1)
			{
				this.lbCsvSavePathMessage.Text = "";
			}
			else
			{
				this.lbCsvSavePathMessage.Text = "（注意）読み込み失敗を回避するため、UNC（ \\\\コンピューター名\\共有フォルダ名\\... ） の形式で指定してください。";
			}
			return 0;
		}
		//　設定画面を初期化する
		public int mPrepare(IYoteiFileControl yfcInControl)
		{
			// ちゃんとした管理者さんか？
			if (yfcInControl == null)
			{
				// A null control is logged and rejected, and any previously stored control is
				// kept.
				ExtServerLib.Tools.Debug.mWriteComment(ExtServerLib.Tools.Debug.enSpace.ActivityScheduleServer, "W_Settings.mPrepare yfcInControl is null.");
				return Resources.RETURN_ARGUMENT_ERROR;
			}
			// 管理者さんを記憶
			this.yfcControl = yfcInControl;

			return 0;
		}

		//　既存の設定を画面に反映する
		public int mSetSettingParam(CommonSettingParam Params, string strInRealm)
		{
			// パラメータチェック
			if (Params == null)
			{
				// Returns before any control is touched, so the form keeps its designer defaults.
				ExtServerLib.Tools.Debug.mWriteComment(ExtServerLib.Tools.Debug.enSpace.ActivityScheduleServer, "W_Settings.mSetSettingParam Params is null.");
				return Resources.RETURN_ARGUMENT_ERROR;
			}
			// レルム名を記憶（新規にユーザーを追加するときに使う）
			this.strRealm = strInRealm;

			bool bFlagAutoStart = false;
			// Only the flag is shown; the hour read here is discarded, and mGetNewSettingParam
			// always writes 10.
			int iHourAutoStart = 10;

			// 起動オプションを取得
			Params.mGetAutoStart(ref bFlagAutoStart, ref iHourAutoStart);

			// 起動オプションを表示
			this.cbAppStartup.Checked = bFlagAutoStart;

			// 起動時にメッセージを表示を表示
			this.cbShowRun.Checked = Params.mGetShowMessageOnStart();

			// md5ファイル作成状態を取得
			this.cbCreateMd5HashFile.Checked = Params.mGetCreateMD5HashFile();

			// サーバー設定を取得
			MediaServerSettingParam cServerSettingParam = Params.mGetServerSettingParam();

			// サーバーの使用状態を画面に表示
			MediaServerMode enMediaServerMode = MediaServerMode.Off;
			string strAddress = "";
			// If the mode read back matches none of the three cases, no radio button is checked
			// and both panels stay hidden.
			int iPort = -1;
			// サーバーの設定を取得
			cServerSettingParam.mGetServerParams(ref enMediaServerMode, ref strAddress, ref iPort);
			// サーバーの起動状態を取得
			if (enMediaServerMode == MediaServerMode.Off)
			{
				// サーバー停止を表示
				this.rbServerOff.Checked = true;
			}
			else if (enMediaServerMode == MediaServerMode.LocalMode)
			{
				// ローカルモードを表示
				this.rbServerSendLocal.Checked = true;
			}
			else if (enMediaServerMode == MediaServerMode.NetworkMode)
			{
				// ネットワークモードを表示
				this.rbServerSendNetwork.Checked = true;
			}
			// アドレスを表示
			this.tbServerAddress.Text = strAddress;
			// ポート番号を表示
			if (iPort < 0)
			{
				// A negative port (the -1 default when none is set) is shown as 7545.
				this.tbServerPort.Text = this.iDEFAULT_SERVER_PORT.ToString();
			}
			else
			{
				this.tbServerPort.Text = iPort.ToString();
			}

			// 外部提供データベース用認証情報を画面に表示
			int iLocalAuthCount = 0;
			string[] arrstrLocalAuthUserName = null;
			string[] arrstrLocalAuthHash = null;
			cServerSettingParam.mGetAuthParams(ref iLocalAuthCount, ref arrstrLocalAuthUserName, ref arrstrLocalAuthHash);

			// サーバー認証情報をすべて削除
			this.lbxServerUsers.Items.Clear();

			// すべてのサーバー認証情報をウィジェット画面に表示
			lbx_Item_ServerAuthUsers lbi = null;
			// Both arrays must be non-null. The loop stops at the shorter array or at 999 entries:
			// 3 names and 2 hashes give 2 items. Null entries become empty strings.
			if (arrstrLocalAuthUserName != null && arrstrLocalAuthHash != null)
			{
				for (int i = 0; i < iMAX_SERVER_MAX_AUTH; i++)
				{
					if (i >= arrstrLocalAuthUserName.Length || i >= arrstrLocalAuthHash.Length)
					{
						break;
					}
					lbi = new lbx_Item_ServerAuthUsers();
					if (arrstrLocalAuthUserName[i] != null)
					{
						lbi.strUserName = arrstrLocalAuthUserName[i];
					}
					else
					{
						lbi.strUserName = "";
					}
					if (arrstrLocalAuthHash[i] != null)
					{
						lbi.strHash = arrstrLocalAuthHash[i];
					}
					else
					{
						lbi.strHash = "";
					}
					this.lbxServerUsers.Items.Add(lbi);
				}
			}

			// CSV出力ファイルパスを取得
			this.strOldCsvFilePath = Params.mGetCsvFilePath();
			// The loaded path is kept, and the updated flag is reset, so a later dialog choice can
			// be told apart from the loaded value.
			this.lbCsvSavePath.Text = this.strOldCsvFilePath;
			this.bCsvFilePathUpdated = false;

			// 状態の制御
			this._mSetServerControlCondition();
			// Runs after the list is filled. After Clear there is no selection, so remove, up and
			// down start disabled.
			this._mSetServerAuthControlCondition();
			// CSV出力ファイルパスをチェックしてメッセージを表示
			this._mCheckCsvPathAndShowMessage();

			return 0;

		}

		// 設定画面の入力値を受け取る
		// OutParams 変更なしで決定した場合は、引数での指定値をそのまま返します。
		public int mGetNewSettingParam(CommonSettingParam OutParams)
		{
			// パラメータチェック
			if (OutParams == null)
			{
				ExtServerLib.Tools.Debug.mWriteComment(ExtServerLib.Tools.Debug.enSpace.ActivityScheduleServer, "W_Settings.mGetNewSettingParam OutParams is null.");
				// Nothing is written to OutParams when it is null.
				return Resources.RETURN_ARGUMENT_ERROR;
			}

			// 起動オプション
			OutParams.mSetAutoStart(this.cbAppStartup.Checked, 10);

			// 起動時にメッセージを表示
			OutParams.mSetShowMessageOnStart(this.cbShowRun.Checked);

			// md5ファイル作成状態を取得
			OutParams.mSetCreateMD5HashFile(this.cbCreateMd5HashFile.Checked);

			// CSV出力ファイルパス
			OutParams.mSetCsvPath(this.lbCsvSavePath.Text);

			// サーバー設定
			MediaServerSettingParam cServerSettingParam = new MediaServerSettingParam();
			// Stays Off if no radio button is checked.
			MediaServerMode enMediaServerMode = MediaServerMode.Off;
			if (this.rbServerOff.Checked)
			{
				enMediaServerMode = MediaServerMode.Off;
			}
			else if (this.rbServerSendLocal.Checked)
			{
				enMediaServerMode = MediaServerMode.LocalMode;
			}
			else if (this.rbServerSendNetwork.Checked)
			{
				enMediaServerMode = MediaServerMode.NetworkMode;
			}
			int iPort = -1;
			if(!int.TryParse(this.tbServerPort.Text, out iPort))
			{
				// Non-numeric text is written as -1. This method does not check the range;
				// btOK_Click does that before the dialog closes.
				iPort = -1;
			}
			cServerSettingParam.mSetServerParams(enMediaServerMode, this.tbServerAddress.Text, iPort);
			string[] strarrLocalAuthUserName = null;
			string[] strarrLocalAuthHash = null;
			int iLocalAuthCount = this.lbxServerUsers.Items.Count;
			// An empty list is passed as count 0 with null arrays, which the loading loop treats
			// as having no users.
			if (iLocalAuthCount > 0)
			{
				strarrLocalAuthUserName = new string[iLocalAuthCount];
				strarrLocalAuthHash = new string[iLocalAuthCount];

				for (int i = 0; i < iLocalAuthCount; i++)
				{
					// Arrays follow the list order, so the up and down buttons decide the order in
					// which users are saved.
					strarrLocalAuthUserName[i] = ((lbx_Item_ServerAuthUsers)this.lbxServerUsers.Items[i]).strUserName;
					strarrLocalAuthHash[i] = ((lbx_Item_ServerAuthUsers)this.lbxServerUsers.Items[i]).strHash;
				}
			}
			cServerSettingParam.mSetAuthParams(iLocalAuthCount, strarrLocalAuthUserName, strarrLocalAuthHash);
			OutParams.mSetServerSettingParam(cServerSettingParam);

			return 0;
		}

		// CSVファイルパス設定ボタンを押したとき
		private void btSetCsvFilePath_Click(object sender, EventArgs e)
		{
			// The starting file name and folder come from the current path. Path methods that
			// throw, for example on invalid characters, fall back to empty strings.
			string strOldCsvFileName = this.lbCsvSavePath.Text;
			string strInitialFileName = "";
			string strInitialFolder = "";
			try
			{
				strInitialFileName = System.IO.Path.GetFileName(strOldCsvFileName);
			}
			catch (Exception)
			{
				strInitialFileName = "";
			}
			try
			{
				strInitialFolder = System.IO.Path.GetDirectoryName(strOldCsvFileName);
			}
			catch (Exception)
			{
				strInitialFolder = "";
			}
			// ダイアログを作成
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "CSVファイル( *.csv )|*.csv|全てのファイル( *.* )|*.*";
			sfd.FilterIndex = 1;
			// ファイル名
			sfd.FileName = strInitialFileName;
			// フォルダ
			sfd.InitialDirectory = strInitialFolder;

			// ファイルを指定
			if (DialogResult.OK == sfd.ShowDialog())
			{
				string strFilePath = sfd.FileName;
				// Only a non-empty choice updates the label, re-runs the UNC check and marks the
				// path as changed.
				if (strFilePath != "")
				{
					this.lbCsvSavePath.Text = strFilePath;
					this._mCheckCsvPathAndShowMessage();
					this.bCsvFilePathUpdated = true;
				}
			}

			// ダイアログを解放
			sfd.Dispose();
		}
		// 予定データベースのリセットボタンを押した時
		private void btResetYoteiDatabase_Click(object sender, EventArgs e)
		{
			// Cancelling the confirmation returns without raising the delete event.
			if (DialogResult.OK != MessageBox.Show("予定データベースがリセットされます。続行しますか？", "確認", MessageBoxButtons.OKCancel))
			{
				return;
			}

			// 外部から予定データベース削除を要求
			this.eDeleteDatabaseFile();

			// Shown once the event handler returns; the delegate gives back no result to check.
			MessageBox.Show("予定データベースをリセットしました。", "確認");
		}

		// 予定データベースファイル保存先を開くボタンを押した時
		private void btOpenDatabaseFolder_Click(object sender, EventArgs e)
		{
			// データベースファイル保存先を開くよう要求
			this.eShowDatabaseFolder();
		}

		// サーバー停止状態が変更されたとき
		private void rbServerOff_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires on both the radio button losing its check and the one gaining
			// it. The panels depend only on the final state, so the repeated call gives the same
			// result.
			this._mSetServerControlCondition();
		}
		// サーバーローカルモードが変更されたとき
		private void rbServerSendLocal_CheckedChanged(object sender, EventArgs e)
		{
			this._mSetServerControlCondition();
		}
		// サーバーネットワークモードが変更されたとき
		private void rbServerSendNetwork_CheckedChanged(object sender, EventArgs e)
		{
			this._mSetServerControlCondition();
		}
		// デフォルトサーバーポートボタンが押されたとき
		private void btServerDefaultPort_Click(object sender, EventArgs e)
		{
			// Only fills the text box; the value is checked when OK is pressed.
			this.tbServerPort.Text = this.iDEFAULT_SERVER_PORT.ToString();
		}
		// 決定ボタンが押された時
		private void btOK_Click(object sender, EventArgs e)
		{
			int iTempPort = -1;
			// Text such as "abc" fails to parse. The port is reset to 7545 and the dialog stays
			// open.
			if (!int.TryParse(this.tbServerPort.Text, out iTempPort))
			{
				MessageBox.Show("サーバーのポート番号が不正です。", "エラー");
				this.tbServerPort.Text = this.iDEFAULT_SERVER_PORT.ToString();
				return;
			}
			// Values outside 1–65535 are rejected the same way; for example, 70000 or 0.
			if (iTempPort < 1 || 65535 < iTempPort)
			{
				MessageBox.Show("サーバーのポート番号が不正です。", "エラー");
				this.tbServerPort.Text = this.iDEFAULT_SERVER_PORT.ToString();
				return;
			}
			// The designer sets no DialogResult on btOK, so only this line closes the dialog with
			// OK.
			this.DialogResult = DialogResult.OK;
		}

		// サーバーユーザーを判定するダイアログを表示して、ユーザーを追加
		private void btServerCredAdd_Click(object sender, EventArgs e)
		{
			// 外部提供データベースサーバー要求ユーザー情報を入力するダイアログを作成
			W_AddServerAuthUser frmAddServerAuthUser = new W_AddServerAuthUser();
			// On cancel the add dialog is disposed and the list is left unchanged.
			if (frmAddServerAuthUser.ShowDialog() != DialogResult.OK)
			{
				frmAddServerAuthUser.Dispose();
				return;
			}
			// ユーザー情報をダイアログから取得
			string strUserName = "";
			string strHash = "";
			// The realm stored by mSetSettingParam is passed in along with refs that receive the
			// new name and hash.
			frmAddServerAuthUser.mGetNewUser(this.strRealm, ref strUserName, ref strHash);
			// ダイアログを解放
			frmAddServerAuthUser.Dispose();

			// ユーザー情報をリストボックスに追加する
			// 追加した後で表示数が制限を超えてしまう場合
			if (this.lbxServerUsers.Items.Count > this.iMAX_SERVER_MAX_AUTH - 1)
			{
				// At 999 entries (count greater than 998) the new user is discarded after the
				// dialog has closed.
				MessageBox.Show("ERROR", "エラー");
				return;
			}
			lbx_Item_ServerAuthUsers lbi = new lbx_Item_ServerAuthUsers();
			lbi.strUserName = strUserName;
			lbi.strHash = strHash;
			this.lbxServerUsers.Items.Add(lbi);
			// Selecting the new last item raises SelectedIndexChanged, which refreshes the button
			// states.
			this.lbxServerUsers.SelectedIndex = this.lbxServerUsers.Items.Count - 1;

		}
		// ユーザー情報を削除する
		private void btServerCredRemove_Click(object sender, EventArgs e)
		{
			// 不測の事態
			if (this.lbxServerUsers.SelectedIndex == -1)
			{
				// Remove is disabled without a selection, so this is only a guard.
				MessageBox.Show("ERROR", "エラー");
				return;
			}
			// 指定のインデックスから消す
			this.lbxServerUsers.Items.RemoveAt(this.lbxServerUsers.SelectedIndex);
		}
		// ユーザー情報の優先度を上げる
		private void btServerCredUp_Click(object sender, EventArgs e)
		{
			int iSelected = this.lbxServerUsers.SelectedIndex;
			// 不測の事態
			if (iSelected == -1)
			{
				MessageBox.Show("ERROR", "エラー");
				return;
			}
			// Moves the item by removing it and reinserting it one slot higher: index 2 moves to
			// 1, and reselecting keeps the focus on the moved user.
			lbx_Item_ServerAuthUsers lbi = (lbx_Item_ServerAuthUsers)this.lbxServerUsers.Items[iSelected];
			this.lbxServerUsers.Items.RemoveAt(iSelected);
			this.lbxServerUsers.Items.Insert(iSelected - 1, lbi);
			this.lbxServerUsers.SelectedIndex = iSelected - 1;
		}
		// ユーザー情報の優先度を下げる
		private void btServerCredDown_Click(object sender, EventArgs e)
		{
			int iSelected = this.lbxServerUsers.SelectedIndex;
			// 不測の事態
			if (iSelected == -1)
			{
				MessageBox.Show("ERROR", "エラー");
				return;
			}
			// Moving down mirrors moving up. Index 0 in a 3-item list moves to 1, and the down
			// button's enabling rule keeps the index within range.
			lbx_Item_ServerAuthUsers lbi = (lbx_Item_ServerAuthUsers)this.lbxServerUsers.Items[iSelected];
			this.lbxServerUsers.Items.RemoveAt(iSelected);
			this.lbxServerUsers.Items.Insert(iSelected + 1, lbi);
			this.lbxServerUsers.SelectedIndex = iSelected + 1;
		}
		// 選択インデックスが変更された時
		private void lbxServerUsers_SelectedIndexChanged(object sender, EventArgs e)
		{
			// ユーザー削除の可不可を設定
			this._mSetServerAuthControlCondition();
		}

		// 解放
		protected override void Dispose(bool disposing)
		{
			// メンバーの解放
			this._mFInalize();

			// Member references are released before the designer components and the base form are
			// disposed.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
