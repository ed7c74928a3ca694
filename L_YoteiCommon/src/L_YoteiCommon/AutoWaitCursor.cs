/*
 * Turns on the application wait cursor when constructed, and Dispose turns UseWaitCursor off once;
 * later Dispose calls do nothing because of the bDisposed flag.
 */
using System;
using System.Windows.Forms;

using Lorrabex.Tools;

// 予定管理 全体共通部
namespace L_YoteiCommon
{
    // ウェイトカーソルを表示 (usingで表示の最中に終了時,戻す)
    public class AutoWaitCursor : IDisposable
    {
        bool bDisposed;
        public AutoWaitCursor()
        {
            Application.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed) return;


            if (bDisposing) {
                Application.UseWaitCursor = false;
            }

            bDisposed = true;
        }
    }
}
