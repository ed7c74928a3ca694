/*
 * Holds pooled connections, up to a fixed maximum, in a DataHdrStructure list guarded by
 * mrObjectLock; each public method runs its whole body inside a MemoryResourceAutoLock on that
 * object. PutConfirmedConnections and PutDisconnectRequiredConnections poll every connection and
 * move the matching ones out of the pool to the caller, who then owns them. PutAllConnections
 * empties the pool the same way, while DisconnectAll disconnects and disposes everything.
 * SendFileData broadcasts one ExtFileData to every pooled connection, but only when all of them
 * can take it, and GetMessage gathers each connection's messages.
 */
using System;
using ExtServerLib.Tools;

namespace ExtMediaServerLib
{
    public class ExtMediaConnectionPool
    {
        /// <summary>
        /// Hard ceiling for the constructor's maxConnection; values outside 1 to 10000 throw.
        /// </summary>
        private const int iMAXCONNECTION_LIMIT = 10000;

        private int iMaxConnectionCount;
        
        /// <summary>
        /// Nodes carry the connections as Data, which every walk casts back to ExtMediaConnection.
        /// </summary>
        private DataHdrStructure Connections;

        private MemoryResourceManager mrObjectLock;
        
        /// <summary>
        /// Poolクラスのコンストラクタ
        /// </summary>
        /// <param name="maxConnection">許可する最大コネクション数（1以上）</param>
        public ExtMediaConnectionPool(int maxConnection)
        {
            if (maxConnection < 1 || iMAXCONNECTION_LIMIT < maxConnection)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnectionPool.ExtMediaConnectionPool maxConnection error.");
                throw new ArgumentOutOfRangeException("maxConnection", "1から" + iMAXCONNECTION_LIMIT.ToString() + "までの値をセットします");
            }

            iMaxConnectionCount = maxConnection;
            Connections = new DataHdrStructure();
            mrObjectLock = new MemoryResourceManager(1);
        }

        /// <summary>
        /// コネクションの追加を行う
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>コネクションの追加が出来なかった時はfalse</returns>
        public bool AddConnection(ExtMediaConnection connection)
        {
            // The null check runs inside the lock, so the ArgumentNullException leaves through the
            // using block, which releases the lock.
            using (MemoryResourceAutoLock mralObjectLock = new MemoryResourceAutoLock(mrObjectLock))
            {
                // コネクションを開いて問題ないかをチェック
                if (connection == null)
                {
                    Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnectionPool.AddConnection connection is null.");
                    throw new ArgumentNullException("connection");
                }

                // コネクションのコネクション数が最大値を超えているかのチェック
                if (Connections.mGetDataNum() >= iMaxConnectionCount)
                {
                    // A full pool is an expected condition, logged at Detail level and reported as
                    // false; the rejected connection is not stored, so the caller keeps it.
                    Debug.mWriteComment(Debug.enSpace.Detail, "ExtMediaConnectionPool.AddConnection Max Connection count over. -> " + iMaxConnectionCount.ToString());
                    return false;
                }

                // プールリストに登録する
                if (Connections.mAddDataHdrToTail(connection) != 0)
                {
                    // A failed insert is only logged, and the method still returns true.
                    Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnectionPool.AddConnection mAddDataHdrToTail failed.");
                }

                return true;
            }
        }

