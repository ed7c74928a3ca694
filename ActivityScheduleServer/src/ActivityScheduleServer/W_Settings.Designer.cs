namespace ActivityScheduleServer
{
	internal partial class W_Settings
	{
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.tabSettings = new System.Windows.Forms.TabControl();
			this.tabpEnvironment = new System.Windows.Forms.TabPage();
			this.btOpenDatabaseFolder = new System.Windows.Forms.Button();
			this.btResetYoteiDatabase = new System.Windows.Forms.Button();
			this.lbCsvSavePathMessage = new System.Windows.Forms.Label();
			this.btSetCsvFilePath = new System.Windows.Forms.Button();
			this.lbLabelPath = new System.Windows.Forms.Label();
			this.lbCsvSavePath = new System.Windows.Forms.Label();
			this.cbShowRun = new System.Windows.Forms.CheckBox();
			this.cbCreateMd5HashFile = new System.Windows.Forms.CheckBox();
			this.cbAppStartup = new System.Windows.Forms.CheckBox();
			this.tabpServer = new System.Windows.Forms.TabPage();
			this.gbServerUsers = new System.Windows.Forms.GroupBox();
			this.btServerCredDown = new System.Windows.Forms.Button();
			this.btServerCredUp = new System.Windows.Forms.Button();
			this.btServerCredRemove = new System.Windows.Forms.Button();
			this.btServerCredAdd = new System.Windows.Forms.Button();
			this.lbxServerUsers = new System.Windows.Forms.ListBox();
			this.pnServerUsage = new System.Windows.Forms.Panel();
			this.pnServerPort = new System.Windows.Forms.Panel();
			this.btServerDefaultPort = new System.Windows.Forms.Button();
			this.tbServerPort = new System.Windows.Forms.TextBox();
			this.lbServerPort = new System.Windows.Forms.Label();
			this.pnServerAddress = new System.Windows.Forms.Panel();
			this.tbServerAddress = new System.Windows.Forms.TextBox();
			this.lbServerAddress = new System.Windows.Forms.Label();
			this.rbServerSendNetwork = new System.Windows.Forms.RadioButton();
			this.rbServerSendLocal = new System.Windows.Forms.RadioButton();
			this.rbServerOff = new System.Windows.Forms.RadioButton();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.tabSettings.SuspendLayout();
			this.tabpEnvironment.SuspendLayout();
			this.tabpServer.SuspendLayout();
			this.gbServerUsers.SuspendLayout();
			this.pnServerUsage.SuspendLayout();
			this.pnServerPort.SuspendLayout();
			this.pnServerAddress.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabSettings
			// 
			this.tabSettings.Controls.Add(this.tabpEnvironment);
			this.tabSettings.Controls.Add(this.tabpServer);
			this.tabSettings.Location = new System.Drawing.Point(12, 12);
			this.tabSettings.Name = "tabSettings";
			this.tabSettings.SelectedIndex = 0;
			this.tabSettings.Size = new System.Drawing.Size(583, 241);
			this.tabSettings.TabIndex = 0;
			// 
			// tabpEnvironment
			// 
			this.tabpEnvironment.Controls.Add(this.btOpenDatabaseFolder);
			this.tabpEnvironment.Controls.Add(this.btResetYoteiDatabase);
			this.tabpEnvironment.Controls.Add(this.lbCsvSavePathMessage);
			this.tabpEnvironment.Controls.Add(this.btSetCsvFilePath);
			this.tabpEnvironment.Controls.Add(this.lbLabelPath);
			this.tabpEnvironment.Controls.Add(this.lbCsvSavePath);
			this.tabpEnvironment.Controls.Add(this.cbShowRun);
			this.tabpEnvironment.Controls.Add(this.cbCreateMd5HashFile);
			this.tabpEnvironment.Controls.Add(this.cbAppStartup);
			this.tabpEnvironment.Location = new System.Drawing.Point(4, 22);
			this.tabpEnvironment.Name = "tabpEnvironment";
			this.tabpEnvironment.Padding = new System.Windows.Forms.Padding(3);
			this.tabpEnvironment.Size = new System.Drawing.Size(575, 215);
			this.tabpEnvironment.TabIndex = 0;
			this.tabpEnvironment.Text = "環境設定";
			this.tabpEnvironment.UseVisualStyleBackColor = true;
			// 
			// btOpenDatabaseFolder
			// 
			this.btOpenDatabaseFolder.Location = new System.Drawing.Point(333, 181);
			this.btOpenDatabaseFolder.Name = "btOpenDatabaseFolder";
			this.btOpenDatabaseFolder.Size = new System.Drawing.Size(224, 23);
			this.btOpenDatabaseFolder.TabIndex = 12;
			this.btOpenDatabaseFolder.Text = "予定データベースファイル保存先を開く(&O)";
			this.btOpenDatabaseFolder.UseVisualStyleBackColor = true;
			this.btOpenDatabaseFolder.Click += new System.EventHandler(this.btOpenDatabaseFolder_Click);
			// 
			// btResetYoteiDatabase
			// 
			this.btResetYoteiDatabase.Location = new System.Drawing.Point(135, 181);
			this.btResetYoteiDatabase.Name = "btResetYoteiDatabase";
			this.btResetYoteiDatabase.Size = new System.Drawing.Size(184, 23);
			this.btResetYoteiDatabase.TabIndex = 11;
			this.btResetYoteiDatabase.Text = "予定データベースのリセット(&R)";
			this.btResetYoteiDatabase.UseVisualStyleBackColor = true;
			this.btResetYoteiDatabase.Click += new System.EventHandler(this.btResetYoteiDatabase_Click);
			// 
			// lbCsvSavePathMessage
			// 
			this.lbCsvSavePathMessage.AutoSize = true;
			this.lbCsvSavePathMessage.ForeColor = System.Drawing.Color.Red;
			this.lbCsvSavePathMessage.Location = new System.Drawing.Point(18, 168);
			this.lbCsvSavePathMessage.Name = "lbCsvSavePathMessage";
			this.lbCsvSavePathMessage.Size = new System.Drawing.Size(35, 12);
			this.lbCsvSavePathMessage.TabIndex = 10;
			this.lbCsvSavePathMessage.Text = "label1";
			// 
			// btSetCsvFilePath
			// 
			this.btSetCsvFilePath.Location = new System.Drawing.Point(438, 140);
			this.btSetCsvFilePath.Name = "btSetCsvFilePath";
			this.btSetCsvFilePath.Size = new System.Drawing.Size(119, 23);
			this.btSetCsvFilePath.TabIndex = 9;
			this.btSetCsvFilePath.Text = "ファイルを指定(&F)";
			this.btSetCsvFilePath.UseVisualStyleBackColor = true;
			this.btSetCsvFilePath.Click += new System.EventHandler(this.btSetCsvFilePath_Click);
			// 
			// lbLabelPath
			// 
			this.lbLabelPath.AutoSize = true;
			this.lbLabelPath.Location = new System.Drawing.Point(18, 117);
			this.lbLabelPath.Name = "lbLabelPath";
			this.lbLabelPath.Size = new System.Drawing.Size(86, 12);
			this.lbLabelPath.TabIndex = 7;
			this.lbLabelPath.Text = "CSV出力ファイル";
			// 
			// lbCsvSavePath
			// 
			this.lbCsvSavePath.AutoEllipsis = true;
			this.lbCsvSavePath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbCsvSavePath.Location = new System.Drawing.Point(49, 140);
			this.lbCsvSavePath.Name = "lbCsvSavePath";
			this.lbCsvSavePath.Size = new System.Drawing.Size(383, 23);
			this.lbCsvSavePath.TabIndex = 8;
			this.lbCsvSavePath.Text = "label1";
			// 
			// cbShowRun
			// 
			this.cbShowRun.AutoSize = true;
			this.cbShowRun.Location = new System.Drawing.Point(20, 50);
			this.cbShowRun.Name = "cbShowRun";
			this.cbShowRun.Size = new System.Drawing.Size(181, 16);
			this.cbShowRun.TabIndex = 1;
			this.cbShowRun.Text = "起動時にメッセージを表示する(&K)";
			this.cbShowRun.UseVisualStyleBackColor = true;
			// 
			// cbCreateMd5HashFile
			// 
			this.cbCreateMd5HashFile.AutoSize = true;
			this.cbCreateMd5HashFile.Location = new System.Drawing.Point(20, 81);
			this.cbCreateMd5HashFile.Name = "cbCreateMd5HashFile";
			this.cbCreateMd5HashFile.Size = new System.Drawing.Size(185, 16);
			this.cbCreateMd5HashFile.TabIndex = 5;
			this.cbCreateMd5HashFile.Text = "MD5ハッシュファイルを作成する(&M)";
			this.cbCreateMd5HashFile.UseVisualStyleBackColor = true;
			// 
			// cbAppStartup
			// 
			this.cbAppStartup.AutoSize = true;
			this.cbAppStartup.Location = new System.Drawing.Point(20, 19);
			this.cbAppStartup.Name = "cbAppStartup";
			this.cbAppStartup.Size = new System.Drawing.Size(232, 16);
			this.cbAppStartup.TabIndex = 0;
			this.cbAppStartup.Text = "PCログオン後、自動的にソフトを起動する(&S)";
			this.cbAppStartup.UseVisualStyleBackColor = true;
			// 
			// tabpServer
			// 
			this.tabpServer.Controls.Add(this.gbServerUsers);
			this.tabpServer.Controls.Add(this.pnServerUsage);
			this.tabpServer.Location = new System.Drawing.Point(4, 22);
			this.tabpServer.Name = "tabpServer";
			this.tabpServer.Padding = new System.Windows.Forms.Padding(3);
			this.tabpServer.Size = new System.Drawing.Size(575, 215);
			this.tabpServer.TabIndex = 2;
			this.tabpServer.Text = "サーバー設定";
			this.tabpServer.UseVisualStyleBackColor = true;
			// 
			// gbServerUsers
			// 
			this.gbServerUsers.Controls.Add(this.btServerCredDown);
			this.gbServerUsers.Controls.Add(this.btServerCredUp);
			this.gbServerUsers.Controls.Add(this.btServerCredRemove);
			this.gbServerUsers.Controls.Add(this.btServerCredAdd);
			this.gbServerUsers.Controls.Add(this.lbxServerUsers);
			this.gbServerUsers.Location = new System.Drawing.Point(326, 12);
			this.gbServerUsers.Name = "gbServerUsers";
			this.gbServerUsers.Size = new System.Drawing.Size(243, 189);
			this.gbServerUsers.TabIndex = 1;
			this.gbServerUsers.TabStop = false;
			this.gbServerUsers.Text = "ユーザー一覧";
			// 
			// btServerCredDown
			// 
			this.btServerCredDown.Location = new System.Drawing.Point(153, 153);
			this.btServerCredDown.Name = "btServerCredDown";
			this.btServerCredDown.Size = new System.Drawing.Size(75, 23);
			this.btServerCredDown.TabIndex = 4;
			this.btServerCredDown.Text = "下へ(&D)";
			this.btServerCredDown.UseVisualStyleBackColor = true;
			this.btServerCredDown.Click += new System.EventHandler(this.btServerCredDown_Click);
			// 
			// btServerCredUp
			// 
			this.btServerCredUp.Location = new System.Drawing.Point(153, 124);
			this.btServerCredUp.Name = "btServerCredUp";
			this.btServerCredUp.Size = new System.Drawing.Size(75, 23);
			this.btServerCredUp.TabIndex = 3;
			this.btServerCredUp.Text = "上へ(&U)";
			this.btServerCredUp.UseVisualStyleBackColor = true;
			this.btServerCredUp.Click += new System.EventHandler(this.btServerCredUp_Click);
			// 
			// btServerCredRemove
			// 
			this.btServerCredRemove.Location = new System.Drawing.Point(153, 47);
			this.btServerCredRemove.Name = "btServerCredRemove";
			this.btServerCredRemove.Size = new System.Drawing.Size(75, 23);
			this.btServerCredRemove.TabIndex = 2;
			this.btServerCredRemove.Text = "削除(&R)";
			this.btServerCredRemove.UseVisualStyleBackColor = true;
			this.btServerCredRemove.Click += new System.EventHandler(this.btServerCredRemove_Click);
			// 
			// btServerCredAdd
			// 
			this.btServerCredAdd.Location = new System.Drawing.Point(153, 18);
			this.btServerCredAdd.Name = "btServerCredAdd";
			this.btServerCredAdd.Size = new System.Drawing.Size(75, 23);
			this.btServerCredAdd.TabIndex = 1;
			this.btServerCredAdd.Text = "追加(&A)";
			this.btServerCredAdd.UseVisualStyleBackColor = true;
			this.btServerCredAdd.Click += new System.EventHandler(this.btServerCredAdd_Click);
			// 
			// lbxServerUsers
			// 
			this.lbxServerUsers.FormattingEnabled = true;
			this.lbxServerUsers.ItemHeight = 12;
			this.lbxServerUsers.Location = new System.Drawing.Point(6, 18);
			this.lbxServerUsers.Name = "lbxServerUsers";
			this.lbxServerUsers.Size = new System.Drawing.Size(141, 160);
			this.lbxServerUsers.TabIndex = 0;
			this.lbxServerUsers.SelectedIndexChanged += new System.EventHandler(this.lbxServerUsers_SelectedIndexChanged);
			// 
			// pnServerUsage
			// 
			this.pnServerUsage.Controls.Add(this.pnServerPort);
			this.pnServerUsage.Controls.Add(this.pnServerAddress);
			this.pnServerUsage.Controls.Add(this.rbServerSendNetwork);
			this.pnServerUsage.Controls.Add(this.rbServerSendLocal);
			this.pnServerUsage.Controls.Add(this.rbServerOff);
			this.pnServerUsage.Location = new System.Drawing.Point(3, 14);
			this.pnServerUsage.Name = "pnServerUsage";
			this.pnServerUsage.Size = new System.Drawing.Size(323, 187);
			this.pnServerUsage.TabIndex = 0;
			// 
			// pnServerPort
			// 
			this.pnServerPort.Controls.Add(this.btServerDefaultPort);
			this.pnServerPort.Controls.Add(this.tbServerPort);
			this.pnServerPort.Controls.Add(this.lbServerPort);
			this.pnServerPort.Location = new System.Drawing.Point(3, 148);
			this.pnServerPort.Name = "pnServerPort";
			this.pnServerPort.Size = new System.Drawing.Size(314, 25);
			this.pnServerPort.TabIndex = 4;
			// 
			// btServerDefaultPort
			// 
			this.btServerDefaultPort.Location = new System.Drawing.Point(170, 2);
			this.btServerDefaultPort.Name = "btServerDefaultPort";
			this.btServerDefaultPort.Size = new System.Drawing.Size(144, 23);
			this.btServerDefaultPort.TabIndex = 4;
			this.btServerDefaultPort.Text = "デフォルトのポート番号(&I)";
			this.btServerDefaultPort.UseVisualStyleBackColor = true;
			this.btServerDefaultPort.Click += new System.EventHandler(this.btServerDefaultPort_Click);
			// 
			// tbServerPort
			// 
			this.tbServerPort.Location = new System.Drawing.Point(102, 3);
			this.tbServerPort.MaxLength = 5;
			this.tbServerPort.Name = "tbServerPort";
			this.tbServerPort.Size = new System.Drawing.Size(47, 19);
			this.tbServerPort.TabIndex = 3;
			// 
			// lbServerPort
			// 
			this.lbServerPort.AutoSize = true;
			this.lbServerPort.Location = new System.Drawing.Point(17, 6);
			this.lbServerPort.Name = "lbServerPort";
			this.lbServerPort.Size = new System.Drawing.Size(72, 12);
			this.lbServerPort.TabIndex = 2;
			this.lbServerPort.Text = "ポート番号(&P)";
			// 
			// pnServerAddress
			// 
			this.pnServerAddress.Controls.Add(this.tbServerAddress);
			this.pnServerAddress.Controls.Add(this.lbServerAddress);
			this.pnServerAddress.Location = new System.Drawing.Point(3, 116);
			this.pnServerAddress.Name = "pnServerAddress";
			this.pnServerAddress.Size = new System.Drawing.Size(303, 25);
			this.pnServerAddress.TabIndex = 3;
			// 
			// tbServerAddress
			// 
			this.tbServerAddress.Location = new System.Drawing.Point(120, 3);
			this.tbServerAddress.MaxLength = 100;
			this.tbServerAddress.Name = "tbServerAddress";
			this.tbServerAddress.Size = new System.Drawing.Size(152, 19);
			this.tbServerAddress.TabIndex = 1;
			// 
			// lbServerAddress
			// 
			this.lbServerAddress.AutoSize = true;
			this.lbServerAddress.Location = new System.Drawing.Point(17, 6);
			this.lbServerAddress.Name = "lbServerAddress";
			this.lbServerAddress.Size = new System.Drawing.Size(96, 12);
			this.lbServerAddress.TabIndex = 0;
			this.lbServerAddress.Text = "サーバーアドレス(&S)";
			// 
			// rbServerSendNetwork
			// 
			this.rbServerSendNetwork.AutoSize = true;
			this.rbServerSendNetwork.Location = new System.Drawing.Point(19, 71);
			this.rbServerSendNetwork.Name = "rbServerSendNetwork";
			this.rbServerSendNetwork.Size = new System.Drawing.Size(131, 16);
			this.rbServerSendNetwork.TabIndex = 2;
			this.rbServerSendNetwork.TabStop = true;
			this.rbServerSendNetwork.Text = "サーバーを起動する(&N)";
			this.rbServerSendNetwork.UseVisualStyleBackColor = true;
			this.rbServerSendNetwork.CheckedChanged += new System.EventHandler(this.rbServerSendNetwork_CheckedChanged);
			// 
			// rbServerSendLocal
			// 
			this.rbServerSendLocal.AutoSize = true;
			this.rbServerSendLocal.Location = new System.Drawing.Point(19, 45);
			this.rbServerSendLocal.Name = "rbServerSendLocal";
			this.rbServerSendLocal.Size = new System.Drawing.Size(172, 16);
			this.rbServerSendLocal.TabIndex = 1;
			this.rbServerSendLocal.TabStop = true;
			this.rbServerSendLocal.Text = "このPC上でデータを受信する(&L)";
			this.rbServerSendLocal.UseVisualStyleBackColor = true;
			this.rbServerSendLocal.Visible = false;
			this.rbServerSendLocal.CheckedChanged += new System.EventHandler(this.rbServerSendLocal_CheckedChanged);
			// 
			// rbServerOff
			// 
			this.rbServerOff.AutoSize = true;
			this.rbServerOff.Location = new System.Drawing.Point(19, 19);
			this.rbServerOff.Name = "rbServerOff";
			this.rbServerOff.Size = new System.Drawing.Size(131, 16);
			this.rbServerOff.TabIndex = 0;
			this.rbServerOff.TabStop = true;
			this.rbServerOff.Text = "サーバーを停止する(&O)";
			this.rbServerOff.UseVisualStyleBackColor = true;
			this.rbServerOff.CheckedChanged += new System.EventHandler(this.rbServerOff_CheckedChanged);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(520, 259);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "キャンセル";
			this.btCancel.UseVisualStyleBackColor = true;
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(439, 259);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 3;
			this.btOK.Text = "決定";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// W_Settings
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(607, 294);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.tabSettings);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "W_Settings";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "設定";
			this.tabSettings.ResumeLayout(false);
			this.tabpEnvironment.ResumeLayout(false);
			this.tabpEnvironment.PerformLayout();
			this.tabpServer.ResumeLayout(false);
			this.gbServerUsers.ResumeLayout(false);
			this.pnServerUsage.ResumeLayout(false);
			this.pnServerUsage.PerformLayout();
			this.pnServerPort.ResumeLayout(false);
			this.pnServerPort.PerformLayout();
			this.pnServerAddress.ResumeLayout(false);
			this.pnServerAddress.PerformLayout();
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.TabControl tabSettings;
		private System.Windows.Forms.TabPage tabpEnvironment;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.CheckBox cbAppStartup;
		private System.Windows.Forms.CheckBox cbCreateMd5HashFile;
		private System.Windows.Forms.TabPage tabpServer;
		private System.Windows.Forms.GroupBox gbServerUsers;
		private System.Windows.Forms.Button btServerCredDown;
		private System.Windows.Forms.Button btServerCredUp;
		private System.Windows.Forms.Button btServerCredRemove;
		private System.Windows.Forms.Button btServerCredAdd;
		private System.Windows.Forms.ListBox lbxServerUsers;
		private System.Windows.Forms.Panel pnServerUsage;
		private System.Windows.Forms.Panel pnServerPort;
		private System.Windows.Forms.TextBox tbServerPort;
		private System.Windows.Forms.Label lbServerPort;
		private System.Windows.Forms.Panel pnServerAddress;
		private System.Windows.Forms.TextBox tbServerAddress;
		private System.Windows.Forms.Label lbServerAddress;
		private System.Windows.Forms.RadioButton rbServerSendNetwork;
		private System.Windows.Forms.RadioButton rbServerSendLocal;
		private System.Windows.Forms.RadioButton rbServerOff;
		private System.Windows.Forms.Button btServerDefaultPort;
		private System.Windows.Forms.Button btSetCsvFilePath;
		private System.Windows.Forms.Label lbLabelPath;
		private System.Windows.Forms.Label lbCsvSavePath;
		private System.Windows.Forms.CheckBox cbShowRun;
		private System.Windows.Forms.Label lbCsvSavePathMessage;
		private System.Windows.Forms.Button btOpenDatabaseFolder;
		private System.Windows.Forms.Button btResetYoteiDatabase;
	}
}
