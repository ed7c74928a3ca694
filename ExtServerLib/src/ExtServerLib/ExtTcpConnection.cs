/*
 * Wraps one TCP client connection in two background threads that move bytes between the socket and
 * two 1 MB ring buffers. Callers queue outgoing bytes with mSendData, and the send thread drains
 * them in chunks of up to 64 KB onto the NetworkStream. The receive thread reads up to 64 KB at a
 * time and appends it to the receive ring, waiting while the ring is full; callers copy it out
 * with mGetReceivedData and release it with mAcceptGetReceivedData. A shared ConnectionState gates
 * whether either thread touches the stream, and any stream error flips it to Disconnected. The
 * expected order is mPrepare to start the threads, mSetConnection to attach a TcpClient,
 * mDisconnect to detach it (possibly followed by another mSetConnection), and Dispose to stop the
 * threads.
 */
using System;
using System.Net.Sockets;
using ExtServerLib.Tools;
using ExtServerLib.Log;

namespace ExtServerLib
{
	// コネクションクラス
	public class ExtTcpConnection : IDisposable
	{
		/// <summary>
		/// Set only by mEndUse and read only by mGetIsUseEnded; nothing in this class changes its
		/// behaviour because of it.
		/// </summary>
		private bool bUseEnded;
		// 接続状態
		public enum ClientConnectionStatus
		{
			Disconnected,
			Connected
		}
		// 接続状態
		private ConnectionState ConnectionStatus;
		// 接続状態クラス
		private class ConnectionState
		{
			// 状態ステート
			private ClientConnectionStatus State;
			// 排他リソースマネージャ
			private MemoryResourceManager mrStateLock;

			// コンストラクタ
			public ConnectionState()
			{
				// Starting as Disconnected keeps both threads idle, sleeping 10 ms per pass, until
				// mSetConnection switches to Connected.
				State = ClientConnectionStatus.Disconnected;
				mrStateLock = new MemoryResourceManager(1);
			}

			// ステートを設定する
			public int mSetState(ClientConnectionStatus InState)
			{
				// Returns 0 only when the value actually changed and 1 when it already held
				// InState; the thread loops rely on this so that only the first party to mark a
				// connection Disconnected writes the disconnect reason to the log.
				using (new MemoryResourceAutoLock(mrStateLock))
				{
					if (State != InState)
					{
						State = InState;
						return 0;
					}
				}
				return 1;
			}
			// ステートを取得する
			public ClientConnectionStatus mGetState()
			{
				using (new MemoryResourceAutoLock(mrStateLock))
				{
					return State;
				}
			}
		}
		// 強制終了フラグ
		private bool bForceFinishFlag;
		// 接続用排他リソースマネージャ
		private MemoryResourceManager mrConnectionLock;

		// 送信用ネットストリームのリソースマネージャ
		private MemoryResourceManager mrNetStreamSendLock;
		// 受信用ネットストリームのリソースマネージャ
		private MemoryResourceManager mrNetStreamReceiveLock;

		// サーバー名
		private string strClientName;
		// スレッド（送信）
		private System.Threading.Thread threadSend;
		// スレッド（受信）
		private System.Threading.Thread threadReceive;

		// TCP/IPコネクションを有するオブジェクト
		private TcpClient TcpCli;
		// ネットストリーム
		private NetworkStream NetStream;

		// 送信データobj
		private SendingDataBuffer SDataBuffer;
		// 受信データobj
		private ReceivedDataBuffer RDataBuffer;

		// ログコンテキスト
		private IServerCommLog Log;

		// テスト用送信低速モード
		private const bool bTEST_SLOW_SEND_MODE = false;
		// テスト用受信低速モード
		private const bool bTEST_SLOW_RECEIVE_MODE = false;

		// 送信用バッファサイズ(1MB)
		private const int iSEND_BUFFER_SIZE = 1048576;
		// 受信用バッファサイズ(1MB)
		private const int iRECEIVE_BUFFER_SIZE = 1048576;

		// 送信用データ書込みサイズ(64KB)
        // 1,048,576b/65,536b = 16 受信データ最大分割数
		private const int iWRITE_BUFFER_SIZE = 65536;
		// 受信用データ読取りサイズ(64KB)
		// 1,048,576b/65,536b = 16 受信データ最大分割数
		private const int iREAD_BUFFER_SIZE = 65536;