        /// <summary>
        /// 接続要求が行われたかのチェックを行い、
        /// 接続要求を行ったExtMediaConnectionを取り出す
        /// </summary>
        /// <returns></returns>
        public ExtMediaConnection[] PutConfirmedConnections()
        {
            using (MemoryResourceAutoLock mralObjectLock = new MemoryResourceAutoLock(mrObjectLock))
            {
                // Matches are collected into a separate list first and removed in a second pass,
                // so Connections is not changed while it is being walked.
                DataHdrStructure confirmedHdrPool = new DataHdrStructure();

                // コネクション接続を要求したかのチェックを行い、要求していれば対象のコネクションを取り出す
                DataHdrIndex CurrentHdr = null;
                Connections.mGetListHeadHdr(ref CurrentHdr);
                while (CurrentHdr != null)
                {
                    ExtMediaConnection pool = (ExtMediaConnection)CurrentHdr.Data;
                    // IsConfirmed turns true once the client has sent its source request; such
                    // connections leave the pool so the caller can continue the handshake with
                    // them.
                    if (pool.IsConfirmed())
                    {
                        // 接続要求済みのキューに登録を行う
                        confirmedHdrPool.mAddDataHdrToTail(pool);
                    }
                    CurrentHdr.mGetNext(ref CurrentHdr);
                }

                // 接続要求済みのポインターをプールリストから取り除く
                confirmedHdrPool.mGetListHeadHdr(ref CurrentHdr);
                while (CurrentHdr != null)
                {
                    ExtMediaConnection confirmed = (ExtMediaConnection)CurrentHdr.Data;
                    // Deletion looks up the node by the connection object, and a failure is only
                    // logged.
                    if (Connections.mDeleteDataHdr(confirmed) != 0)
                    {
                        Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnectionPool.PutConfirmedConnections mDeleteDataHdr failed.");
                    }
                    CurrentHdr.mGetNext(ref CurrentHdr);
                }

                // 接続要求済みポインターを渡す
                int iCount = confirmedHdrPool.mGetDataNum();
                ExtMediaConnection[] returnValue = null;
                // Returns null rather than an empty array when nothing matched.
                if (iCount > 0)
                {
                    returnValue = new ExtMediaConnection[iCount];
                    confirmedHdrPool.mGetListHeadHdr(ref CurrentHdr);
                    int iPointer = 0;
                    while (CurrentHdr != null)
                    {
                        ExtMediaConnection confirmed = (ExtMediaConnection)CurrentHdr.Data;
                        returnValue[iPointer] = confirmed;
                        iPointer++;
                        CurrentHdr.mGetNext(ref CurrentHdr);
                    }
                }
                return returnValue;
            }
        }

        /// <summary>
        /// 切断要求が行われたかのチェックを行い、
        /// 切断要求を行ったExtMediaConnectionを取り出す
        /// </summary>
        /// <returns></returns>
        public ExtMediaConnection[] PutDisconnectRequiredConnections()
        {
            using (MemoryResourceAutoLock mralObjectLock = new MemoryResourceAutoLock(mrObjectLock))
            {
                DataHdrStructure disconnectRequiredHdrPool = new DataHdrStructure();

                // コネクション切断を要求したかのチェックを行い、要求していれば対象のコネクションを取り出す
                DataHdrIndex CurrentHdr = null;
                Connections.mGetListHeadHdr(ref CurrentHdr);
                while (CurrentHdr != null)
                {
                    ExtMediaConnection pool = (ExtMediaConnection)CurrentHdr.Data;
                    // A connection in Error or ConnectionEnded status qualifies in any phase; it
                    // is removed here but not disconnected or disposed, which is left to the
                    // caller.
                    if (pool.IsRequiredDisconnect())
                    {
                        // 切断要求済みのキューに登録を行う
                        disconnectRequiredHdrPool.mAddDataHdrToTail(pool);
                    }
                    CurrentHdr.mGetNext(ref CurrentHdr);
                }

                // 切断要求のポインターをプールリストから取り除く
                disconnectRequiredHdrPool.mGetListHeadHdr(ref CurrentHdr);
                while (CurrentHdr != null)
                {
                    ExtMediaConnection confirmed = (ExtMediaConnection)CurrentHdr.Data;
                    if (Connections.mDeleteDataHdr(confirmed) != 0)
                    {
                        Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnectionPool.PutDisconnectRequiredConnections mDeleteDataHdr failed.");
                    }
                    CurrentHdr.mGetNext(ref CurrentHdr);
                }

                // 切断要求済みポインターを渡す
                int iCount = disconnectRequiredHdrPool.mGetDataNum();
                ExtMediaConnection[] returnValue = null;
                if (iCount > 0)
                {
                    returnValue = new ExtMediaConnection[iCount];
                    disconnectRequiredHdrPool.mGetListHeadHdr(ref CurrentHdr);
                    int iPointer = 0;
                    while (CurrentHdr != null)
                    {
                        ExtMediaConnection confirmed = (ExtMediaConnection)CurrentHdr.Data;
                        returnValue[iPointer] = confirmed;
                        iPointer++;
                        CurrentHdr.mGetNext(ref CurrentHdr);
                    }
                }
                return returnValue;
            }
        }

        /// <summary>
        /// プールされているすべてのコネクションを切断する
        /// </summary>
        /// <returns></returns>
        public void DisconnectAll()
        {
            using (MemoryResourceAutoLock mralObjectLock = new MemoryResourceAutoLock(mrObjectLock))
            {
                // 全コネクションを切断する
                DataHdrIndex CurrentHdr = null;
                Connections.mGetListHeadHdr(ref CurrentHdr);
                while (CurrentHdr != null)
                {
                    // Each connection is disconnected and then disposed before the list is
                    // cleared, so any outside references to them now point to disposed objects.
                    ExtMediaConnection target = (ExtMediaConnection)CurrentHdr.Data;
                    target.Disconnect();
                    target.Dispose();

                    CurrentHdr.mGetNext(ref CurrentHdr);
                }

                Connections.mDeleteAllData();
            }
        }

