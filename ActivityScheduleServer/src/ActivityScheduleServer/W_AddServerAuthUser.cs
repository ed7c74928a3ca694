/*
 * Dialog that collects a user name and password and hands back the name with a hash, never the
 * password.
 */
using System;
using System.Windows.Forms;
using ExtServerLib;

namespace ActivityScheduleServer
{
	// サーバーの認証ユーザーを追加するダイアログ
	internal partial class W_AddServerAuthUser : Form
	{
		public W_AddServerAuthUser()
		{
			InitializeComponent();
		}

		// 入力されたユーザー名と、レルムを含めたハッシュを返す
		public void mGetNewUser(string strInRealm, ref string strOutUserName, ref string strOutHash)
		{
			strOutUserName = this.tbUserName.Text;
			// The name, password and realm all feed ExtAuthParameter, and only its A1Hash is kept.
			strOutHash = ExtAuthParameter.CreateFromParameter(this.tbUserName.Text, this.tbPassword.Text, strInRealm).A1Hash;
		}

		// 決定ボタン（ユーザー名が空の場合は受け付けない）
		private void btOK_Click(object sender, EventArgs e)
		{
			if (this.tbUserName.Text == "")
			{
				MessageBox.Show("ユーザー名を入力してください。", "エラー");
				return;
			}
			// btOK has no DialogResult of its own, so setting one here closes the modal dialog,
			// and only once the name check has passed.
			this.DialogResult = DialogResult.OK;
		}
	}
}
