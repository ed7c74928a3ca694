/*
 * Dialog for choosing which fields (予定, 時刻, 備考) are copied into a template. All three start
 * checked, and OK or Cancel close it through their DialogResult.
 */
using System;
using System.Windows.Forms;

namespace ActivitySchedule
{
    /// <summary>
    /// テンプレートに現在の入力値から取り込む項目（予定・時刻・備考）を選ぶ画面
    /// </summary>
    public partial class W_AddTemplate : Form
    {
        public W_AddTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選ばれた項目を返す（trueの項目は現在の入力値をテンプレートに取り込む）
        /// </summary>
        public void mGetAddType(ref bool bOutYotei, ref bool bOutJikoku, ref bool bOutBikou)
        {
            // Reads the boxes as they are at call time, so call this after ShowDialog returns.
            bOutYotei = cbYotei.Checked;
            bOutJikoku = cbJikoku.Checked;
            bOutBikou = cbBikou.Checked;
        }
    }
}