        /// <summary>
        /// 保存しているすべてのコネクションを取り出す
        /// </summary>
        /// <returns></returns>
        public ExtMediaConnection[] PutAllConnections()
        {
            using (MemoryResourceAutoLock mralObjectLock = new MemoryResourceAutoLock(mrObjectLock))
            {
                int iCount = Connections.mGetDataNum();
                DataHdrIndex CurrentHdr = null;

                ExtMediaConnection[] returnValue = null;
                // Unlike DisconnectAll, the connections are handed over untouched; the list is
                // cleared only when it was non-empty, and null is returned for an empty pool.
                if (iCount > 0)
                {
                    returnValue = new ExtMediaConnection[iCount];

                    Connections.mGetListHeadHdr(ref CurrentHdr);
                    int iPointer = 0;
                    while (CurrentHdr != null)
                    {
                        ExtMediaConnection disconnectRequired = (ExtMediaConnection)CurrentHdr.Data;
                        returnValue[iPointer] = disconnectRequired;
                        iPointer++;
                        CurrentHdr.mGetNext(ref CurrentHdr);
                    }
                    Connections.mDeleteAllData();
                }
                return returnValue;
            }
        }

        /// <summary>
        /// プールされているすべてのコネクションにファイルデータを送出する
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        public bool SendFileData(ExtFileData fileData)
        {
            using (MemoryResourceAutoLock mralObjectLock = new MemoryResourceAutoLock(mrObjectLock))
            {
                // Two passes make the broadcast all-or-nothing at check time: if any connection is
                // not connected yet or lacks stock room, nothing is queued anywhere and false is
                // returned. Exceptions from CheckMediaDataStockCount, such as a file needing more
                // pieces than a connection's maximum, propagate.
                bool bAcceptable = true;

                // 全コネクションに対して、送出データが送信可能かをチェックする
                DataHdrIndex CurrentHdr = null;
                Connections.mGetListHeadHdr(ref CurrentHdr);
                while (CurrentHdr != null)
                {
                    // The cast relies on AddConnection being the only way connections enter the
                    // list.
                    if (!((ExtMediaConnection)CurrentHdr.Data).CheckMediaDataStockCount(fileData))
                    {
                        // 受け入れ不可
                        bAcceptable = false;
                        break;
                    }
                    CurrentHdr.mGetNext(ref CurrentHdr);
                }
                if (!bAcceptable)
                {
                    return false;   // 送信データ登録受け入れ不可
                }

                // 全コネクションに対してファイルデータを送出する
                // ストックに登録する作業だけなので非常に短い
                Connections.mGetListHeadHdr(ref CurrentHdr);
                // Once every check has passed, a failure on one connection is only logged and the
                // rest still receive the file; the method returns true regardless, and also for an
                // empty pool.
                while (CurrentHdr != null)
                {
                    ExtMediaConnection connection = (ExtMediaConnection)CurrentHdr.Data;
                    try
                    {
                        if (!connection.SendFileData(fileData))
                        {
                            Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnectionPool.SendFileData send failed.(1)");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnectionPool.SendFileData send failed.(2) -> " + ex.Message);
                    }

                    CurrentHdr.mGetNext(ref CurrentHdr);
                }

                return true;    // ファイルデータ送信済み
            }
        }

        /// <summary>
        /// 全コネクションからのメッセージを取得する
        /// </summary>
        /// <returns></returns>
        public string[] GetMessage()
        {
            using (MemoryResourceAutoLock mralObjectLock = new MemoryResourceAutoLock(mrObjectLock))
            {
                int iCount = Connections.mGetDataNum();
                DataHdrIndex CurrentHdr = null;

                string[] arrResult = null;
                // null when the pool is empty.
                if (iCount > 0)
                {
                    // One entry per pooled connection, in walk order; an entry is null when its
                    // connection is not connected or its transport gave no message data, so
                    // callers must check each element.
                    arrResult = new string[iCount];

                    Connections.mGetListHeadHdr(ref CurrentHdr);
                    int iPointer = 0;
                    while (CurrentHdr != null)
                    {
                        ExtMediaConnection connection = (ExtMediaConnection)CurrentHdr.Data;
                        arrResult[iPointer] = connection.GetMessage();
                        iPointer++;
                        CurrentHdr.mGetNext(ref CurrentHdr);
                    }
                }
                return arrResult;
            }
        }
    }
}
