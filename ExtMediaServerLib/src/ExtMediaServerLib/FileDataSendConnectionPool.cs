/*
 * Wraps an ExtMediaConnectionPool and keeps the most recently accepted ExtFileData in
 * latestFileData. Every public method except Dispose runs its pool call inside a
 * MemoryResourceAutoLock scope on the shared mrObjectLock. SendFileData passes new data to the
 * pool only when the previous data is not still sending. It then takes ownership of the new
 * instance and disposes the old one. AddConnection registers a connection and immediately sends it
 * latestFileData, so a connection that joins late still gets the last file. After Dispose, which
 * releases latestFileData, every other public method throws ObjectDisposedException.
 */
using ExtServerLib.Tools;
using System;
using System.Net.Sockets;

namespace ExtMediaServerLib
{
    //=========================================================
    //======= FileDataSendConnectionPool                 ======
    //=========================================================
    /// <summary>
    /// ファイル送信コネクションプールベースクラス
    /// </summary>
    public class FileDataSendConnectionPool : IDisposable
    {
        /// <summary>
        /// Upper bound for maxConnection; the constructor rejects anything outside 1 to 10000.
        /// </summary>
        private const int iMAXCONNECTION_LIMIT = 10000;

        private int iMaxConnectionCount;

        private ExtMediaConnectionPool pool;

        /// <summary>
        /// Null until the first successful SendFileData; after that this instance owns it and
        /// disposes it when it is replaced or in Dispose.
        /// </summary>
        private ExtFileData latestFileData;

        /// <summary>
        /// Wrapped by a MemoryResourceAutoLock in every public method other than Dispose, so pool
        /// and latestFileData are always touched inside that scope.
        /// </summary>
        private MemoryResourceManager mrObjectLock;

        private bool bDisposed = false;

        /// <summary>
        /// 上限数指定のファイル送信コネクションプール生成
        /// </summary>
        /// <param name="maxConnection">上限登録数(1&lt;&gt;10000)</param>
        /// <exception cref="ArgumentOutOfRangeException">範囲外</exception>
        public FileDataSendConnectionPool(int maxConnection)
        {
            // Example: 0 or 10001 throws ArgumentOutOfRangeException, while 1 and 10000 are
            // accepted.
            if (maxConnection < 1 || FileDataSendConnectionPool.iMAXCONNECTION_LIMIT < maxConnection)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "FileDataSendConnectionPool.FileDataSendConnectionPool maxConnection error.");
                throw new ArgumentOutOfRangeException("maxConnection", "1から" + FileDataSendConnectionPool.iMAXCONNECTION_LIMIT.ToString() + "までの値をセットします");
            }

            this.iMaxConnectionCount = maxConnection;
            try
            {
                // Any exception from creating the inner pool reaches the caller unchanged, and the
                // object is not constructed.
                this.pool = new ExtMediaConnectionPool(maxConnection);
            }
            catch (Exception)
            {
                throw;
            }
            this.latestFileData = null;
            this.mrObjectLock = new MemoryResourceManager(1);
        }

        /// <summary>
        /// リソース解放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// リソース解放
        /// </summary>
        /// <param name="bDisposing">マネージリソース解放を要求</param>
        protected virtual void Dispose(bool bDisposing)
        {
            if (this.bDisposed)
            {
                return;
            }

            if (bDisposing)
            {
                // Only latestFileData is released here; a second call returns early because
                // bDisposed is already set.
                if (this.latestFileData != null)
                {
                    this.latestFileData.Dispose();
                    this.latestFileData = null;
                }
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
            //既にこのインスタンスは破棄されている
            if (this.bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                if (connection == null)
                {
                    Debug.mWriteComment(Debug.enSpace.Error, "SourceNameWaitConnectionPool.AddConnection connection is null.");
                    throw new ArgumentNullException("connection");
                }

                // When the inner pool refuses the connection, no data is sent and false is
                // returned.
                if (!this.pool.AddConnection(connection))
                {
                    return false;
                }

                // A newly accepted connection is sent the last file at once. A false result or an
                // exception is only logged, and the method still returns true because the
                // connection is already registered.
                if (this.latestFileData != null)
                {
                    try
                    {
                        if (!connection.SendFileData(this.latestFileData))
                        {
                            Debug.mWriteComment(Debug.enSpace.Error, "SourceNameWaitConnectionPool.AddConnection send latest data failed.(1)");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.mWriteComment(Debug.enSpace.Error, "SourceNameWaitConnectionPool.AddConnection send latest data failed.(2) -> " + ex.Message);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// プール内の切断要求されているコネクション引渡
        /// </summary>
        /// <returns>切断できるコネクションの配列(0:を含む)</returns>
        public ExtMediaConnection[] PutDisconnectRequiredConnections()
        {
            //既にこのインスタンスは破棄されている
            if (this.bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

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
            //既にこのインスタンスは破棄されている
            if (this.bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                this.pool.DisconnectAll();
            }
        }

        /// <summary>
        /// プール内の全コネクション引渡
        /// </summary>
        /// <returns>コネクションの配列(0:を含む)</returns>
        public ExtMediaConnection[] PutAllConnections()
        {
            //既にこのインスタンスは破棄されている
            if (this.bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                return this.pool.PutAllConnections();
            }
        }

        /// <summary>
        /// ファイルデータを送信開始
        /// </summary>
        /// <param name="refInOutFileData">ファイルデータへの参照(送信スレッド開始成功便は引き渡され固定) ※送信キューが空いていない場合はそのまま破棄すること</param>
        /// <returns>成功不成功は送信キューに空きがあるか</returns>
        public bool SendFileData(ref ExtFileData refInOutFileData)
        {
            //既にこのインスタンスは破棄されている
            if (this.bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (refInOutFileData == null)
            {
                throw new ArgumentNullException("refInOutFileData");
            }

            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                // While the previous file is still sending, the new data is refused and the caller
                // keeps ownership of refInOutFileData and must dispose it.
                if (this.latestFileData != null)
                {
                    if (this.latestFileData.IsSending())
                    {
                        return false;
                    }
                }

                //送信は停止中

                if (!this.pool.SendFileData(refInOutFileData))
                {
                    // The pool refused the data, so latestFileData stays as it was and the caller
                    // still owns refInOutFileData.
                    return false;
                }

                //直近ファイルデータ破棄
                if (this.latestFileData != null)
                {
                    // The old file is disposed only after the pool has accepted the new one, so a
                    // refusal leaves the previous data available to AddConnection.
                    this.latestFileData.Dispose();
                    this.latestFileData = null;
                }

                this.latestFileData = refInOutFileData;
                // Clearing the caller's reference hands ownership over: from now on only this
                // instance disposes the data.
                refInOutFileData = null;
                return true;
            }
        }

        /// <summary>
        /// キュー内のメッセージを引き渡し ※キュー内メッセージをクリア
        /// </summary>
        /// <returns>エラーメッセージ文字列配列(null:エラーなし)</returns>
        public string[] GetMessage()
        {
            //既にこのインスタンスは破棄されている
            if (this.bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            using (MemoryResourceAutoLock mrAutoLock = new MemoryResourceAutoLock(this.mrObjectLock))
            {
                // Passes on the inner pool's result as is; the doc comment gives null as meaning
                // no errors.
                return this.pool.GetMessage();
            }
        }
    }
}
