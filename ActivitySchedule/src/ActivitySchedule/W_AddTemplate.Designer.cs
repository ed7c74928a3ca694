namespace ActivitySchedule
{
    partial class W_AddTemplate
    {
        private void InitializeComponent()
        {
            this.lbMessage = new System.Windows.Forms.Label();
            this.cbYotei = new System.Windows.Forms.CheckBox();
            this.cbJikoku = new System.Windows.Forms.CheckBox();
            this.cbBikou = new System.Windows.Forms.CheckBox();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbMessage
            // 
            this.lbMessage.Location = new System.Drawing.Point(12, 9);
            this.lbMessage.Size = new System.Drawing.Size(280, 20);
            this.lbMessage.Text = "テンプレートに取り込む項目を選んでください";
            // 
            // cbYotei
            // 
            this.cbYotei.Checked = true;
            this.cbYotei.Location = new System.Drawing.Point(24, 36);
            this.cbYotei.Size = new System.Drawing.Size(120, 20);
            this.cbYotei.Text = "予定(&Y)";
            // 
            // cbJikoku
            // 
            this.cbJikoku.Checked = true;
            this.cbJikoku.Location = new System.Drawing.Point(24, 62);
            this.cbJikoku.Size = new System.Drawing.Size(120, 20);
            this.cbJikoku.Text = "時刻(&J)";
            // 
            // cbBikou
            // 
            this.cbBikou.Checked = true;
            this.cbBikou.Location = new System.Drawing.Point(24, 88);
            this.cbBikou.Size = new System.Drawing.Size(120, 20);
            this.cbBikou.Text = "備考(&B)";
            // 
            // btOK
            // 
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(136, 120);
            this.btOK.Size = new System.Drawing.Size(75, 25);
            this.btOK.Text = "追加";
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(217, 120);
            this.btCancel.Size = new System.Drawing.Size(75, 25);
            this.btCancel.Text = "キャンセル";
            // 
            // W_AddTemplate
            // 
            this.AcceptButton = this.btOK;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(304, 157);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.cbYotei);
            this.Controls.Add(this.cbJikoku);
            this.Controls.Add(this.cbBikou);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "テンプレートの追加";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.CheckBox cbYotei;
        private System.Windows.Forms.CheckBox cbJikoku;
        private System.Windows.Forms.CheckBox cbBikou;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;
    }
}
