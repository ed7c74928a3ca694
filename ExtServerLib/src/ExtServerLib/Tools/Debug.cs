/*
 * Routes a message by category. ERR shows a modal error dialog with the text and then kills the
 * current process. Console, WARN and COMM are dropped, and every other category is written to
 * standard output.
 */
using ExtServerLib.Log;

namespace ExtServerLib.Tools
{
    public static class Debug
    {
        /// <summary>
        /// ERR, WARN and COMM are 1–3, and Error continues at 4, so Error is a separate category
        /// from ERR and is printed rather than fatal.
        /// </summary>
        public enum enSpace
        {
            Console = 0,
            ERR = 1,
            WARN = 2,
            COMM = 3,
            // コンソールへ出力する区分
            Error,
            Warning,
            Debug,
            Detail,
            Settings,
            File,
            App,
            ActivityScheduleServer,
        }

        public static void mWriteComment(enSpace WriteSpace ,string str)
        {
            switch (WriteSpace)
            {
                // エラーダイアログを表示してアプリケーションを終了
                case enSpace.ERR:
                    System.Windows.Forms.MessageBox.Show("エラーが発生しました。アプリケーションを終了します。\n" + str , "エラー" ,System.Windows.Forms.MessageBoxButtons.OK ,System.Windows.Forms.MessageBoxIcon.Hand);
                    System.Diagnostics.Process this_process = System.Diagnostics.Process.GetCurrentProcess();
                    this_process.Kill();
                    this_process.Close();

                    break;

                case enSpace.Console:
                case enSpace.WARN:
                case enSpace.COMM:
                    break;

                // コンソールへの出力
                default:
                    System.Console.WriteLine(str);
                    break;

            }
        }
    }
}
