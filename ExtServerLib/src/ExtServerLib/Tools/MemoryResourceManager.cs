/*
 * Counts permissions for a shared resource, like a semaphore built from a counter. The count
 * starts at the clamped capacity; mGetPermission retries until it can take one, and
 * mReturnPermission gives one back. Every read or write of the counter and of the wait mode goes
 * through a private helper that takes Monitor on the instance itself through Lock, so the check
 * and the decrement happen as one step. Waiting happens outside that lock, between attempts.
 * Callers must pair each successful mGetPermission with exactly one mReturnPermission.
 */
namespace ExtServerLib.Tools
{
    /// <summary>
    /// メモリ資源の取得権利を管理する構造体
    /// 用途例は、スレッドから同一配列データ構造体の同時アクセスを防ぐ。
    /// 容量は正の整数10を上限とする。
    /// </summary>
    public class MemoryResourceManager
    {
        #region メンバ変数定義
        /// <summary>
        /// The clamped capacity, fixed at construction; MemoryResourceAutoLock reads it to require
        /// exactly one.
        /// </summary>
        private int iInitialPermissionNum;
        /// <summary>
        /// Permissions still free; it falls by one per successful acquisition and rises by one per
        /// return.
        /// </summary>
        private int iPermissionNum;
        private bool bHighResoMode;
        #endregion

        #region コンストラクタ

        /// <summary>
        /// 容量が0以下の場合は1に、11以上の場合は10に補正してインスタンスする
        /// </summary>
        /// <param name="PermissionNum">取得権を所持できる最大数</param>
        public MemoryResourceManager(int PermissionNum)
        {
            this.bHighResoMode = false;
            // Capacity is clamped to 1..10: for example, 0 or -5 becomes 1 and 25 becomes 10, and
            // both counters start at that value.
            if (PermissionNum < 1)
            {
                this.iInitialPermissionNum = this.iPermissionNum = 1;
                return;
            }
            if (PermissionNum > 10)
            {
                this.iInitialPermissionNum = this.iPermissionNum = 10;
                return;
            }
            this.iInitialPermissionNum = this.iPermissionNum = PermissionNum;
        }
        /// <summary>
        /// 容量が0以下の場合は1に、11以上の場合は10に補正してインスタンスする
        /// 高速でリソース開放待ちループする場合は、CPUを消費するため用途を選ぶ。
        /// </summary>
        /// <param name="PermissionNum">取得権を所持できる最大数</param>
        /// <param name="bHighResoMode">リソース開放待ちループを高速で行う場合はtrue</param>
        public MemoryResourceManager(int PermissionNum, bool bHighResoMode)
        {
            // Same clamping as the one-argument constructor; only the initial wait mode differs.
            this.bHighResoMode = bHighResoMode;
            if (PermissionNum < 1)
            {
                this.iInitialPermissionNum = this.iPermissionNum = 1;
                return;
            }
            if (PermissionNum > 10)
            {
                this.iInitialPermissionNum = this.iPermissionNum = 10;
                return;
            }
            this.iInitialPermissionNum = this.iPermissionNum = PermissionNum;
        }
        #endregion

        #region 非公開メソッド
        /// <summary>
        /// スレッド間のリソース取得競合を防ぐクラス単位での動作ロックを実施して取得確認し、リソース取得状態を返す
        /// </summary>
        /// <returns>1: 取得成功, 2: 取得失敗</returns>
        private int _mCheckAndGetPermission()
        {
            // Checking for zero and decrementing under the same lock keeps two threads from both
            // seeing 1 and both taking the last permission.
            using (new Lock(this))
            {
                if (this.iPermissionNum == 0)
                {
                    return 2;
                }
                iPermissionNum--;
                return 1;
            }
        }
        /// <summary>
        /// スレッド間のリソース取得競合を防ぐクラス単位での動作ロックを実施してリソースを開放する
        /// </summary>
        /// <returns>0を返す</returns>
        private int _mSetPermission()
        {
            using (new Lock(this))
            {
                // The count is not compared with the initial capacity, so each call must match one
                // earlier successful acquisition.
                this.iPermissionNum++;
                return 0;
            }
        }
        /// <summary>
        /// スレッド間のリソース取得競合を防ぐクラス単位での動作ロックを実施して高速待機モードを取得する
        /// </summary>
        /// <returns>true, falseを返す</returns>
        private bool _mGetHighResoMode()
        {
            using (new Lock(this))
            {
                return this.bHighResoMode;
            }
        }
        /// <summary>
        /// スレッド間のリソース取得競合を防ぐクラス単位での動作ロックを実施して高速待機モードを設定する
        /// </summary>
        /// <param name="bHighResoMode">true, falseを指定する</param>
        /// <returns>0を返す</returns>
        private int _mSetHighResoMode(bool bHighResoMode)
        {
            using (new Lock(this))
            {
                this.bHighResoMode = bHighResoMode;
                return 0;
            }
        }
        #endregion

        #region 公開メソッド
        /// <summary>
        /// 取得権を取得できるまで試行する
        /// </summary>
        /// <returns>戻り値(echo)</returns>
        public int mGetPermission()
        {
            int iRetVal = 0;
            int iOvertime = 0;

            // Retries with no timeout until a permission is taken; the lock is released between
            // attempts so that returning threads can get in.
            while (true)
            {
                // まずは部屋を借りて
                iRetVal = this._mCheckAndGetPermission();
                /* 戻りフラグチェック */
                if (iRetVal == 1)
                {
                    // 取得成功
                    break;
                }
                else if (iRetVal == 2)
                {
                    // 取得失敗
                    if (this._mGetHighResoMode())
                    {
                        // CPUを使ってループさせる方式
                        // Sleep(0)はprocess/threadのプライオリティに依存する。
                        for (int i = 0; i < 10; i++)
                        {
                            // Sleep(0) gives up the rest of the time slice only to ready threads
                            // of equal priority, so this path can keep the CPU busy.
                            System.Threading.Thread.Sleep(0);
                        }
                    }
                    else
                    {
                        // Sleepでウエイト
                        System.Threading.Thread.Sleep(1);
                    }
                    // 次に借りられるまでループ
                    iOvertime++;
                    if (iOvertime > 300)
                    {
                        // 試行回数カウンタをリセットする
                        iOvertime = 0;
                    }
                }
            }
            // Reaching this point means a permission was taken, so the result is always 0.
            return 0;
        }
        /// <summary>
        /// 取得権を返却する
        /// </summary>
        /// <returns>戻り値(echo)</returns>
        public int mReturnPermission()
        {
            this._mSetPermission();
            return 0;
        }
        /// <summary>
        /// リソース開放待ちループの高速モードを設定する
        /// </summary>
        /// <returns>return value(echo)</returns>
        public int mSetHighResoMode(bool bHighResoMode)
        {
            this._mSetHighResoMode(bHighResoMode);
            return 0;
        }
        /// <summary>
        /// 取得権を所持できる最大数を返す
        /// </summary>
        /// <returns>正の整数で結果を返す</returns>
        public int mGetInitialPermissionNum()
        {
            // Read without the lock because it is only set in the constructor.
            return this.iInitialPermissionNum;
        }
        #endregion
    }
}
