/*
 * Listens for TCP clients through an ExtTcpServer and turns each accepted connection into an
 * ExtMediaConnection set up with the stock and message limits given to the constructor. The new
 * connection is passed to NewClientConnected subscribers. If there are none, it is disposed at
 * once, so a handler must be attached before StartServer for any client to be kept. StopServer
 * only ends listening, while Dispose ends listening and also disposes the TCP server.
 */
using System;
using ExtServerLib;
using ExtServerLib.Tools;
using ExtServerLib.Log;


namespace ExtMediaServerLib
{
    public class ExtFileDataServer : IDisposable
    {
        /// <summary>
        /// コネクションについた時のイベント
        /// </summary>
        public event ExtMediaClientConnectedEventHandler NewClientConnected;

        private string strServer;

        private int iPortNo;

        private int iMaxConnectionCount;

        private int iMaxMediaDataStockCount;

        private int iMaxMessageCharacterCount;

        /// <summary>
        /// Created and subscribed in the constructor, so its callback is live from the moment
        /// StartServer begins listening.
        /// </summary>
        private ExtTcpServer server;

        private IServerCommLog Log;

        private bool bDisposed;
        
        public ExtFileDataServer(string serverIp, int serverPort, int maxConnection, int maxMediaDataStock, int maxMessageCharacter, IServerCommLog log)
        {
            strServer = serverIp;
            iPortNo = serverPort;
            iMaxConnectionCount = maxConnection;
            iMaxMediaDataStockCount = maxMediaDataStock;
            iMaxMessageCharacterCount = maxMessageCharacter;
            Log = log;
            server = new ExtTcpServer(Log, maxConnection);
            server.NewClientConnected += new ExtTcpConnectedEventHandler(_mCallback_ClientConnected);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Listening is ended before the TCP server is disposed; later Dispose calls return at
        /// once.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
            {
                return;
            }

            if (bDisposing)
            {
                if (server != null)
                {
                    server.EndListen();
                    server.Dispose();
                    server = null;
                }
            }

            bDisposed = true;
        }
        
        
        // サーバーからのコールバックメソッド
        private void _mCallback_ClientConnected(ExtTcpConnectedEventArgs e)
        {
            // Exceptions from building the media connection propagate back into the TCP server's
            // callback.
            ExtMediaConnection newClient = null;
            try
            {
                newClient = new ExtMediaConnection(e.GetConnectionHdr(), iMaxMediaDataStockCount, iMaxMessageCharacterCount, Log);
            }
            catch (Exception)
            {
                throw;
            }

            // Connectionが増えたことのコールバックを発生させる
            ExtMediaClientConnectedEventArgs eventArgs = new ExtMediaClientConnectedEventArgs(newClient);
            // The delegate is copied to a local, so a subscriber removing itself between the null
            // test and the call cannot cause a null invocation.
            ExtMediaClientConnectedEventHandler temp = NewClientConnected;
            if (temp != null)
            {
                // The subscriber takes over the connection; this method keeps no reference to it.
                temp(eventArgs);
            }
            else
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtFileDataServer._mCallback_ClientConnected a event is not prepared.");
                newClient.Dispose();
                newClient = null;
            }
        }

        /// <summary>
        /// サーバー開始処理を行う
        /// </summary>
        public void StartServer()
        {
            try
            {
                server.StartListen(strServer, iPortNo);
            }
            catch(Exception ex)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtServerControlTest._mTestLoop server.StartListen failed. -> " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Unlike Dispose, this leaves the TCP server object alive.
        /// </summary>
        public void StopServer()
        {
            server.EndListen();
        }


    }
}