		// TCPクライアント接続クラスのコンストラクタ
		public ExtTcpConnection()
		{
			// The two ring buffers are allocated once here and reused for every later connection;
			// threads are not started until mPrepare.
			strClientName = "";
			bUseEnded = false;
			ConnectionStatus = new ConnectionState();
			bForceFinishFlag = false;
			mrConnectionLock = new MemoryResourceManager(1);
			mrNetStreamSendLock = new MemoryResourceManager(1);
			mrNetStreamReceiveLock = new MemoryResourceManager(1);
			threadSend = null;
			threadReceive = null;
			TcpCli = null;
			NetStream = null;
			SDataBuffer = new SendingDataBuffer(iSEND_BUFFER_SIZE);
			RDataBuffer = new ReceivedDataBuffer(iRECEIVE_BUFFER_SIZE);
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
				_mSetLogMessage(LogingSpace.OUTPUT_1, "(Debug+++++++)接続をDispose");
				
				// mDisconnect runs before the flag and the joins: it ends the receive buffer's
				// wait loop and closes the socket, so a receive thread blocked in NetStream.Read
				// or waiting for buffer space can return and reach its loop check before Join.
				mDisconnect();
				
				// スレッドを終わらせる
				bForceFinishFlag = true;
				// Each thread tests bForceFinishFlag only at the end of a pass, so Join waits for
				// at most the rest of the current pass.
				if (threadSend != null)
				{
					threadSend.Join();
					threadSend = null;
				}
				if (threadReceive != null)
				{
					threadReceive.Join();
					threadReceive = null;
				}

				// Tcpclaintを破棄する
				if (TcpCli != null)
				{
					TcpCli.Dispose();
				}

				// NetworkStreamを破棄する
				if (NetStream != null)
				{
					NetStream.Dispose();
				}

				// SendingDataBufferを破棄する
				if (SDataBuffer != null)
				{
					// The buffers are disposed only after both threads have joined, because their
					// Dispose drops the arrays and locks that the thread loops use.
					SDataBuffer.Dispose();
				}

				// ReceivedDataBufferを破棄する
				if (RDataBuffer != null)
				{
					RDataBuffer.Dispose();
				}
			}
		}

		#endregion IDisposableインターフェイスメンバ

		// ログメッセージを設定する
		private int _mSetLogMessage(LogingSpace Space, string strMessage)
		{
			// Does nothing unless mPrepare supplied a log. Messages are prefixed with the remote
			// endpoint, e.g. "クライアント[*:*] msg" when no TcpClient is set, or with "-" in both
			// places when reading the endpoint throws.
			if (Log != null)
			{
				string strCliIpAddress = "*";
				string strCliPort = "*";
				try
				{
					if (TcpCli != null)
					{
						// RemoteEndPoint can throw once the socket is closed or not yet connected,
						// which is why this read sits inside the try.
						System.Net.IPEndPoint ipPoint = (System.Net.IPEndPoint)TcpCli.Client.RemoteEndPoint;
						strCliIpAddress = ipPoint.Address.ToString();
						strCliPort = ipPoint.Port.ToString();
					}
				}
				catch (Exception)
				{
					// ここでの例外は破棄する
					// スレッドに戻す
					// 通信が確立されていない可能性有り
					strCliIpAddress = "-";
					strCliPort = "-";
				}
				Log.mOutputLog(Space,
								"クライアント[" + strCliIpAddress + ":" + strCliPort + "] " + strMessage);
				Debug.mWriteComment(Debug.enSpace.COMM, "(Debug+++++++)ExtTcpConnection._mSetLogMessage クライアント[" + strCliIpAddress + ":" + strCliPort + "] " + strMessage);
			}
			return 0;
		}

		// 送信スレッド
		private void _mThread_Send()
		{
			// SendingDataBufferから取得したデータ格納
			byte[] byteGetData = new byte[iWRITE_BUFFER_SIZE];
			// In each pass the method snapshots the state and, under the send lock, copies up to
			// 64 KB from the ring without removing it, writes it, and then releases it with
			// mAcceptGetData.
			do
			{
				int iGetDataLength = 0;

				bool bStreamError = false;
				bool bIsNeedDisconnect = false;
				string strDisconnectReason = "";

				// The state is read before taking the stream lock. mSetConnection assigns
				// NetStream under both stream locks before setting Connected, so a pass needs both
				// checks to pass before it writes.
				ClientConnectionStatus clientsts = ConnectionStatus.mGetState();
				using (new MemoryResourceAutoLock(mrNetStreamSendLock))
				{
					if ((NetStream != null) &&
						(clientsts == ClientConnectionStatus.Connected))
					{
						// 送信データがあるか確認する
						SDataBuffer.mGetData(byteGetData, ref iGetDataLength);
						// データがある場合
						if (0 < iGetDataLength)
						{
							try
							{
								// 通信先への送信処理
								NetStream.Write(byteGetData, 0, iGetDataLength);
							}
							catch (System.ObjectDisposedException Excep)
							{
								// NetStreamがない
								Debug.mWriteComment(Debug.enSpace.COMM, "ExtTcpConnection._mThread_Send (NetworkStream is already closed.) -> " + Excep.Message);
								bStreamError = true;
							}
							catch (System.IO.IOException Excep)
							{
								string strShowError = _mGetShowErrorMessageFromIOException(Excep);
								Debug.mWriteComment(Debug.enSpace.COMM, "ExtTcpConnection._mThread_Send (Socket is already closed.) -> " + strShowError);
								// An empty message means the socket error was deliberately
								// suppressed; the stream is still treated as failed, but no reason
								// is logged.
								if (strShowError != "")
								{
									strDisconnectReason = "通信が中断されました。" + strShowError;
								}
								bStreamError = true;
							}
							catch (System.Exception Excep)
							{
								Debug.mWriteComment(Debug.enSpace.COMM, "ExtTcpConnection._mThread_Send NetStream->Write is error. -> " + Excep.Message);
								strDisconnectReason = "通信が中断されました。" + Excep.Message;
								bIsNeedDisconnect = true;
							}
							// This runs whether or not Write threw, so a chunk that failed to send
							// is removed from the ring and not retried.
							SDataBuffer.mAcceptGetData(iGetDataLength);
						}
					}
				}   // ネットストリームのロック終わり

				// データが無い場合、送る量がない
				if (iGetDataLength <= 0)
				{
					// 何も送らない場合スレッドの時間を与えるためにSleepする
					// 通信が切れている場合、ここを高速でループさせるとCPUを食いつぶしてしまうので、
					// データがない場合Sleepする
					System.Threading.Thread.Sleep(10);
				}

				// 送信エラーが起きた場合
				if (bStreamError || bIsNeedDisconnect)
				{
					// ロック外で切断するように見せる
					System.Threading.Thread.Sleep(10);  // 10ms

					// The thread only marks the state Disconnected and does not close the socket.
					// If mDisconnect or the receive thread already set Disconnected, mSetState
					// returns 1 and nothing is logged, so the reason is logged at most once per
					// drop.
					if (ConnectionStatus.mSetState(ClientConnectionStatus.Disconnected) == 0)
					{
						// 状態を変更出来た場合切断ログを残す
						if (strDisconnectReason != "")
						{
							_mSetLogMessage(LogingSpace.ERR, strDisconnectReason);
						}
					}
				}
			} while (bForceFinishFlag == false);
			byteGetData = null;
		}

