/*
 * Keeps a fixed-size, lock-protected table of ExtTcpConnection slots for accepted TCP clients.
 * mPrepare must be called once first to size the array. mCreateClient then wraps a TcpClient in a
 * new connection, stores it in the first empty slot and returns event args that carry that slot
 * index. mDeleteUseEndedClient removes connections that report they are finished. A count of
 * filled slots is kept next to the array under the same lock, so mGetRemainingInList can report
 * free capacity.
 */
using System;
using System.Net.Sockets;
using ExtServerLib.Tools;
using ExtServerLib.Log;

namespace ExtServerLib
{
	internal class ExtTcpConnectionList : IDisposable
	{
		// クライアントの最大数
		private int iMaxClientNum;
		// クライアントの現在値
		private int iCurrentClientNum;
		// クライアントの0起点のリスト
		private ExtTcpConnection[] Clients;

		// リスト用排他リソースマネージャ
		private MemoryResourceManager mrListLock;

		// ログコンテキスト
		private IServerCommLog Log;

		// クラス生成
		public ExtTcpConnectionList()
		{
			iMaxClientNum = 0;
			iCurrentClientNum = 0;
			Clients = null;
			mrListLock = new MemoryResourceManager(1);
			Log = null;
		}

		#region IDisposableインターフェイスメンバ

		// MSコードによるsealedのclassのDisposeの呼出し
		public void Dispose()
		{
			Dispose(true); // 明示的に行うのでTrue
		}

		// リソースの解放処理
		protected virtual void Dispose(bool bDisposing)
		{
			// リソースが解放可能なのかどうかを判断
			if (bDisposing)
			{
				// Dispose may run before mPrepare has created the array, or a second time after it
				// was cleared, so the null check covers both cases.
				if (Clients != null)
				{
					// 切断するクライアントチェックを使用不可とする
					for (int i = 0; i < Clients.Length; i++)
					{
						if (Clients[i] != null)
						{
							Clients[i].Dispose();
							Clients[i] = null;
						}
					}

					Clients = null;
				}
				Log = null;
				mrListLock = null;
			}
		}

		#endregion IDisposableインターフェイスメンバ

		/// <summary>
		/// Return codes across this class are 0 for success, 1 for a full list, 2 for bad input or
		/// failed connection setup, and 128 for a bad size or state.
		/// </summary>
		public int mPrepare(int iInMaxClientNum, IServerCommLog InLog)
		{
			if (iInMaxClientNum <= 0)
			{
				Debug.mWriteComment(Debug.enSpace.ERR, "ExtTcpConnectionList.mPrepare iInMaxClientNum is error.");
				return 128;
			}

			// A second call is refused because replacing the array would drop references to
			// connections still stored in it.
			if (Clients != null)
			{
				Debug.mWriteComment(Debug.enSpace.ERR, "ExtTcpConnectionList.mPrepare Clients is already created.");
				return 128;
			}

			iMaxClientNum = iInMaxClientNum;
			Log = InLog;

			// クライアントを格納するオブジェクトをiMaxClientNum分作成しておく
			Clients = new ExtTcpConnection[iMaxClientNum];
			return 0;
		}

		// リスト内の余剰を返す
		public int mGetRemainingInList()
		{
			using (new MemoryResourceAutoLock(mrListLock))
			{
				int iFree = iMaxClientNum - iCurrentClientNum;
				return iFree;
			}
		}

		// 引数のクライアントTCP接続情報を格納して、返り値に格納したインデックスを返す
		// 管理できるクライアントの最大数を超えた場合は1を返す
		public int mCreateClient(string strConnectionName, TcpClient NewClient, ref ExtTcpConnectedEventArgs OutConnectedEventArgs)
		{
			if (NewClient == null)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnectionList.mCreateClient NewClient is null.");
				return 2;
			}
			// The caller must pass null, and the args are assigned only on success, so after any
			// nonzero return they stay null.
			if (OutConnectedEventArgs != null)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnectionList.mCreateClient OutConnectedEventArgs is not null.");
				return 2;
			}

			using (new MemoryResourceAutoLock(mrListLock))
			{
				// 接続数に空きが無い場合
				if (iMaxClientNum - iCurrentClientNum <= 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnectionList.mCreateClient Free in List is nothing.");
					return 1;
				}

				// 接続数文チェック終わり
				// クライアント情報を作成する
				ExtTcpConnection NewConnection = new ExtTcpConnection();
				NewConnection.mPrepare(strConnectionName, Log);
				int iExecRet = NewConnection.mSetConnection(NewClient);
				if (iExecRet != 0)
				{
					// The new connection is disposed here because it was never placed in the list
					// and nothing else holds it.
					NewConnection.Dispose();
					// 通信確立に失敗
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnectionList.mCreateClient NewConnection.mSetConnection error.");
					return 2;
				}

				// 接続数分しか存在しないので置き換えだけ行う
				int iFoundFreeIndex = -1;
				// The lowest empty slot is reused. If slots 0 and 2 are filled and slot 1 was
				// freed, the new client goes to index 1.
				for (int i = 0; i < Clients.Length; i++)
				{
					if (Clients[i] == null)
					{
						Clients[i] = NewConnection;
						iFoundFreeIndex = i;
						iCurrentClientNum++;
						break;
					}
				}
				if (iFoundFreeIndex == -1)
				{
					Debug.mWriteComment(Debug.enSpace.ERR, "ExtTcpConnectionList.mCreateClient iFoundFreeIndex is -1.");
					return 128;
				}
				ExtTcpConnectedEventArgs ConnectedEventArgs = new ExtTcpConnectedEventArgs(iFoundFreeIndex, NewConnection);
				OutConnectedEventArgs = ConnectedEventArgs;
			}
			return 0;
		}

		// 使用終了を通知されたクライアントを削除する
		public int mDeleteUseEndedClient()
		{
			using (new MemoryResourceAutoLock(mrListLock))
			{
				int i = 0;
				// This requires mPrepare to have run. Each finished connection is disposed and its
				// slot set to null, which makes the slot free again for mCreateClient and lowers
				// the count by one.
				for (i = 0; i < Clients.Length; i++)
				{
					// 終了通知の来たクライアントかつ、まだ実体が残っている場合
					if (Clients[i] != null && Clients[i].mGetIsUseEnded())
					{
						Clients[i].Dispose();
						Clients[i] = null;
						iCurrentClientNum--;
					}
				}
			}
			return 0;
		}

	}
}
