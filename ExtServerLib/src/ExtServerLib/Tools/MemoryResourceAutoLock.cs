/*
 * Wraps a MemoryResourceManager whose capacity is exactly one, so that a using block acts as a
 * critical section. The constructor blocks in mGetPermission until the single permission is free,
 * and Dispose hands it back with mReturnPermission. When the manager is null or allows more than
 * one holder, no permission is taken and the field stays null. The guarded block then runs without
 * holding a permission, and Dispose only reports the error.
 */
using System;

namespace ExtServerLib.Tools
{
    /// <summary>
    /// MemoryResourceManager用ロッククラス
    /// usingを駆使して自動でリソース取得ロックを開けて置き狙されたクリティカルセクションで実行する
    /// </summary>
    public class MemoryResourceAutoLock : IDisposable
    {
        #region メンバ変数定義
        /// <summary>
        /// Null whenever the constructor rejected its argument; Dispose checks this to decide
        /// whether a permission must be returned.
        /// </summary>
        private MemoryResourceManager mrManager;
        #endregion

        #region コンストラクタ・デストラクタ
        /// <summary>
        /// ロック実装用コンストラクタ
        /// </summary>
        /// <param name="mrLockManager">取得権が1のMemoryResourceManager</param>
        public MemoryResourceAutoLock(MemoryResourceManager mrLockManager)
        {
            this.mrManager = null;
            if (mrLockManager == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "MemoryResourceAutoLock.MemoryResourceAutoLock mrLockManager is not prepared.");
                return;
            }
            if (mrLockManager.mGetInitialPermissionNum() != 1)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "MemoryResourceAutoLock.MemoryResourceAutoLock mrLockManager is permitted 2 and more resource.");
                return;
            }
            this.mrManager = mrLockManager;
            // Blocks with no timeout until the single permission is free.
            this.mrManager.mGetPermission();
        }
        /// <summary>
        /// 静的デストラクタ
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// 動的デストラクタ
        /// </summary>
        /// <param name="bDisposing">trueの場合に取得権を返却する</param>
        protected void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                if (this.mrManager == null)
                {
                    Debug.mWriteComment(Debug.enSpace.ERR, "MemoryResourceAutoLock.MemoryResourceAutoLock mrLockManager is not prepared.");
                    return;
                }
                this.mrManager.mReturnPermission();
            }
        }
        #endregion
    }
}