		/// <summary>
		/// Builds the text to show for a stream IOException. When the inner exception's exact type
		/// (not a subclass) is SocketException with code 10004, it returns "". Any other socket
		/// code gives "&lt;message&gt;（ソケットエラーコード：N）", and everything else gives the IOException's
		/// own Message.
		/// </summary>
		private static string _mGetShowErrorMessageFromIOException(
			System.IO.IOException Excep)
		{
			bool bShowException = true;
			string strShowError = "";
			if (Excep.InnerException != null)
			{
				if (Excep.InnerException.GetType() == typeof(System.Net.Sockets.SocketException))
				{
					System.Net.Sockets.SocketException Sockexp =
						(System.Net.Sockets.SocketException)Excep.InnerException;
					int intErrorCode = Sockexp.ErrorCode;
					if (intErrorCode == 10004)
					{
						// スレッド終了を伝えている可能性があるので、このタイミングでは
						// エラーを表示しないようにする
						bShowException = false;
					}
					else
					{
						strShowError
							= Sockexp.Message + "（ソケットエラーコード：" + intErrorCode.ToString() + "）";
					}
				}
			}
			// bShowException is false only in the suppressed case, which is the only way an empty
			// string is returned.
			if (strShowError == "")
			{
				if (bShowException == true)
				{
					strShowError = Excep.Message;
				}
			}
			return strShowError;
		}
		//------------------------------------------------------------------------------

		// 受信スレッド
		private void _mThread_Receive()
		{
			// ReceivedDataBufferに渡すデータ格納
			byte[] byteGetData = new byte[iREAD_BUFFER_SIZE];

			// Each pass holds the receive lock through the blocking Read and through
			// mWaitAndSetData. Anything needing that lock waits until the read returns, which is
			// why mDisconnect closes the socket before locking.
			do
			{
				// The 10 ms sleep happens only when no read was attempted; after a real read the
				// loop continues at once, because Read itself blocks while no data arrives.
				bool bReadExec = false;
				bool bStreamError = false;
				bool bIsNeedDisconnect = false;
				string strDisconnectReason = "";

				ClientConnectionStatus clientsts = ConnectionStatus.mGetState();
				using (new MemoryResourceAutoLock(mrNetStreamReceiveLock))
				{
					int intGetLength = 0;
					if (NetStream != null && clientsts == ClientConnectionStatus.Connected)
					{
						bReadExec = true;
						try
						{
							// 0byte が返る場合は切断するまで 
							intGetLength = NetStream.Read(byteGetData, 0, byteGetData.Length);
						}
						catch (System.ObjectDisposedException Excep)
						{
							// NetStreamがない
							Debug.mWriteComment(Debug.enSpace.COMM, "ExtTcpConnection._mThread_Receive (NetworkStream is already closed.) -> " + Excep.Message);
							bStreamError = true;
						}
						catch (System.IO.IOException Excep)
						{
							string strShowError = _mGetShowErrorMessageFromIOException(Excep);
							Debug.mWriteComment(Debug.enSpace.COMM, "ExtTcpConnection._mThread_Receive (Socket is already closed.) -> " + strShowError);
							if (strShowError != "")
							{
								strDisconnectReason = "通信が中断されました。" + strShowError;
							}
							bStreamError = true;
						}
						catch (Exception Excep)
						{
							Debug.mWriteComment(Debug.enSpace.COMM, "ExtTcpConnection._mThread_Receive NetStream->Read is error. -> " + Excep.Message);
							strDisconnectReason = "通信が中断されました。" + Excep.Message;
							bIsNeedDisconnect = true;
						}

						// データがある場合
						if (0 < intGetLength)
						{
							// Blocks while the ring lacks room for the whole chunk. If mDisconnect
							// ends the wait first, it returns 1 and this chunk is discarded, since
							// the result is not checked.
							RDataBuffer.mWaitAndSetData(byteGetData, intGetLength);
						}
						else
						{
							// 0byte が返った場合は相手が切断した
							bStreamError = true;
						}
					}
				}   // ネットストリームのロック終わり

				// 接続していない場合
				if (bReadExec == false)
				{
					// 受信するデータがない場合スレッドの時間を与えるためにSleepする
					// 通信が切れている場合、ここを高速でループさせるとCPUを食いつぶしてしまうので、
					// データがない場合Sleepする
					System.Threading.Thread.Sleep(10);
				}

				// 受信エラーが起きた場合
				if (bStreamError || bIsNeedDisconnect)
				{
					// ロック外で切断するように見せる
					System.Threading.Thread.Sleep(10);  // 10ms

					// Both a zero-byte Read (peer closed) and a thrown exception, which leaves
					// intGetLength at 0, reach this point; the logging rule is the same as in the
					// send thread.
					if (ConnectionStatus.mSetState(ClientConnectionStatus.Disconnected) == 0)
					{
						// 状態を変更出来た場合切断ログを残す
						if (strDisconnectReason != "")
						{
							_mSetLogMessage(LogingSpace.ERR, strDisconnectReason);
						}
					}
				}
			} while (bForceFinishFlag == false);
			byteGetData = null;
		}

