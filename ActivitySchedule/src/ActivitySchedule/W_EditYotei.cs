/*
 * Implements a dialog for editing one schedule entry through three text boxes (予定, 時刻, 備考), plus a
 * reorderable list of templates that can fill those boxes. mPrepare loads templates from a file
 * path, mSetParam loads the current entry, and mGetParam builds the edited entry after the dialog
 * closes. The templates are held in memory in a YoteiTemplateList. Each edit path shown here ends
 * in _mUpdateYoteiTemplateList, which rebuilds the list box and then calls _mSetControlCondition
 * to enable buttons for the selected index. Templates are written back to the path stored by
 * mPrepare whenever the window closes, whether by OK or Cancel.
 */
using System;
using System.Windows.Forms;
using static ExtServerLib.Tools.Debug;

namespace ActivitySchedule
{
    public partial class W_EditYotei : Form
    {
        // ウィンドウの縦幅：テンプレート表示時
        const int iWINDOW_HEIGHT_WITH_TEMPLATE = 501;
        // ウィンドウの縦幅：テンプレート非表示時
        const int iWINDOW_HEIGHT_WITHOUT_TEMPLATE = 250;

        // テンプレートボタンのテキスト：テンプレートを表示時にセットするテキスト
        const string strTEMPLATE_BUTTON_SHOW = "テンプレートリストを表示(&T)";
        // テンプレートボタンのテキスト：テンプレートを非表示時にセットするテキスト
        const string strTEMPLATE_BUTTON_HIDE = "テンプレートリストを隠す(&T)";

        /// <summary>
        /// Path the templates are saved to on close. It stays empty if mPrepare's load fails,
        /// because mPrepare returns before storing the path.
        /// </summary>
        private string strTemplateFilePath;

        /// <summary>
        /// Copy of the entry passed to mSetParam. mGetParam clones it, so any data the entry holds
        /// beyond the three text fields is carried into the result unchanged.
        /// </summary>
        private ActivitySchedule.Yotei.YoteiData ydOldYotei;

        /// <summary>
        /// Working template list that the list box mirrors. After each refresh, row i of the list
        /// box shows template i.
        /// </summary>
        private ActivitySchedule.YoteiTemplate.YoteiTemplateList ydlYoteiTemplate;

