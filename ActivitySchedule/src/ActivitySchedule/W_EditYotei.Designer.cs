namespace ActivitySchedule
{
    partial class W_EditYotei
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            _mFInalize();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tbYotei = new System.Windows.Forms.TextBox();
            this.lbYotei = new System.Windows.Forms.Label();
            this.lbJikoku = new System.Windows.Forms.Label();
            this.tbJikoku = new System.Windows.Forms.TextBox();
            this.lbBikou = new System.Windows.Forms.Label();
            this.tbBikou = new System.Windows.Forms.TextBox();
            this.btReset = new System.Windows.Forms.Button();
            this.btAddTemplate = new System.Windows.Forms.Button();
            this.lbxTemplate = new System.Windows.Forms.ListBox();
            this.btSelectTemplate = new System.Windows.Forms.Button();
            this.btDeleteTemplate = new System.Windows.Forms.Button();
            this.btUp = new System.Windows.Forms.Button();
            this.btDown = new System.Windows.Forms.Button();
            this.gbTemplate = new System.Windows.Forms.GroupBox();
            this.btImportTemplate = new System.Windows.Forms.Button();
            this.btExportTemplate = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btShowHideTemplate = new System.Windows.Forms.Button();
            this.gbTemplate.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbYotei
            // 
            this.tbYotei.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.tbYotei.Location = new System.Drawing.Point(15, 28);
            this.tbYotei.MaxLength = 50;
            this.tbYotei.Name = "tbYotei";
            this.tbYotei.Size = new System.Drawing.Size(332, 23);
            this.tbYotei.TabIndex = 1;
            this.tbYotei.Text = "支社出張";
            // 
            // lbYotei
            // 
            this.lbYotei.AutoSize = true;
            this.lbYotei.Location = new System.Drawing.Point(13, 13);
            this.lbYotei.Name = "lbYotei";
            this.lbYotei.Size = new System.Drawing.Size(68, 12);
            this.lbYotei.TabIndex = 0;
            this.lbYotei.Text = "行動予定(&Y)";
            // 
            // lbJikoku
            // 
            this.lbJikoku.AutoSize = true;
            this.lbJikoku.Location = new System.Drawing.Point(369, 13);
            this.lbJikoku.Name = "lbJikoku";
            this.lbJikoku.Size = new System.Drawing.Size(44, 12);
            this.lbJikoku.TabIndex = 2;
            this.lbJikoku.Text = "時刻(&J)";
            // 
            // tbJikoku
            // 
            this.tbJikoku.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.tbJikoku.Location = new System.Drawing.Point(371, 28);
            this.tbJikoku.MaxLength = 20;
            this.tbJikoku.Name = "tbJikoku";
            this.tbJikoku.Size = new System.Drawing.Size(120, 23);
            this.tbJikoku.TabIndex = 3;
            this.tbJikoku.Text = "15：50\u3000ぐらい";
            // 
            // lbBikou
            // 
            this.lbBikou.AutoSize = true;
            this.lbBikou.Location = new System.Drawing.Point(12, 63);
            this.lbBikou.Name = "lbBikou";
            this.lbBikou.Size = new System.Drawing.Size(45, 12);
            this.lbBikou.TabIndex = 4;
            this.lbBikou.Text = "備考(&B)";
            // 
            // tbBikou
            // 
            this.tbBikou.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.tbBikou.Location = new System.Drawing.Point(14, 78);
            this.tbBikou.MaxLength = 100;
            this.tbBikou.Name = "tbBikou";
            this.tbBikou.Size = new System.Drawing.Size(476, 23);
            this.tbBikou.TabIndex = 5;
            this.tbBikou.Text = "備考（１００文字）";
            // 
            // btReset
            // 
            this.btReset.Location = new System.Drawing.Point(265, 118);
            this.btReset.Name = "btReset";
            this.btReset.Size = new System.Drawing.Size(75, 23);
            this.btReset.TabIndex = 6;
            this.btReset.Text = "クリア(&C)";
            this.btReset.UseVisualStyleBackColor = true;
            this.btReset.Click += new System.EventHandler(this.btReset_Click);
            // 
            // btAddTemplate
            // 
            this.btAddTemplate.Location = new System.Drawing.Point(346, 118);
            this.btAddTemplate.Name = "btAddTemplate";
            this.btAddTemplate.Size = new System.Drawing.Size(145, 23);
            this.btAddTemplate.TabIndex = 7;
            this.btAddTemplate.Text = "テンプレートに追加(&A)";
            this.btAddTemplate.UseVisualStyleBackColor = true;
            this.btAddTemplate.Click += new System.EventHandler(this.btAddTemplate_Click);
            // 
            // lbxTemplate
            // 
            this.lbxTemplate.FormattingEnabled = true;
            this.lbxTemplate.ItemHeight = 12;
            this.lbxTemplate.Location = new System.Drawing.Point(6, 28);
            this.lbxTemplate.Name = "lbxTemplate";
            this.lbxTemplate.Size = new System.Drawing.Size(332, 160);
            this.lbxTemplate.TabIndex = 8;
            this.lbxTemplate.SelectedIndexChanged += new System.EventHandler(this.lbxTemplate_SelectedIndexChanged);
            this.lbxTemplate.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lbxTemplate_MouseMove);
            // 
            // btSelectTemplate
            // 
            this.btSelectTemplate.Location = new System.Drawing.Point(344, 28);
            this.btSelectTemplate.Name = "btSelectTemplate";
            this.btSelectTemplate.Size = new System.Drawing.Size(132, 23);
            this.btSelectTemplate.TabIndex = 9;
            this.btSelectTemplate.Text = "テンプレートを適用(&S)";
            this.btSelectTemplate.UseVisualStyleBackColor = true;
            this.btSelectTemplate.Click += new System.EventHandler(this.btSelectTemplate_Click);
            // 
            // btDeleteTemplate
            // 
            this.btDeleteTemplate.Location = new System.Drawing.Point(344, 165);
            this.btDeleteTemplate.Name = "btDeleteTemplate";
            this.btDeleteTemplate.Size = new System.Drawing.Size(132, 23);
            this.btDeleteTemplate.TabIndex = 12;
            this.btDeleteTemplate.Text = "テンプレートを削除(&R)";
            this.btDeleteTemplate.UseVisualStyleBackColor = true;
            this.btDeleteTemplate.Click += new System.EventHandler(this.btDeleteTemplate_Click);
            // 
            // btUp
            // 
            this.btUp.Location = new System.Drawing.Point(344, 82);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(132, 23);
            this.btUp.TabIndex = 10;
            this.btUp.Text = "上へ(&U)";
            this.btUp.UseVisualStyleBackColor = true;
            this.btUp.Click += new System.EventHandler(this.btUp_Click);
            // 
            // btDown
            // 
            this.btDown.Location = new System.Drawing.Point(344, 111);
            this.btDown.Name = "btDown";
            this.btDown.Size = new System.Drawing.Size(132, 23);
            this.btDown.TabIndex = 11;
            this.btDown.Text = "下へ(&D)";
            this.btDown.UseVisualStyleBackColor = true;
            this.btDown.Click += new System.EventHandler(this.btDown_Click);
            // 
            // gbTemplate
            // 
            this.gbTemplate.Controls.Add(this.btImportTemplate);
            this.gbTemplate.Controls.Add(this.btExportTemplate);
            this.gbTemplate.Controls.Add(this.lbxTemplate);
            this.gbTemplate.Controls.Add(this.btDown);
            this.gbTemplate.Controls.Add(this.btSelectTemplate);
            this.gbTemplate.Controls.Add(this.btUp);
            this.gbTemplate.Controls.Add(this.btDeleteTemplate);
            this.gbTemplate.Location = new System.Drawing.Point(12, 222);
            this.gbTemplate.Name = "gbTemplate";
            this.gbTemplate.Size = new System.Drawing.Size(483, 228);
            this.gbTemplate.TabIndex = 13;
            this.gbTemplate.TabStop = false;
            this.gbTemplate.Text = "テンプレート(&L)";
            // 
            // btImportTemplate
            // 
            this.btImportTemplate.Location = new System.Drawing.Point(173, 194);
            this.btImportTemplate.Name = "btImportTemplate";
            this.btImportTemplate.Size = new System.Drawing.Size(165, 23);
            this.btImportTemplate.TabIndex = 14;
            this.btImportTemplate.Text = "テンプレートをインポート(&I)";
            this.btImportTemplate.UseVisualStyleBackColor = true;
            this.btImportTemplate.Click += new System.EventHandler(this.btImportTemplate_Click);
            // 
            // btExportTemplate
            // 
            this.btExportTemplate.Location = new System.Drawing.Point(6, 194);
            this.btExportTemplate.Name = "btExportTemplate";
            this.btExportTemplate.Size = new System.Drawing.Size(165, 23);
            this.btExportTemplate.TabIndex = 13;
            this.btExportTemplate.Text = "テンプレートをエクスポート(&E)";
            this.btExportTemplate.UseVisualStyleBackColor = true;
            this.btExportTemplate.Click += new System.EventHandler(this.btExportTemplate_Click);
            // 
            // btOK
            // 
            this.btOK.Location = new System.Drawing.Point(276, 167);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(104, 30);
            this.btOK.TabIndex = 15;
            this.btOK.Text = "OK(&O)";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(386, 167);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(104, 30);
            this.btCancel.TabIndex = 16;
            this.btCancel.Text = "キャンセル";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btShowHideTemplate
            // 
            this.btShowHideTemplate.Location = new System.Drawing.Point(18, 174);
            this.btShowHideTemplate.Name = "btShowHideTemplate";
            this.btShowHideTemplate.Size = new System.Drawing.Size(184, 23);
            this.btShowHideTemplate.TabIndex = 17;
            this.btShowHideTemplate.Text = "テンプレートリストを___";
            this.btShowHideTemplate.UseVisualStyleBackColor = true;
            this.btShowHideTemplate.Click += new System.EventHandler(this.btShowHideTemplate_Click);
            // 
            // W_EditYotei
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(510, 462);
            this.Controls.Add(this.btShowHideTemplate);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.gbTemplate);
            this.Controls.Add(this.btAddTemplate);
            this.Controls.Add(this.btReset);
            this.Controls.Add(this.lbBikou);
            this.Controls.Add(this.tbBikou);
            this.Controls.Add(this.lbJikoku);
            this.Controls.Add(this.tbJikoku);
            this.Controls.Add(this.lbYotei);
            this.Controls.Add(this.tbYotei);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "W_EditYotei";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "行動予定編集";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.W_EditYotei_FormClosing);
            this.gbTemplate.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbYotei;
        private System.Windows.Forms.Label lbYotei;
        private System.Windows.Forms.Label lbJikoku;
        private System.Windows.Forms.TextBox tbJikoku;
        private System.Windows.Forms.Label lbBikou;
        private System.Windows.Forms.TextBox tbBikou;
        private System.Windows.Forms.Button btReset;
        private System.Windows.Forms.Button btAddTemplate;
        private System.Windows.Forms.ListBox lbxTemplate;
        private System.Windows.Forms.Button btSelectTemplate;
        private System.Windows.Forms.Button btDeleteTemplate;
        private System.Windows.Forms.Button btUp;
        private System.Windows.Forms.Button btDown;
        private System.Windows.Forms.GroupBox gbTemplate;
        private System.Windows.Forms.Button btImportTemplate;
        private System.Windows.Forms.Button btExportTemplate;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button btShowHideTemplate;
    }
}