		// セットアップを行う
		public int mPrepare(string strInClientName, IServerCommLog InLog)
		{
			// The two threads start immediately and poll idly until a connection is set; Log is
			// also assigned here, and until it is set _mSetLogMessage writes nothing.
			strClientName = strInClientName;
			Log = InLog;

			// スレッドを開始する
			// コネクションオブジェクト毎にスレッド実行する
			threadSend = new System.Threading.Thread(_mThread_Send);
			threadSend.Name = "Ext Client TCP Send Thread";
			threadSend.Start();
			threadReceive = new System.Threading.Thread(_mThread_Receive);
			threadReceive.Name = "Ext Client TCP Receive Thread";
			threadReceive.Start();

			return 0;
		}

		// クライアント接続情報を設定し、通信開始準備完了させる
		public int mSetConnection(TcpClient InTcpCli)
		{
			// Returns 1 for a null client, while already Connected, or when GetStream fails; it
			// returns 0 once Connected.
			if (InTcpCli == null)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnection.mSetConnection InTcpCli is null.");
				return 1;
			}

			using (new MemoryResourceAutoLock(mrConnectionLock))
			{
				if (ConnectionStatus.mGetState() == ClientConnectionStatus.Connected)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnection.mSetConnection Connection is not disconnected.");
					return 1;
				}
				// After storing the client, the method resets the receive ring and empties the
				// send ring by accepting its whole used length, e.g. with 1,000 bytes queued,
				// 1,048,576 − 1,047,576 = 1,000 bytes are released, so no data from a previous
				// connection leaks into this one.
				TcpCli = InTcpCli;

