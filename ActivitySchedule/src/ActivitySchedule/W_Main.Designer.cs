namespace ActivitySchedule
{
    partial class W_Main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.lbCaptionNo = new System.Windows.Forms.Label();
            this.lbCaptionNo.Location = new System.Drawing.Point(12, 12);
            this.lbCaptionNo.Size = new System.Drawing.Size(60, 20);
            this.lbCaptionNo.Text = "No";
            this.lbNo = new System.Windows.Forms.Label();
            this.lbNo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbNo.Location = new System.Drawing.Point(78, 12);
            this.lbNo.Size = new System.Drawing.Size(300, 20);
            this.lbCaptionNamae = new System.Windows.Forms.Label();
            this.lbCaptionNamae.Location = new System.Drawing.Point(12, 38);
            this.lbCaptionNamae.Size = new System.Drawing.Size(60, 20);
            this.lbCaptionNamae.Text = "名前";
            this.lbNamae = new System.Windows.Forms.Label();
            this.lbNamae.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbNamae.Location = new System.Drawing.Point(78, 38);
            this.lbNamae.Size = new System.Drawing.Size(300, 20);
            this.lbCaptionNamaePlate = new System.Windows.Forms.Label();
            this.lbCaptionNamaePlate.Location = new System.Drawing.Point(12, 64);
            this.lbCaptionNamaePlate.Size = new System.Drawing.Size(60, 20);
            this.lbCaptionNamaePlate.Text = "名札";
            this.lbNamaePlate = new System.Windows.Forms.Label();
            this.lbNamaePlate.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbNamaePlate.Location = new System.Drawing.Point(78, 64);
            this.lbNamaePlate.Size = new System.Drawing.Size(300, 20);
            this.lbCaptionYotei = new System.Windows.Forms.Label();
            this.lbCaptionYotei.Location = new System.Drawing.Point(12, 90);
            this.lbCaptionYotei.Size = new System.Drawing.Size(60, 20);
            this.lbCaptionYotei.Text = "予定";
            this.lbYotei = new System.Windows.Forms.Label();
            this.lbYotei.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbYotei.Location = new System.Drawing.Point(78, 90);
            this.lbYotei.Size = new System.Drawing.Size(300, 20);
            this.lbCaptionJikoku = new System.Windows.Forms.Label();
            this.lbCaptionJikoku.Location = new System.Drawing.Point(12, 116);
            this.lbCaptionJikoku.Size = new System.Drawing.Size(60, 20);
            this.lbCaptionJikoku.Text = "時刻";
            this.lbJikoku = new System.Windows.Forms.Label();
            this.lbJikoku.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbJikoku.Location = new System.Drawing.Point(78, 116);
            this.lbJikoku.Size = new System.Drawing.Size(300, 20);
            this.lbCaptionBikou = new System.Windows.Forms.Label();
            this.lbCaptionBikou.Location = new System.Drawing.Point(12, 142);
            this.lbCaptionBikou.Size = new System.Drawing.Size(60, 20);
            this.lbCaptionBikou.Text = "備考";
            this.lbBikou = new System.Windows.Forms.Label();
            this.lbBikou.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbBikou.Location = new System.Drawing.Point(78, 142);
            this.lbBikou.Size = new System.Drawing.Size(300, 20);
            this.btEdit = new System.Windows.Forms.Button();
            this.btEdit.Location = new System.Drawing.Point(12, 170);
            this.btEdit.Size = new System.Drawing.Size(120, 25);
            this.btEdit.Text = "予定の編集(&E)";
            this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
            this.btReload = new System.Windows.Forms.Button();
            this.btReload.Location = new System.Drawing.Point(138, 170);
            this.btReload.Size = new System.Drawing.Size(120, 25);
            this.btReload.Text = "再読み込み(&R)";
            this.btReload.Click += new System.EventHandler(this.btReload_Click);
            this.btVersion = new System.Windows.Forms.Button();
            this.btVersion.Location = new System.Drawing.Point(264, 170);
            this.btVersion.Size = new System.Drawing.Size(120, 25);
            this.btVersion.Text = "バージョン情報(&V)";
            this.btVersion.Click += new System.EventHandler(this.btVersion_Click);
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.rtbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbLog.Location = new System.Drawing.Point(12, 205);
            this.rtbLog.ReadOnly = true;
            this.rtbLog.Size = new System.Drawing.Size(366, 120);
            this.tmLog = new System.Windows.Forms.Timer(this.components);
            this.tmLog.Interval = 200;
            this.tmLog.Tick += new System.EventHandler(this.tmLog_Tick);
            // 
            // W_Main
            // 
            this.ClientSize = new System.Drawing.Size(390, 337);
            this.Controls.Add(this.lbCaptionNo);
            this.Controls.Add(this.lbNo);
            this.Controls.Add(this.lbCaptionNamae);
            this.Controls.Add(this.lbNamae);
            this.Controls.Add(this.lbCaptionNamaePlate);
            this.Controls.Add(this.lbNamaePlate);
            this.Controls.Add(this.lbCaptionYotei);
            this.Controls.Add(this.lbYotei);
            this.Controls.Add(this.lbCaptionJikoku);
            this.Controls.Add(this.lbJikoku);
            this.Controls.Add(this.lbCaptionBikou);
            this.Controls.Add(this.lbBikou);
            this.Controls.Add(this.btEdit);
            this.Controls.Add(this.btReload);
            this.Controls.Add(this.btVersion);
            this.Controls.Add(this.rtbLog);
            this.Text = "行動予定";
            this.Load += new System.EventHandler(this.W_Main_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.W_Main_FormClosed);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lbCaptionNo;
        private System.Windows.Forms.Label lbNo;
        private System.Windows.Forms.Label lbCaptionNamae;
        private System.Windows.Forms.Label lbNamae;
        private System.Windows.Forms.Label lbCaptionNamaePlate;
        private System.Windows.Forms.Label lbNamaePlate;
        private System.Windows.Forms.Label lbCaptionYotei;
        private System.Windows.Forms.Label lbYotei;
        private System.Windows.Forms.Label lbCaptionJikoku;
        private System.Windows.Forms.Label lbJikoku;
        private System.Windows.Forms.Label lbCaptionBikou;
        private System.Windows.Forms.Label lbBikou;
        private System.Windows.Forms.Button btEdit;
        private System.Windows.Forms.Button btReload;
        private System.Windows.Forms.Button btVersion;
        private System.Windows.Forms.RichTextBox rtbLog;
        private System.Windows.Forms.Timer tmLog;
    }
}
