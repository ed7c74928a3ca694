using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActivitySchedule.Common
{
    // バージョン情報画面クラス
    public partial class W_Version : Form
    {
        const int PRODUCTICONSIZE = 48;

        /// <summary>
        /// Running product of every scale pass applied to the form; it starts at 1.0 for an
        /// unscaled form.
        /// </summary>
        float fAutoScaleFactor = 1.0f;                             // 親画面からマークアップにより、フォーム倍率を調整

        public W_Version()
        {
            InitializeComponent();

            _mInitialize();
        }

        // イベントリスナコントローラ
        private void _mInitialize()
        {
        }

        // 完了イベント
        private void _mFInalize()
        {

        }

        // フォームが拡大/縮小されたときの処理
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            // The factor is multiplied in on each pass, so a first pass with Height 1.5 makes it
            // 1.5 and the icon 48 × 1.5 + 0.5 = 72.5, truncated to 72 pixels.
            fAutoScaleFactor = fAutoScaleFactor * AutoScaleFactor.Height;   //高さを元に、画像の大きさ(ダイアログのものは拡大処理を掛けない?)も調整する

            // アイコン拡大処理
            //古いものにより,再び画像生成
            int iIconWidth = (int)(PRODUCTICONSIZE * fAutoScaleFactor + 0.5f);
            if (pbxApplicationIcon.Image != null) pbxApplicationIcon.Image = new Bitmap(pbxApplicationIcon.Image, iIconWidth, iIconWidth);
        }

        // バージョン情報
        public int mPrepare(String strProductName, String strProductVersion, String strCopyright,
                                Icon ProductIcon)
        {
            // プロダクト名称
            lbProductName.Text = strProductName;

            // バージョン
            lbProductVersion.Text = strProductVersion;

            // コピーライト
            lbCopyrightInfo.Text = strCopyright;

            // アイコン
            if (ProductIcon != null) {
                // Adding 0.5 before the int cast rounds to the nearest pixel, and the size uses
                // whatever scaling has been applied before this call.
                int iIconWidth = (int)(PRODUCTICONSIZE * fAutoScaleFactor + 0.5f); //Iconだと、サイズ指定でビットマップ出来ない?
                pbxApplicationIcon.Image = new Bitmap(ProductIcon.ToBitmap(), iIconWidth, iIconWidth);
            }

            return 0;
        }

    }
}