				// 送信バッファを設定する
				try
				{
					// Sets the socket's send buffer to the same 64 KB as the write chunk; a
					// failure is only logged and the connection continues.
					TcpCli.SendBufferSize = iWRITE_BUFFER_SIZE;
				}
				catch (Exception Excep)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnection.mSetConnection TcpCli.SendBufferSize is not set. -> " + Excep.Message);
				}

				// 受信バッファを初期化する
				RDataBuffer.mStartUseBuffer();
				// 送信バッファに残った前の接続の未送信データを捨てる
				SDataBuffer.mAcceptGetData(iSEND_BUFFER_SIZE - SDataBuffer.mGetBufferFreeSize());

				bool bExceptionError = false;
				// Both stream locks are taken, send then receive (the same order mDisconnect
				// uses), so neither thread is mid-write or mid-read while NetStream is replaced.
				using (new MemoryResourceAutoLock(mrNetStreamSendLock))
				using (new MemoryResourceAutoLock(mrNetStreamReceiveLock))
				{
					try
					{
						NetStream = TcpCli.GetStream();
					}
					catch (Exception Excep)
					{
						Debug.mWriteComment(Debug.enSpace.COMM, "ExtTcpConnection.mSetConnection TcpCli->GetStream is error. -> " + Excep.Message);
						_mSetLogMessage(LogingSpace.ERR, "接続に失敗しました。" + Excep.Message );
						bExceptionError = true;
					}
				}

				// 例外が起きた場合は通信確立しない事にします
				if(bExceptionError)
				{
					// On failure the state stays Disconnected. On success Connected is set only
					// after NetStream is assigned, so a thread that sees Connected and then takes
					// its stream lock finds the stream in place.
					ConnectionStatus.mSetState(ClientConnectionStatus.Disconnected);
					return 1;
				}
				
				// 通信確立状態にする
				ConnectionStatus.mSetState(ClientConnectionStatus.Connected);
			}
			return 0;
		}

		
		// このコネクションを開放可能なものとする
		public int mEndUse()
		{
			// Only records that the owner no longer needs this connection; no resources are
			// released here.
			bUseEnded = true;
			return 0;
		}
		// もうこの接続は使われない
		public bool mGetIsUseEnded()
		{
			return bUseEnded;
		}

		// 切断する
		public int mDisconnect()
		{
			// The receive ring's use is ended first so a receive thread waiting for space leaves
			// its wait loop. The client and stream are closed before the stream locks are taken
			// because the receive thread may hold its lock inside a blocking Read; closing makes
			// that Read return and frees the lock.
			using (new MemoryResourceAutoLock(mrConnectionLock))
			{
				// 受信バッファを使わないようにする
				RDataBuffer.mEndUseDataBuffer();

				// ConnectionステータスがDisconnectedにならないとRecive側で通知してくれない為、
				// 排他処理の場合の為先に切断処理を行っておく
				if (TcpCli != null)
				{
					TcpCli.Close();
				}

				if (NetStream != null)
				{
					NetStream.Close();
				}

				// 正式に排他して、NetStreamをNULLにする
				using (new MemoryResourceAutoLock(mrNetStreamSendLock))
				using (new MemoryResourceAutoLock(mrNetStreamReceiveLock))
				{
					// Under both stream locks the objects are disposed and nulled, so a repeated
					// call finds nulls and only sets the state again.
					if (TcpCli != null)
					{
						TcpCli.Dispose();
						TcpCli = null;
					}

					IDisposable disp = NetStream;
					if (disp != null)
					{
						disp.Dispose();
						NetStream = null;
					}
				}
				// The result is ignored. Once this sets Disconnected, a thread's later failure on
				// the closed stream gets 1 from mSetState and logs nothing, so a requested
				// disconnect produces no error log.
				ConnectionStatus.mSetState(ClientConnectionStatus.Disconnected);
			}
			return 0;
		}

		// 現在の接続状態を取得する
		public ClientConnectionStatus mGetConnectionStatus()
		{
			using (new MemoryResourceAutoLock(mrConnectionLock))
			{
				return ConnectionStatus.mGetState();
			}
		}

		// Sendバッファの空き容量を取得する
		public int mGetSendBufferFreeSize()
		{
			return SDataBuffer.mGetBufferFreeSize();
		}
		// Sendバッファが空かどうか
		public bool mIsSendBufferEmpty()
		{
			return SDataBuffer.mIsBufferEmpty();
		}

		// 送信を依頼する
		public int mSendData(byte[] byteSend, int iStartIndex, int iSize)
		{
			// Returns 2 for bad arguments or when not Connected, 1 when the ring lacks room for
			// the whole block (nothing is written and the caller may retry), 128 for other buffer
			// errors, and 0 on success or when iSize is not positive.
			if (byteSend == null)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnection.mSendData byteSend is null.");
				return 2;
			}
			// The start index must be inside the array, so an empty array returns 2 even with
			// iSize 0.
			if (iStartIndex < 0 || byteSend.Length <= iStartIndex)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnection.mSendData iStartIndex is error. -> " + iStartIndex.ToString());
				return 2;
			}
			// e.g. a 10-byte array with start 8 and size 3 needs index 10, and 8 + 3 = 11 > 10, so
			// the call returns 2.
			if (byteSend.Length < iStartIndex + iSize)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnection.mSendData iSize is large. -> " + iSize.ToString() + "byte");
				return 2;
			}
			if (iSize <= 0)
			{
				return 0;
			}

			using (new MemoryResourceAutoLock(mrConnectionLock))
			{
				if (ConnectionStatus.mGetState() != ClientConnectionStatus.Connected)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtTcpConnection.mSendData TcpCli is not Connect.");
					return 2;
				}

				// mSetData stores the block whole or not at all; it never splits a block across
				// calls.
				int iExecRet = SDataBuffer.mSetData(byteSend, iStartIndex, iSize);
				if (iExecRet != 0)
				{
					if (iExecRet == 1)
					{
						return 1;
					}
					else
					{
						Debug.mWriteComment(Debug.enSpace.ERR, "ExtTcpConnection.mSendData SDataBuffer.mSetData is error.");
						return 128;
					}
				}
			}
			return 0;
		}

		// 受信したデータを受け取る
		public int mGetReceivedData(byte[] byteOutData, ref int iOutDataSize)
		{
			// Copies up to byteOutData.Length bytes without removing them, and the caller must
			// pass the bytes it consumed to mAcceptGetReceivedData. When not Connected it reports
			// 0 bytes, so data still buffered after a drop cannot be read. A null array returns
			// 128 and leaves iOutDataSize unchanged.
			using (new MemoryResourceAutoLock(mrConnectionLock))
			{
				if (byteOutData == null)
				{
					Debug.mWriteComment(Debug.enSpace.ERR,
						 "ExtTcpConnection.mGetReceivedData byteOutData is null.");
					return 128;
				}
				if (ConnectionStatus.mGetState() != ClientConnectionStatus.Connected)
				{
					iOutDataSize = 0;
					return 0;
				}

				RDataBuffer.mGetData(byteOutData, ref iOutDataSize);
			}
			return 0;
		}

		// 受信データの取得を完了する
		public virtual int mAcceptGetReceivedData(int iDataSize)
		{
			// Does nothing when not Connected, matching mGetReceivedData's zero-size result in
			// that state.
			using (new MemoryResourceAutoLock(mrConnectionLock))
			{

				if (ConnectionStatus.mGetState() != ClientConnectionStatus.Connected)
				{
					return 0;
				}

				RDataBuffer.mAcceptGetData(iDataSize);
			}
			return 0;
		}

		// ログコントローラーにメッセージを設定する
		public int mSetLogMessage(LogingSpace Space, string strMessage)
		{
			return _mSetLogMessage(Space, strMessage);
		}

		// 送信用データバッファクラス
		private class SendingDataBuffer : IDisposable
		{
			// リングバッファの先頭位置（送っても良いデータ位置）
			private int iDataStartPointer;
			// リングバッファのデータ長（送信データ長）
			private int iDataLength;

			// リングバッファのリソースマネージャ
			private MemoryResourceManager mrDataLock;

			// データ格納バッファ
			private byte[] byteDataBuffer;

			// コンストラクタ
			public SendingDataBuffer(int iBufferSize)
			{
				// Ring layout: iDataStartPointer is the index of the oldest unsent byte,
				// iDataLength counts queued bytes, free space is the array length minus
				// iDataLength, and the append point is (start + length) wrapped once.
				iDataStartPointer = 0;
				iDataLength = 0;
				byteDataBuffer = new byte[iBufferSize];
				mrDataLock = new MemoryResourceManager(1);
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
					if (byteDataBuffer != null)
					{
						byteDataBuffer = null;
					}
					mrDataLock = null;
				}
			}

			#endregion IDisposableインターフェイスメンバ

			// 送信用バッファ空きサイズを返す
			public int mGetBufferFreeSize()
			{
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					// バッファ空き容量
					int iBufferFreeLen = byteDataBuffer.Length - iDataLength;
					return iBufferFreeLen;
				}
			}
			// 送信用バッファが空かどうか
			public bool mIsBufferEmpty()
			{
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					if (iDataLength == 0)
					{
						return true;
					}
					return false;
				}
			}

			// バッファにデータを書き込む（１つの送信データはバッファ内で分割しない）
			public int mSetData(
				byte[] byteData,
				int iDataStartIndex,
				int iDataSize)
			{
				// Returns 128 for bad arguments, 1 when free space is smaller than the block
				// (nothing copied), and 0 otherwise.
				if (byteData == null)
				{
					Debug.mWriteComment(Debug.enSpace.ERR,
						"ExtTcpConnection.SendingDataBuffer.mSetData byteData is null.");
					return 128;
				}
				if (iDataStartIndex < 0 || byteData.Length <= iDataStartIndex)
				{
					Debug.mWriteComment(Debug.enSpace.ERR,
						 "ExtTcpConnection.SendingDataBuffer.mSetData iDataStartIndex is error. -> " + iDataStartIndex.ToString());
					return 128;
				}
				if (byteData.Length < iDataStartIndex + iDataSize)
				{
					Debug.mWriteComment(Debug.enSpace.ERR,
						"ExtTcpConnection.SendingDataBuffer.mSetData iDataSize is large. -> " + iDataSize.ToString() +"byte");
					return 128;
				}
				if (iDataSize <= 0)
				{
					return 0;
				}

				using (new MemoryResourceAutoLock(mrDataLock))
				{
					int iBufferLen = 0;     // バッファサイズ
					int iDataLen = 0;       // 書き込まれているデータ長
					int iBufferFreeLen = 0; // バッファ空き容量

					iBufferLen = byteDataBuffer.Length;
					iDataLen = iDataLength;
					iBufferFreeLen = iBufferLen - iDataLen;
					if (iDataSize > iBufferFreeLen)
					{
						return 1;
					}
					// Since the start is below the buffer length and the data length is at most
					// that length, a single subtraction wraps the append point. e.g. start
					// 1,048,570 with 4 bytes queued gives 1,048,574; writing 10 bytes copies 2 to
					// the end and 8 to index 0.
					int iAppendPnt = iDataStartPointer + iDataLen;
					if (iBufferLen <= iAppendPnt)
					{
						iAppendPnt = iAppendPnt - iBufferLen;
					}

					int iFirstWriteLen = iDataSize;
					int iSecondWriteLen = 0;
					if (iBufferLen < iAppendPnt + iFirstWriteLen)
					{
						iFirstWriteLen = iBufferLen - iAppendPnt;
						iSecondWriteLen = iDataSize - iFirstWriteLen;
					}

					System.Buffer.BlockCopy(
						byteData, iDataStartIndex,
						byteDataBuffer, iAppendPnt,
						iFirstWriteLen);

					if (0 < iSecondWriteLen)
					{
						System.Buffer.BlockCopy(
							byteData, iDataStartIndex + iFirstWriteLen,
							byteDataBuffer, 0,
							iSecondWriteLen);
					}
					iDataLength = iDataLength + iDataSize;
				}
				return 0;
			}

			// バッファからデータを取得する
			public int mGetData(byte[] byteOutData, ref int iOutDataSize)
			{
				// Copies min(queued, out length) bytes starting at the start pointer, wrapping to
				// index 0 when needed, and leaves the pointer alone; only mAcceptGetData advances
				// it. e.g. start 1,048,570 with 100 queued copies 6 bytes then 94.
				if (byteOutData == null)
				{
					Debug.mWriteComment(Debug.enSpace.ERR,
						"ExtTcpConnection.SendingDataBuffer.mGetData byteOutData is null.");
					return 128;
				}

				using (new MemoryResourceAutoLock(mrDataLock))
				{
					if (byteOutData == null)
					{
						Debug.mWriteComment(Debug.enSpace.ERR,
							 "ExtTcpConnection.SendingDataBuffer.mGetData byteOutData is null.");
						return 128;
					}
					if (iDataLength <= 0)
					{
						iOutDataSize = 0;
						return 0;
					}

					int iOutBufLen = byteOutData.Length;
					int iReadBufLen = iDataLength;
					if (iOutBufLen < iReadBufLen)
					{
						iReadBufLen = iOutBufLen;
					}

					int iReadBufferLen = byteDataBuffer.Length;
					int iReadBufferIndex = iDataStartPointer;
					int iFirstReadLen = iReadBufLen;
					int iSecondReadLen = 0;
					if (iReadBufferLen < iReadBufferIndex + iFirstReadLen)
					{
						// バッファを継いで取得しないといけない場合
						iFirstReadLen = iReadBufferLen - iReadBufferIndex;
						iSecondReadLen = iReadBufLen - iFirstReadLen;
					}

					System.Buffer.BlockCopy(
						byteDataBuffer, iReadBufferIndex,
						byteOutData, 0,
						iFirstReadLen);

					if (0 < iSecondReadLen)
					{
						System.Buffer.BlockCopy(
							byteDataBuffer, 0,
							byteOutData, iFirstReadLen,
							iSecondReadLen);
					}
					iOutDataSize = iReadBufLen;
				}
				return 0;
			}

			// データを取得したことを通知し、バッファを解放する
			public int mAcceptGetData(int iDataSize)
			{
				// Advances the start by iDataSize with one wrap and shrinks the length. e.g.
				// 1,048,570 + 100 = 1,048,670 wraps to 94. The range check is against the buffer
				// size only.
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					if (iDataSize < 0 || byteDataBuffer.Length < iDataSize)
					{
						Debug.mWriteComment(Debug.enSpace.ERR,
							"ExtTcpConnection.SendingDataBuffer.mAcceptGetData iDataSize is error. -> " + iDataSize.ToString());
						return 128;
					}

					// バッファの先頭位置をずらす
					int iCheckPnt = iDataStartPointer;
					iCheckPnt = iCheckPnt + iDataSize;
					if (byteDataBuffer.Length <= iCheckPnt)
					{
						iCheckPnt = iCheckPnt - byteDataBuffer.Length;
					}
					iDataStartPointer = iCheckPnt;
					iDataLength = iDataLength - iDataSize;
				}
				return 0;
			}
		}

		// 受信用データバッファクラス
		private class ReceivedDataBuffer : IDisposable
		{
			/// <summary>
			/// Set by mEndUseDataBuffer and cleared by mStartUseBuffer; while set, mWaitAndSetData
			/// stops waiting for space.
			/// </summary>
			private bool bReadFinishFlag;

			// リングバッファの先頭位置
			private int iDataStartPointer;
			// 有効データ長
			private int iDataLength;

			// リングバッファのリソースマネージャ
			private MemoryResourceManager mrDataLock;

			// データ格納バッファ
			private byte[] byteDataBuffer;

			// コンストラクタ
			public ReceivedDataBuffer(int iBufferSize)
			{
				bReadFinishFlag = false;
				iDataStartPointer = 0;
				iDataLength = 0;
				byteDataBuffer = new byte[iBufferSize];
				mrDataLock = new MemoryResourceManager(1);
			}

			#region IDisposableインターフェイスメンバ

			// C#で規定されているDisposeの明示的呼び出し
			public void Dispose()
			{
				Dispose(true);		// 明示的に行うのでtrue
			}

			// リソースの解放処理
			protected virtual void Dispose(bool bDisposing)
			{
				// リソースが解放可能なのかどうかを判断
				if (bDisposing)
				{
					if (byteDataBuffer != null)
					{
						byteDataBuffer = null;
					}
					mrDataLock = null;
				}
			}

			#endregion IDisposableインターフェイスメンバ

			// 受信バッファをリセットして使用開始する
			public int mStartUseBuffer()
			{
				// Resets to an empty ring, discarding any bytes left from a previous connection.
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					bReadFinishFlag = false;
					iDataStartPointer = 0;
					iDataLength = 0;
				}
				return 0;
			}
			// 受信バッファの使用を終了する
			public int mEndUseDataBuffer()
			{
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					bReadFinishFlag = true;
				}
				return 0;
			}

			// バッファにデータを受信するが、空きがない場合待ち状態に入る
			public int mWaitAndSetData(byte[] byteData, int iDataSize)
			{
				// The lock is taken and returned by hand rather than through a using block because
				// it must be released during each sleep in the wait loop; every return path gives
				// the permission back.
				mrDataLock.mGetPermission();

				if (byteData.Length < iDataSize)
				{
					Debug.mWriteComment(Debug.enSpace.ERR,
						"ExtTcpConnection.ReceivedDataBuffer.mWaitAndSetData iDataSize is large. -> " + iDataSize.ToString() + "byte");
					mrDataLock.mReturnPermission();
					return 128;
				}
				if (iDataSize <= 0)
				{
					mrDataLock.mReturnPermission();
					return 0;
				}

				int iBufferLen = 0;     // バッファサイズ
				int iDataLen = 0;       // 書き込まれているデータ長
				int iBufferFreeLen = 0; // バッファ空き容量

				// 受信データ待ちループ
				do
				{
					// Each pass releases the lock for 5 ms so the reader can accept data and make
					// room. The space test comes before the flag test, so a chunk that fits is
					// stored even after mEndUseDataBuffer.
					iBufferLen = byteDataBuffer.Length;
					iDataLen = iDataLength;
					iBufferFreeLen = iBufferLen - iDataLen;

					if (iDataSize <= iBufferFreeLen)
					{
						// データ格納可能
						break;
					}
					mrDataLock.mReturnPermission();

					// バッファ満室
					System.Threading.Thread.Sleep(5);

					mrDataLock.mGetPermission();
			   } while (bReadFinishFlag == false);
			   
				// 格納できないまま停止要求が来た場合は終了する
				if (iBufferFreeLen < iDataSize)
				{
					mrDataLock.mReturnPermission();
					return 1;
				}

				// バッファ書込み
				int iAppendPnt = iDataStartPointer + iDataLen;
				if (iBufferLen <= iAppendPnt)
				{
					iAppendPnt = iAppendPnt - iBufferLen;
				}

				// バッファを跨いで書けるようにする
				int iFirstWriteLen = iDataSize;
				int iSecondWriteLen = 0;
				if (iBufferLen < iAppendPnt + iFirstWriteLen)
				{
					// バッファを継いで取得しないといけない場合
					iFirstWriteLen = iBufferLen - iAppendPnt;
					iSecondWriteLen = iDataSize - iFirstWriteLen;
				}

				// バッファ書込み
				System.Buffer.BlockCopy(
					byteData, 0,
					byteDataBuffer, iAppendPnt,
					iFirstWriteLen);

				if (0 < iSecondWriteLen)
				{
					System.Buffer.BlockCopy(
						byteData, iFirstWriteLen,
						byteDataBuffer, 0,
						iSecondWriteLen);
				}

				iDataLength = iDataLength + iDataSize;

				mrDataLock.mReturnPermission();
				return 0;
			}

			// 有効データ長を取得する
			public int mGetDataLength()
			{
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					return iDataLength;
				}
			}

			// バッファからデータを取得する
			public int mGetData(byte[] byteOutData, ref int iOutDataSize)
			{
				// Copies without consuming, the same way as the send ring's mGetData;
				// mAcceptGetData must follow with the consumed count.
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					if (byteOutData == null)
					{
						Debug.mWriteComment(Debug.enSpace.ERR,
							"ExtTcpConnection.ReceivedDataBuffer.mGetData byteOutData is null.");
						return 128;
					}
					if (iDataLength <= 0)
					{
						iOutDataSize = 0;
						return 0;
					}

					int iOutBufLen = byteOutData.Length;
					int iReadBufLen = iDataLength;
					if (iOutBufLen < iReadBufLen)
					{
						iReadBufLen = iOutBufLen;
					}

					int iReadBufferLen = byteDataBuffer.Length;
					int iReadBufferIndex = iDataStartPointer;
					int iFirstReadLen = iReadBufLen;
					int iSecondReadLen = 0;
					if (iReadBufferLen < iReadBufferIndex + iFirstReadLen)
					{
						// バッファを継いで取得しないといけない場合
						iFirstReadLen = iReadBufferLen - iReadBufferIndex;
						iSecondReadLen = iReadBufLen - iFirstReadLen;
					}

					System.Buffer.BlockCopy(
						byteDataBuffer, iReadBufferIndex,
						byteOutData, 0,
						iFirstReadLen);

					if (0 < iSecondReadLen)
					{
						System.Buffer.BlockCopy(
							byteDataBuffer, 0,
							byteOutData, iFirstReadLen,
							iSecondReadLen);
					}
					iOutDataSize = iReadBufLen;
				}
				return 0;
			}

			// データを取得したことを通知し、バッファを解放する
			public int mAcceptGetData(int iDataSize)
			{
				// Advances and wraps the start pointer exactly as the send ring does, e.g.
				// 1,048,570 + 100 becomes 94.
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					if (iDataSize < 0 || byteDataBuffer.Length < iDataSize)
					{
						Debug.mWriteComment(Debug.enSpace.ERR,
								"ExtTcpConnection.ReceivedDataBuffer.mAcceptGetData iDataSize is error. -> " + iDataSize.ToString());
						return 128;
					}
					// バッファの先頭位置をずらす
					int iCheckPnt = iDataStartPointer;
					iCheckPnt = iCheckPnt + iDataSize;
					if (byteDataBuffer.Length <= iCheckPnt)
					{
						iCheckPnt = iCheckPnt - byteDataBuffer.Length;
					}
					iDataStartPointer = iCheckPnt;
					iDataLength = iDataLength - iDataSize;
				}
				return 0;
			}
		}

	}
}