        public W_EditYotei()
        {
            InitializeComponent();

            _mInitialize();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        void _mInitialize()
        {
            strTemplateFilePath = "";

            // Starts as an empty entry, so mGetParam has something to clone even if mSetParam was
            // never called.
            ydOldYotei = new ActivitySchedule.Yotei.YoteiData();

            ydlYoteiTemplate = new ActivitySchedule.YoteiTemplate.YoteiTemplateList();
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        void _mFInalize()
        {
        }

        /// <summary>
        /// 現在入力中の予定の各データをクリアする
        /// </summary>
        /// <returns></returns>
        int _mResetYotei()
        {
            tbYotei.Text = "";
            tbJikoku.Text = "";
            tbBikou.Text = "";

            return 0;
        }

        /// <summary>
        /// 現在の予定データとして保存されている値をテンプレートに加える
        /// </summary>
        /// <returns></returns>
        int _mAddTemplate()
        {
            // Refuses the add once the count reaches the list's maximum and returns 1 without
            // opening the field-choice dialog. For example, with a maximum of 10 and 10 templates,
            // 10 >= 10 blocks the add.
            if (ydlYoteiTemplate.mGetTemplateNum() >= ydlYoteiTemplate.mGetMaxTemplateNum())
            {
                MessageBox.Show($"テンプレート数の上限に達しています。", $"テンプレートの追加");
                return 1;
            }

            // Shows the template panel so the newly added row is visible after the add.
            _mShowHideTemplate(true);

            bool bAddYotei = false;
            bool bAddJikoku = false;
            bool bAddBikou = false;

            // テンプレートに追加するデータの種類を問う確認画面を呼び出す
            W_AddTemplate AddTemplate = new W_AddTemplate();

            // The dialog is disposed on both branches. On Cancel the method returns 1 and nothing
            // is added.
            if (AddTemplate.ShowDialog() == DialogResult.OK)
            {
                // The dialog reports through ref flags which of the three fields to store. A flag
                // left false means that field is stored as inherited.
                AddTemplate.mGetAddType(ref bAddYotei, ref bAddJikoku, ref bAddBikou);

                AddTemplate.Dispose();
            }
            else
            {
                AddTemplate.Dispose();
                return 1;
            }

            // テンプレートに追加する予定データの要素をセットする
            ActivitySchedule.YoteiTemplate.YoteiTemplate ytTemplate = new ActivitySchedule.YoteiTemplate.YoteiTemplate();

            // A chosen field stores the current text box value with inherit false. An unchosen
            // field stores inherit true with an empty string, which _mSelectTemplate treats as
            // leaving the box alone. For example, choosing only 時刻 yields a template that sets
            // only tbJikoku when applied.
            if (bAddYotei)
            {
                ytTemplate.mSetYotei(false, tbYotei.Text);
            }
            else
            {
                ytTemplate.mSetYotei(true, "");
            }

            if (bAddJikoku)
            {
                ytTemplate.mSetJikoku(false, tbJikoku.Text);
            }
            else
            {
                ytTemplate.mSetJikoku(true, "");
            }

            if (bAddBikou)
            {
                ytTemplate.mSetBikou(false, tbBikou.Text);
            }
            else
            {
                ytTemplate.mSetBikou(true, "");
            }

            // テンプレートを追加する
            ydlYoteiTemplate.mAddTemplate(ytTemplate);

            // リストを更新する
            _mUpdateYoteiTemplateList();

            return 0;
        }

        /// <summary>
        /// テンプレートリストから選択されたテンプレートの値を、現在の予定入力値にセットする
        /// </summary>
        /// <returns></returns>
        int _mSelectTemplate()
        {
            // Returns 1 when nothing is selected. The select button is also disabled in that state
            // by _mSetControlCondition.
            int iSelected = lbxTemplate.SelectedIndex;
            if (iSelected == -1)
            {
                return 1;
            }

            // The list box index is used directly as the template index, which relies on the two
            // staying aligned after each refresh. A null result is logged and returns 2.
            ActivitySchedule.YoteiTemplate.YoteiTemplate ytSelected = ydlYoteiTemplate.mGetTemplate(iSelected);
            if (ytSelected == null)
            {
                mWriteComment(enSpace.Error, "W_EditYotei._mSelectTemplate ytSelected is null.");
                return 2;
            }


            // Only fields whose inherit flag is false overwrite a text box. Inherited fields keep
            // whatever the user has already typed.
            bool bIsYoteiInherit = false;
            string strYotei = "";
            ytSelected.mGetYotei(ref bIsYoteiInherit, ref strYotei);
            if (bIsYoteiInherit == false)
            {
                tbYotei.Text = strYotei;
            }

            bool bIsJikokuInherit = false;
            string strJikoku = "";
            ytSelected.mGetJikoku(ref bIsJikokuInherit, ref strJikoku);
            if (bIsJikokuInherit == false)
            {
                tbJikoku.Text = strJikoku;
            }

            bool bIsBikouInherit = false;
            string strBikou = "";
            ytSelected.mGetBikou(ref bIsBikouInherit, ref strBikou);
            if (bIsBikouInherit == false)
            {
                tbBikou.Text = strBikou;
            }

            return 0;
        }

        /// <summary>
        /// テンプレート削除から選択したテンプレートを削除する
        /// </summary>
        /// <returns></returns>
        int _mDeleteTemplate()
        {
            // Confirmation is asked before the selection check, so both Cancel and no selection
            // return 1 and leave the list untouched.
            if (DialogResult.OK != MessageBox.Show($"選択されたテンプレートを削除します。", $"テンプレートの削除", MessageBoxButtons.OKCancel))
            {
                return 1;
            }

            int iSelected = lbxTemplate.SelectedIndex;
            if (iSelected == -1)
            {
                return 1;
            }

            // A nonzero result means the list rejected the index. The error is logged and the list
            // box is not refreshed.
            if (ydlYoteiTemplate.mDeleteTemplate(iSelected) != 0)
            {
                mWriteComment(enSpace.Error, "W_EditYotei._mDeleteTemplate iSelected is error.");

                return 1;
            }

            // The refresh trims the now extra last row and restores the old index if it is still
            // in range. Deleting row 1 of 3 leaves the row that moved into slot 1 selected.
            // Deleting the last row leaves its old index out of range, so no selection is
            // restored.
            _mUpdateYoteiTemplateList();

            return 0;
        }

        /// <summary>
        /// テンプレートを上へ移動する
        /// </summary>
        /// <returns></returns>
        int _mUpTemplate()
        {
            int iSelected = lbxTemplate.SelectedIndex;
            if (iSelected == -1)
            {
                return 1;
            }
            // The top row cannot move up, so this returns 1.
            if (iSelected == 0)
            {
                return 1;
            }

            ydlYoteiTemplate.mForwardTemplate(iSelected);

            _mUpdateYoteiTemplateList();

            // Selection follows the moved row: pressing up with index 2 selected ends with index 1
            // selected. This runs after the refresh, which had first restored index 2.
            lbxTemplate.SelectedIndex = iSelected - 1;

            return 0;
        }

        /// <summary>
        /// テンプレートを下に移動する
        /// </summary>
        /// <returns></returns>
        int _mDownTemplate()
        {
            int iSelected = lbxTemplate.SelectedIndex;
            if (iSelected == -1)
            {
                return 1;
            }

            // The bottom row is judged by the list box count, which equals the template count
            // after each refresh. The last row returns 1.
            int iItemNum = lbxTemplate.Items.Count;
            if (iSelected == iItemNum - 1)
            {
                return 1;
            }

            ydlYoteiTemplate.mBackwardTemplate(iSelected);

            _mUpdateYoteiTemplateList();

            // Selection follows the moved row: pressing down with index 0 selected ends with index
            // 1 selected.
            lbxTemplate.SelectedIndex = iSelected + 1;

            return 0;
        }

        /// <summary>
        /// テンプレートファイルをファイルとしてエクスポートする
        /// </summary>
        /// <returns></returns>
        int _mExportTemplate()
        {
            // ユーザに保存先を訪ねる
            string strUserFilePath = "";
            // The file name is copied out before Dispose. An empty path afterwards means the user
            // cancelled, and the method returns 1.
            SaveFileDialog sfdSaveFileDialog = new SaveFileDialog();
            // The template extension is listed first and all files second. FilterIndex is 1-based,
            // so 1 selects the template extension.
            sfdSaveFileDialog.Filter = "予定データテンプレートファイル( *.ytidt )|*.ytidt|全てのファイル( *.* )|*.*";
            sfdSaveFileDialog.FilterIndex = 1;
            if (sfdSaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                strUserFilePath = sfdSaveFileDialog.FileName;
            }
            sfdSaveFileDialog.Dispose();

            // ユーザは指定しなかった
            if (strUserFilePath == "")
            {
                return 1;
            }

            // 保存する
            if (0 != ydlYoteiTemplate.mSaveToFile(strUserFilePath))
            {
                // Any nonzero save result is reported as a failure and returns 2. Success shows a
                // confirmation and returns 0.
                MessageBox.Show($"ファイルの保存に失敗しました。", $"テンプレートファイルのエクスポート", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 2;
            }
            else
            {
                MessageBox.Show($"テンプレートをファイルへ保存しました。", $"テンプレートのエクスポート");
                return 0;
            }
        }

        /// <summary>
        /// テンプレートファイルをファイルからインポートする
        /// </summary>
        /// <returns></returns>
        int _mImportTemplate()
        {
            // ユーザに開くファイルを尋ねる
            string strUserFilePath = "";
            OpenFileDialog ofdOpenFileDialog = new OpenFileDialog();
            ofdOpenFileDialog.Filter = "予定データテンプレートファイル( *.ytidt )|*.ytidt|全てのファイル( *.* )|*.*";
            ofdOpenFileDialog.FilterIndex = 1;
            if (ofdOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                strUserFilePath = ofdOpenFileDialog.FileName;
            }
            ofdOpenFileDialog.Dispose();

            // ユーザは指定しなかった
            if (strUserFilePath == "")
            {
                return 1;
            }

            // Asks before replacing, because a successful import overwrites the templates in
            // memory, and through the close-time save, the template file as well.
            if (DialogResult.OK != MessageBox.Show($"現在のテンプレートを破棄してテンプレートを読み込みます。よろしいですか？", $"テンプレートファイルのインポート", MessageBoxButtons.OKCancel))
            {
                return 1;
            }

            // Loads into a separate list, so a failed or wrong-version file leaves the current
            // templates untouched. Result 2 is reported as a version mismatch and any other
            // nonzero result as a read failure; both return 2.
            ActivitySchedule.YoteiTemplate.YoteiTemplateList ydlNew = new ActivitySchedule.YoteiTemplate.YoteiTemplateList();
            int iResult = ydlNew.mLoadFromFile(strUserFilePath);
            if (iResult != 0)
            {
                if (iResult == 2)
                {
                    MessageBox.Show($"テンプレートのバージョンが違います。", $"テンプレートファイルのインポート", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return 2;
                }
                else
                {
                    MessageBox.Show($"ファイルの読み込みに失敗しました。", $"テンプレートファイルのインポート", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return 2;
                }
            }

            // Only after a clean load are the new templates copied into the working list and
            // shown.
            ydlYoteiTemplate.mCopy(ydlNew);
            _mUpdateYoteiTemplateList();

            return 0;
        }

        /// <summary>
        /// テンプレートを非常駐の場所に保存する
        /// </summary>
        /// <returns></returns>
        int _mSaveTemplate()
        {
            // Writes to the path stored by mPrepare. Result 2 is shown as a version message, and
            // any failure returns 1. The closing handler ignores this return value, so a failed
            // save does not keep the window open.
            int iResult = ydlYoteiTemplate.mSaveToFile(strTemplateFilePath);
            if (iResult != 0)
            {
                if (iResult == 2)
                {
                    MessageBox.Show($"テンプレートデータの保存に失敗しました。テンプレートのバージョンが違います。", $"エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return 1;
                }
                else
                {
                    MessageBox.Show($"テンプレートデータの保存に失敗しました。", $"エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// テンプレートリストを更新する
        /// </summary>
        /// <returns></returns>
        int _mUpdateYoteiTemplateList()
        {
            // The selection is captured before any rows change, since removing and reinserting
            // items can change it.
            int iItemPrevSelected = lbxTemplate.SelectedIndex;
            
            int iTemplateNum = ydlYoteiTemplate.mGetTemplateNum();
            for (int i = 0; i < iTemplateNum; ++i)
            {
                // Each slot is replaced in place: an existing item at index i is removed and a new
                // wrapper is inserted at i. An index past the end is appended by the insert. A
                // null template is skipped.
                ActivitySchedule.YoteiTemplate.YoteiTemplate ytTemplate = ydlYoteiTemplate.mGetTemplate(i);
                if (ytTemplate != null)
                {
                    lbx_Item_Template itItem = new lbx_Item_Template();
                    itItem.mSetTemplate(ytTemplate);

                    if (i < lbxTemplate.Items.Count)
                    {
                        lbxTemplate.Items.RemoveAt(i);
                    }
                    lbxTemplate.Items.Insert(i, itItem);
                }

                if (i == (iTemplateNum - 1))
                {
                    break;
                }
            }

            // Rows beyond the template count are removed from the end backward, so each removal
            // does not shift the indexes still to be removed. For example, 5 rows and 3 templates
            // removes index 4, then index 3.
            if (iTemplateNum < lbxTemplate.Items.Count)
            {
                for (int i = lbxTemplate.Items.Count - 1; i >= iTemplateNum; --i)
                {
                    lbxTemplate.Items.RemoveAt(i);
                }
            }

            // The previous selection is restored only when it still falls inside the list. An
            // index of -1 or a trimmed index leaves nothing restored.
            if (0<= iItemPrevSelected && iItemPrevSelected < lbxTemplate.Items.Count)
            {
                lbxTemplate.SelectedIndex = iItemPrevSelected;
            }

            // Buttons are re-evaluated for the refreshed rows and selection.
            _mSetControlCondition();

            return 0;
        }

        /// <summary>
        /// コントロールの状態を設定する
        /// </summary>
        /// <returns></returns>
        int _mSetControlCondition()
        {
            // Layout is suspended while the four Enabled flags change and is resumed at the end.
            SuspendLayout();

            bool bSelectTemp = true;
            bool bDeleteTemp = true;
            bool bUp = true;
            bool bDown = true;

            int iItemNum = lbxTemplate.Items.Count;
            int iItemSelcted = lbxTemplate.SelectedIndex;
            // With no selection, all four buttons are disabled.
            if (iItemSelcted == -1)
            {
                bSelectTemp = false;
                bDeleteTemp = false;
                bUp = false;
                bDown = false;
            }

            // Index 0 disables up and the last index disables down. A single row selected at 0
            // disables both. With an empty list, the index -1 also equals iItemNum - 1.
            if (iItemSelcted == 0)
            {
                bUp = false;
            }

            if (iItemSelcted == (iItemNum - 1))
            {
                bDown = false;
            }

            btSelectTemplate.Enabled = bSelectTemp;
            btDeleteTemplate.Enabled = bDeleteTemp;
            btUp.Enabled = bUp;
            btDown.Enabled = bDown;

            ResumeLayout();
            
            return 0;
        }

        /// <summary>
        /// ツールチップのテキストを安全に設定する
        /// </summary>
        /// <param name="TargetControl"></param>
        /// <param name="strToolTipText"></param>
        /// <returns></returns>
        int _mSetToolTipText(Control TargetControl, string strToolTipText)
        {
            string strToolTip = strToolTipText;
            // Text longer than 1000 characters is cut to its first 1000.
            if (strToolTip.Length > 1000)
            {
                strToolTip = strToolTip.Substring(0, 1000);
            }

            // SetToolTip is called only when the text actually changes, since the mouse-move
            // handler calls this on every movement.
            if (toolTip.GetToolTip(TargetControl) != strToolTip)
            {
                toolTip.SetToolTip(TargetControl, strToolTip);
            }

            return 0;
        }

        /// <summary>
        /// テンプレート部分の表示と非表示をセットする
        /// </summary>
        /// <param name="bIsShow"></param>
        /// <returns></returns>
        int _mShowHideTemplate(bool bIsShow)
        {
            // Each branch sets the group box visibility, the matching window height and the button
            // label. The button therefore always names the action its next click performs.
            if (bIsShow == true)
            {
                gbTemplate.Visible = true;
                this.Height = iWINDOW_HEIGHT_WITH_TEMPLATE;
                btShowHideTemplate.Text = strTEMPLATE_BUTTON_HIDE;
            }
            else
            {
                gbTemplate.Visible = false;
                this.Height = iWINDOW_HEIGHT_WITHOUT_TEMPLATE;
                btShowHideTemplate.Text = strTEMPLATE_BUTTON_SHOW;
            }

            return 0;
        }

        /// <summary>
        /// テンプレートボタンが呼び出された処理
        /// </summary>
        /// <returns></returns>
        int _mShowHideTemplate()
        {
            // Toggles based on the current visibility of the template group box.
            if (gbTemplate.Visible == false)
            {
                _mShowHideTemplate(true);
            }
            else
            {
                _mShowHideTemplate(false);
            }

            return 0;
        }

        /// <summary>
        /// テンプレート画面を表示する直前に呼び出し、引数で与えられた情報に基づいて所属画面を初期化する
        /// </summary>
        /// <param name="strInTemplateFilePath"></param>
        /// <returns></returns>
        public int mPrepare(string strInTemplateFilePath)
        {
            // A missing file is not an error: the list stays as created and the path is kept for
            // saving on close. An existing file that fails to load returns 2 before the path is
            // stored, before the list is refreshed and before the panel is hidden.
            if (ExtServerLib.Tools.MP.mGetIsFileExists(strInTemplateFilePath) == true)
            {
                int iResult = ydlYoteiTemplate.mLoadFromFile(strInTemplateFilePath);
                if (iResult != 0)
                {
                    if (iResult == 2)
                    {
                        MessageBox.Show($"テンプレートのバージョンが違います。", $"テンプレートデータの読み込み", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return 2;
                    }
                    else
                    {
                        MessageBox.Show($"ファイルの読み込みに失敗しました。", $"テンプレートデータの読み込み", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return 2;
                    }
                }
            }
            // 読み込めたファイル（または新しいファイル）にだけ保存する
            strTemplateFilePath = strInTemplateFilePath;

            // On success, the list box is filled and the form opens with the template panel
            // hidden.
            _mUpdateYoteiTemplateList();

            _mShowHideTemplate(false);

            return 0;
        }

        /// <summary>
        /// 引数で渡された時点の行動予定データをもとに、初期化する
        /// </summary>
        /// <param name="ytdInCurrentYotei"></param>
        /// <returns></returns>
        public int mSetParam(ActivitySchedule.Yotei.YoteiData ytdInCurrentYotei)
        {
            // A null entry is logged and returns 128 without touching the text boxes.
            if (ytdInCurrentYotei is null)
            {
                mWriteComment(enSpace.Error, "W_EditYotei.mSetParam ytdInCurrentYotei is null.");
                return 128;
            }

            // Kept for mGetParam, which clones this stored copy rather than the caller's object.
            ydOldYotei.mCopy(ytdInCurrentYotei);

            tbYotei.Text = ytdInCurrentYotei.mGetYotei();
            tbJikoku.Text = ytdInCurrentYotei.mGetJikoku();
            tbBikou.Text = ytdInCurrentYotei.mGetBikou();

            return 0;
        }

        /// <summary>
        /// 設定された入力値を取得する
        /// </summary>
        /// <param name="ydOutNewYotei"></param>
        /// <returns></returns>
        public int mGetParam(ref ActivitySchedule.Yotei.YoteiData ydOutNewYotei)
        {
            // The ref argument must be null on entry. A non-null value is logged and returns 128,
            // leaving it unchanged.
            if (!(ydOutNewYotei is null))
            {
                mWriteComment(enSpace.Error, "W_EditYotei.mSetParam ytdInCurrentYotei is not null.");
                return 128;
            }

            // The result is a new object built from the stored copy with the three text box values
            // set on it. The entry passed to mSetParam is not modified here.
            ActivitySchedule.Yotei.YoteiData ydNewYotei = new Yotei.YoteiData(ydOldYotei);

            ydNewYotei.mSetYotei(tbYotei.Text);
            ydNewYotei.mSetJikoku(tbJikoku.Text);
            ydNewYotei.mSetBikou(tbBikou.Text);

            ydOutNewYotei = ydNewYotei;

            return 0;
        }

        /// <summary>
        /// Display wrapper for one template row. It holds a snapshot of the three fields and their
        /// inherit flags, and its ToString supplies both the row text and the tooltip.
        /// </summary>
        private class lbx_Item_Template
        {
            public bool bIsYoteiInherit;
            public string strYotei;

            public bool bIsJikokuInherit;
            public string strJikoku;

            public bool bIsBikouInherit;
            public string strBikou;

            /// <summary>
            /// Fills the fields through the template's ref getters. Later changes to the template
            /// show only after the list is refreshed.
            /// </summary>
            public void mSetTemplate(ActivitySchedule.YoteiTemplate.YoteiTemplate yotei)
            {
                yotei.mGetYotei(ref bIsYoteiInherit, ref strYotei);
                yotei.mGetJikoku(ref bIsJikokuInherit, ref strJikoku);
                yotei.mGetBikou(ref bIsBikouInherit, ref strBikou);
            }

            public override string ToString()
            {
                // An inherited field is shown as a hyphen. For example, 予定 "A", 時刻 inherited and
                // 備考 empty give 予定[A] -- 時刻[-] -- 備考[].
                string strYoteiText = strYotei;
                if (bIsYoteiInherit == true)
                {
                    strYoteiText = "-";
                }

                string strJikokuText = strJikoku;
                if (bIsJikokuInherit == true)
                {
                    strJikokuText = "-";
                }

                string strBikouText = strBikou;
                if (bIsBikouInherit == true)
                {
                    strBikouText = "-";
                }

                return ($"予定[{strYoteiText}] -- 時刻[{strJikokuText}] -- 備考[{strBikouText}]");
            }
        }

        #region Eventハンドラ

        /// <summary>
        /// 保存終了ボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult lets the caller read OK from ShowDialog. Closing still runs the
            // FormClosing handler, which saves the templates.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// キャンセルボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btCancel_Click(object sender, EventArgs e)
        {
            // Cancel discards the text edits, but the closing handler still saves any template
            // changes.
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// クリアボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btReset_Click(object sender, EventArgs e)
        {
            // Clears only the text boxes. The entry stored by mSetParam is kept, so its other data
            // still reaches mGetParam.
            _mResetYotei();
        }

        /// <summary>
        /// テンプレートの追加ボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btAddTemplate_Click(object sender, EventArgs e)
        {
            _mAddTemplate();
        }

        /// <summary>
        /// テンプレート表示ボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btShowHideTemplate_Click(object sender, EventArgs e)
        {
            _mShowHideTemplate();
        }

        /// <summary>
        /// テンプレートを適応ボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btSelectTemplate_Click(object sender, EventArgs e)
        {
            _mSelectTemplate();
        }

        /// <summary>
        /// 上へボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btUp_Click(object sender, EventArgs e)
        {
            _mUpTemplate();
        }

        /// <summary>
        /// 下へボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btDown_Click(object sender, EventArgs e)
        {
            _mDownTemplate();
        }

        /// <summary>
        /// テンプレートを削除ボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btDeleteTemplate_Click(object sender, EventArgs e)
        {
            _mDeleteTemplate();
        }

        /// <summary>
        /// テンプレートをエクスポートボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btExportTemplate_Click(object sender, EventArgs e)
        {
            _mExportTemplate();
        }

        /// <summary>
        /// テンプレートをインポートボタンのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btImportTemplate_Click(object sender, EventArgs e)
        {
            _mImportTemplate();
        }

        /// <summary>
        /// テンプレートリストボックスの選択を変更したときに動作するイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbxTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs on each selection change, including changes made by a refresh or by up and down
            // moves, so the buttons track the selected row.
            _mSetControlCondition();
        }

        /// <summary>
        /// テンプレートリストボックスでマウスが動いた時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbxTemplate_MouseMove(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns a negative value when the pointer is not over a row, and that
            // case clears the tooltip.
            int iItemIndex = lbxTemplate.IndexFromPoint(e.X, e.Y);
            if(iItemIndex < 0)
            {
                _mSetToolTipText(lbxTemplate, "");
                return;
            }

            // The row's ToString text doubles as its tooltip, so a row cut off in the list can be
            // read in full, up to the 1000-character limit.
            string strTip = lbxTemplate.Items[iItemIndex].ToString();
            _mSetToolTipText(lbxTemplate, strTip);
        }

        /// <summary>
        /// ウィンドウが閉じるときのイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void W_EditYotei_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Templates are saved on every close, including Cancel, and the result of the save is
            // ignored.
            _mSaveTemplate();
        }

        #endregion Eventハンドラ
    }
}
