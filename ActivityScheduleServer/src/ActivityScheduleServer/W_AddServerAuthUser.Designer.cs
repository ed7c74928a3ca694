namespace ActivityScheduleServer
{
	internal partial class W_AddServerAuthUser
	{
		private void InitializeComponent()
		{
			this.lbUserName = new System.Windows.Forms.Label();
			this.tbUserName = new System.Windows.Forms.TextBox();
			this.lbPassword = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbUserName
			// 
			this.lbUserName.Location = new System.Drawing.Point(12, 15);
			this.lbUserName.Size = new System.Drawing.Size(100, 20);
			this.lbUserName.Text = "ユーザー名(&U)";
			// 
			// tbUserName
			// 
			this.tbUserName.Location = new System.Drawing.Point(118, 12);
			this.tbUserName.Size = new System.Drawing.Size(200, 20);
			// 
			// lbPassword
			// 
			this.lbPassword.Location = new System.Drawing.Point(12, 45);
			this.lbPassword.Size = new System.Drawing.Size(100, 20);
			this.lbPassword.Text = "パスワード(&P)";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(118, 42);
			this.tbPassword.Size = new System.Drawing.Size(200, 20);
			this.tbPassword.UseSystemPasswordChar = true;
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(162, 78);
			this.btOK.Size = new System.Drawing.Size(75, 25);
			this.btOK.Text = "決定";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(243, 78);
			this.btCancel.Size = new System.Drawing.Size(75, 25);
			this.btCancel.Text = "キャンセル";
			// 
			// W_AddServerAuthUser
			// 
			this.AcceptButton = this.btOK;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(330, 115);
			this.Controls.Add(this.lbUserName);
			this.Controls.Add(this.tbUserName);
			this.Controls.Add(this.lbPassword);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ユーザーの追加";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label lbUserName;
		private System.Windows.Forms.TextBox tbUserName;
		private System.Windows.Forms.Label lbPassword;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
	}
}
