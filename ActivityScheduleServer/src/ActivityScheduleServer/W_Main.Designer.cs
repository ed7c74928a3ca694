namespace ActivityScheduleServer
{
	internal partial class W_Main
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
			this.rtbLog = new System.Windows.Forms.RichTextBox();
			this.btSettings = new System.Windows.Forms.Button();
			this.tmControlLoop = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// rtbLog
			// 
			this.rtbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.rtbLog.Location = new System.Drawing.Point(12, 41);
			this.rtbLog.ReadOnly = true;
			this.rtbLog.Size = new System.Drawing.Size(560, 308);
			// 
			// btSettings
			// 
			this.btSettings.Location = new System.Drawing.Point(12, 10);
			this.btSettings.Size = new System.Drawing.Size(100, 25);
			this.btSettings.Text = "設定(&S)";
			this.btSettings.Click += new System.EventHandler(this.btSettings_Click);
			// 
			// tmControlLoop
			// 
			this.tmControlLoop.Interval = 100;
			this.tmControlLoop.Tick += new System.EventHandler(this.tmControlLoop_Tick);
			// 
			// W_Main
			// 
			this.ClientSize = new System.Drawing.Size(584, 361);
			this.Controls.Add(this.rtbLog);
			this.Controls.Add(this.btSettings);
			this.Text = "行動予定サーバー";
			this.Load += new System.EventHandler(this.W_Main_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.W_Main_FormClosed);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.RichTextBox rtbLog;
		private System.Windows.Forms.Button btSettings;
		private System.Windows.Forms.Timer tmControlLoop;
	}
}
