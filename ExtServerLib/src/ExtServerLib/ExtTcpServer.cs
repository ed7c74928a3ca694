/*
 * Accepts TCP clients on a background thread. The thread polls Pending every 10 ms, and on each
 * pass also purges clients whose use has ended. It registers each accepted client in
 * ExtTcpConnectionList and raises NewClientConnected with the result. StartListen and EndListen
 * coordinate through bForceFinishFlag and a Join on the thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExtServerLib.Tools;
using ExtServerLib.Log;

namespace ExtServerLib
{
	// TCP接続の待受を行い、接続毎にExtTcpConnectionを作成するサーバークラス
	public class ExtTcpServer : IDisposable
	{
		// クライアントが接続した時のイベント
		public event ExtTcpConnectedEventHandler NewClientConnected;

		// 動作ステータス
		private ExtServerStatus Status;
		// 待受オブジェクト
		private TcpListener Listener;
		// 接続リスト
		private ExtTcpConnectionList ConnectionList;
		// ログコンテキスト
		private IServerCommLog Log;
		// 待受スレッド
		private Thread threadListen;
		// 強制終了フラグ
		private bool bForceFinishFlag;

		public ExtTcpServer(IServerCommLog InLog, int iMaxConnection)
		{
			Log = InLog;
			Status = ExtServerStatus.InPreparation;
			ConnectionList = new ExtTcpConnectionList();
			// The list enforces the connection limit; mCreateClient fails once it is reached.
			ConnectionList.mPrepare(iMaxConnection, InLog);
		}

		public void Dispose()
		{
			EndListen();
			if (ConnectionList != null)
			{
				ConnectionList.Dispose();
				ConnectionList = null;
			}
		}

		// 待受を開始する（待受出来ない場合は例外を返す）
		public void StartListen(string strIp, int iPort)
		{
			// Any previous listener and thread are shut down first, so calling StartListen again
			// replaces them.
			EndListen();
			try
			{
				Listener = new TcpListener(IPAddress.Parse(strIp), iPort);
				Listener.Start();
			}
			catch (Exception)
			{
				// On a bind failure the status becomes Error and the exception reaches the caller.
				Listener = null;
				Status = ExtServerStatus.Error;
				throw;
			}
			Status = ExtServerStatus.Listening;
			bForceFinishFlag = false;
			threadListen = new Thread(_mThread_Listen);
			threadListen.Name = "Ext Tcp Server Listen Thread";
			threadListen.Start();
		}

		// 待受を終了する
		public void EndListen()
		{
			// The flag ends the loop; Join then waits for the thread to finish its current pass,
			// at most a 10 ms sleep or one accept, before the listener is stopped.
			bForceFinishFlag = true;
			if (threadListen != null)
			{
				threadListen.Join();
				threadListen = null;
			}
			if (Listener != null)
			{
				Listener.Stop();
				Listener = null;
			}
			Status = ExtServerStatus.InPreparation;
		}

		// 待受スレッド
		private void _mThread_Listen()
		{
			while (bForceFinishFlag == false)
			{
				// 使用終了したクライアントを切断する
				ConnectionList.mDeleteUseEndedClient();
				// Polling Pending keeps the thread out of a blocking AcceptTcpClient, so the stop
				// flag is rechecked at least every 10 ms.
				if (Listener.Pending() == false)
				{
					Thread.Sleep(10);
					continue;
				}
				try
				{
					TcpClient NewClient = Listener.AcceptTcpClient();
					ExtTcpConnectedEventArgs ConnectedEventArgs = null;
					if (ConnectionList.mCreateClient(NewClient.Client.RemoteEndPoint.ToString(), NewClient, ref ConnectedEventArgs) != 0)
					{
						Log?.mOutputLog(LogingSpace.WARN, "接続を受け付けられませんでした。");
						NewClient.Close();
						continue;
					}
					// Raised on the listen thread, not on the caller's thread.
					NewClientConnected?.Invoke(ConnectedEventArgs);
				}
				catch (Exception Excep)
				{
					// 待受スレッドは止めない
					Log?.mOutputLog(LogingSpace.WARN, "接続の受付に失敗しました。" + Excep.Message);
				}
			}
		}
	}
}
