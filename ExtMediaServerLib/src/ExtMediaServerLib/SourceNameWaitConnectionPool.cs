/*
 * Wraps an ExtMediaConnectionPool that holds connections waiting for a source name, running each
 * pool call inside a MemoryResourceAutoLock scope on one shared mrObjectLock. Callers add
 * connections, then take out confirmed ones, ones marked for disconnection, or all of them. Unlike
 * the file-send pool, it keeps no file data, and Dispose has nothing of its own to release.
 */
using ExtServerLib.Tools;
using System;
using System.Net.Sockets;

namespace ExtMediaServerLib
{
    //=========================================================
    //======= SourceNameWaitConnectionPool               ======
    //=========================================================
    /// <summary>
    /// ソース名指定待機コネクションプールベースクラス
    /// </summary>
    public class SourceNameWaitConnectionPool : IDisposable
    {
        /// <summary>
        /// Upper bound for maxConnection; the constructor accepts only 1 to 10000.
        /// </summary>
        private const int iMAXCONNECTION_LIMIT = 10000;

        private int iMaxConnectionCount;

        private ExtMediaConnectionPool pool;

        private MemoryResourceManager mrObjectLock;

        private bool bDisposed = false;

        /// <summary>
        /// 上限数指定のソース名指定待機コネクションプール生成
        /// </summary>
        /// <param name="maxConnection">上限登録数(1&lt;&gt;10000)</param>
        /// <exception cref="ArgumentOutOfRangeException">範囲外</exception>
        public SourceNameWaitConnectionPool(int maxConnection)
        {
            // Example: 0 or 10001 throws ArgumentOutOfRangeException, while 1 and 10000 pass.
            if (maxConnection < 1 || SourceNameWaitConnectionPool.iMAXCONNECTION_LIMIT < maxConnection)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "SourceNameWaitConnectionPool.SourceNameWaitConnectionPool maxConnection error.");
                throw new ArgumentOutOfRangeException("maxConnection", "1から" + SourceNameWaitConnectionPool.iMAXCONNECTION_LIMIT.ToString() + "までの値をセットします");
            }

            this.iMaxConnectionCount = maxConnection;
            try
            {
                // Any exception from creating the inner pool reaches the caller unchanged.
                this.pool = new ExtMediaConnectionPool(maxConnection);
            }
            catch (Exception)
            {
                throw;
            }
            this.mrObjectLock = new MemoryResourceManager(1);
        }

        /// <summary>
        /// リソース解放
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// リソース解放
        /// </summary>
        /// <param name="bDisposing">マネージリソース解放を要求</param>
        protected virtual void Dispose(bool bDisposing)
        {
            // Repeated calls return at once; the only effect of this method is setting bDisposed.
            if (this.bDisposed)
            {
                return;
            }

            this.bDisposed = true;

            return;
        }

        /// <summary>
        /// ExtMediaConnectionインスタンスを追加
        /// </summary>
        /// <returns>true:成功/false:失敗</returns>
        public bool AddConnection(ExtMediaConnection connection)
        {
            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                // A null connection is rejected with ArgumentNullException; otherwise the inner
                // pool's accept or refuse result is returned unchanged.
                if (connection == null)
                {
                    Debug.mWriteComment(Debug.enSpace.Error, "SourceNameWaitConnectionPool.AddConnection connection is null.");
                    throw new ArgumentNullException("connection");
                }

                return this.pool.AddConnection(connection);
            }
        }

        /// <summary>
        /// プール内の確認完了したコネクションを引渡
        /// </summary>
        /// <returns>コネクションの配列(0:を含む)</returns>
        public ExtMediaConnection[] PutConfirmedConnections()
        {
            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                // Hands out the connections the inner pool reports as confirmed; the array may be
                // empty.
                return this.pool.PutConfirmedConnections();
            }
        }

        /// <summary>
        /// プール内の切断要求されているコネクションを引渡
        /// </summary>
        /// <returns>コネクションの配列(0:を含む)</returns>
        public ExtMediaConnection[] PutDisconnectRequiredConnections()
        {
            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                return this.pool.PutDisconnectRequiredConnections();
            }
        }

        /// <summary>
        /// プール内の全コネクションを切断要求済みにする
        /// </summary>
        public void DisconnectAll()
        {
            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                // Marks connections for disconnection without returning them; callers collect them
                // afterwards through PutDisconnectRequiredConnections or PutAllConnections.
                this.pool.DisconnectAll();
            }
        }

        /// <summary>
        /// プール内の全コネクション引渡
        /// </summary>
        /// <returns>コネクションの配列(0:を含む)</returns>
        public ExtMediaConnection[] PutAllConnections()
        {
            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                return this.pool.PutAllConnections();
            }
        }
    }
}
