/*
 * Runs the schedule data server on top of ExtMediaServerLib. mPrepare, allowed once, builds a
 * waiting pool for clients that have not yet named a source, one single-slot pool per source name
 * and a pool for unknown names, and hands the per-source pools to the caller. mSetParam stores
 * network and authentication settings, then restarts or stops the ExtFileDataServer. New clients
 * enter the waiting pool from the server's connect event. Each mControlLoop call moves clients
 * whose source name is known into the matching pool and disconnects those that asked to end. The
 * class also serves as the server's IServerCommLog, forwarding library messages to the application
 * log.
 */
using System;


using Lorrabex.Tools;
using ExtServerLib.Tools;
using ExtServerLib.Log;
using ExtMediaServerLib;

using ExtServerLib;

namespace ActivityScheduleServer
{
    using enSpace = ExtServerLib.Tools.Debug.enSpace;
    using LogingSpace = ExtServerLib.Log.LogingSpace;

    class YoteiDataExtMediaServerControl : IDisposable , IServerCommLog
    {
        #region プロパティ定義

        /// <summary>
        /// The single media name offered to every connection routed to a known source.
        /// </summary>
        private const string strMEDIA_NAME = "file-data";
        /// <summary>
        /// Capacity of the waiting pool and of the unknown-source pool; it is also passed to the
        /// server as its connection limit.
        /// </summary>
        private const int iMAX_CONNECTION = 200;       // 最大接続数
        /// <summary>
        /// Each per-source pool holds at most one connection. A second client asking for a source
        /// that already has one gets the [B1] message and is disposed.
        /// </summary>
        private const int iMAX_CONNECTION_IN_POOL = 1; // 1ファイル複数参照不可
        /// <summary>
        /// This value and the next are only passed through to the ExtFileDataServer constructor in
        /// mSetParam.
        /// </summary>
        private const int iMEDIA_STOCK_NUM = 50;
        private const int iMESSAGE_CHAR_NUM = 10000;

        // 対応するデータファイルのソースリスト
        // = YoteiSource 構造体配列からSource名のみに変換したもの
        private string[] SourceNames;

        // 認証時のドメイン名
        private string strRealm;

        // サーバーを動作させる場合true
        private bool bUseServer;
        // サーバーのIP
        private string strServerIp;
        // サーバーのポート
        private int iServerPort;
        // サーバーへの接続に必要な認証パラメータ
        private ExtAuthParameter[] AuthParams;
        // 認証パラメータもしくは認証を、接続時のチェックでバイパスする場合true
        private bool bBypassAuth;

        // 動画サーバー
        private ExtFileDataServer extServer;
        // Source名発行待ちクライアントのプール
        private SourceNameWaitConnectionPool extWaitingPool;
        // ソース名が確定したファイルDATA接続プール
        private ExtMediaServerLib.FileDataSendConnectionPool[] extConnectionPools;
        // 対応ソースがない接続プール
        private ExtMediaServerLib.ExtMediaConnectionPool extSourceNotSupportedPool;

        // ログ出力
        private ILogingTool Log;

        // Dispose済みフラグ
        private bool bDisposed;

        #endregion


        #region 初期化・解放


        // コンストラクタ
        public YoteiDataExtMediaServerControl()
        {
            // 基本プロパティ

            SourceNames = null;
            strRealm = "";

            // Network 用

            bUseServer = false;
            strServerIp = "";
            // Stays -1 until mSetParam stores a port.
            iServerPort = -1;
            AuthParams = null;
            bBypassAuth = false;


            // ポインタ

            extServer = null;
            // The pools stay null until mPrepare; a non-null extWaitingPool is what mPrepare
            // treats as already prepared.
            extWaitingPool = null;
            extConnectionPools = null;
            extSourceNotSupportedPool = null;

            // Null until mPrepare, so mOutputLog drops any message written before then.
            Log = null;

        }



        // GC dispose
        public void Dispose()
        {
            // Always takes the managed path; a second call returns at once because bDisposed is
            // already set.
            Dispose(true);
        }


        // Dispose本体
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
                return; // Dispose済み

            // The server is stopped first and disposed only after every pool has been
            // disconnected.
            if (bDisposing)
            {
                // Managedリソースの解放

                if (extServer != null)
                    extServer.StopServer();

                if (extSourceNotSupportedPool != null)
                    extSourceNotSupportedPool.DisconnectAll();

                if (extConnectionPools != null)
                {
                    for (int i = 0; i < extConnectionPools.Length; i++)
                    {
                        extConnectionPools[i].DisconnectAll();
                        extConnectionPools[i].Dispose();
                    }
                }
                extConnectionPools = null;

                if (extWaitingPool != null)
                {
                    extWaitingPool.DisconnectAll();
                    extWaitingPool.Dispose();
                }

                if (extServer != null)
                {
                    extServer.Dispose();
                    extServer = null;
                }


            }

            // Set even when bDisposing is false, so any later call does nothing.
            bDisposed = true;
        }

        #endregion


        #region 制御ロジック（外部クライアント制御）

        // クライアント受付
        private void _mClientConnected(ExtMediaClientConnectedEventArgs e)
        {
            // Handler for the server's NewClientConnected event. It only parks the connection;
            // routing by source name happens later in mControlLoop.
            ExtMediaConnection _conn = null;
            try
            {
                // クライアントとの接続を取得する
                _conn = e.GetConnectionHdr();

                // 待機プールに入れておく
                if (!extWaitingPool.AddConnection(_conn))
                {
                    // When the waiting pool is full (200 connections), the connection is detached
                    // from _conn before disposal. That way the catch block below cannot dispose it
                    // again if Dispose throws.
                    mOutputLog(LogingSpace.ERR, "接続最大数（" + iMAX_CONNECTION.ToString() + "）を超えているため接続に失敗しました。");
                    ExtMediaConnection _rejected = _conn;
                    _conn = null;
                    _rejected.Dispose();
                    return;
                }
            }
            catch (Exception ex)
            {
                mOutputLog(LogingSpace.ERR, "接続に失敗しました。" + ex.Message);
                // Any failure after the connection was obtained disposes it; a failure during that
                // disposal is only logged.
                if (_conn != null)
                {
                    try
                    {
                        _conn.Dispose();
                    }
                    catch (Exception ex3)
                    {
                        Debug.mWriteComment(enSpace.Warning, "YoteiDataExtMediaServerControl._mClientConnected connection dispose error. -> " + ex3.Message);
                        mOutputLog(LogingSpace.ERR, "接続の切断に失敗しました(dispose)。" + ex3.Message);
                    }
                    _conn = null;
                }
                return;
            }
        }
        #endregion

        #region 制御ロジック



        // サーバー終了
        private int _mStopServer()
        {
            // Unlike Dispose, this leaves every pool usable, so mSetParam can start a new server
            // afterwards. With no server running, only the pool disconnects take place.
            if (extServer != null)
            {
                mOutputLog(LogingSpace.COMM, "行動予定サーバーを終了します");
                extServer.StopServer();
            }

            if (extSourceNotSupportedPool != null)
                extSourceNotSupportedPool.DisconnectAll();

            if (extConnectionPools != null)
            {
                for (int i = 0; i < extConnectionPools.Length; i++)
                {
                    extConnectionPools[i].DisconnectAll();
                }
            }

            if (extWaitingPool != null)
                extWaitingPool.DisconnectAll();

            // Clearing extServer makes mControlLoop skip its work until a new server is created.
            if (extServer != null)
            {
                extServer.Dispose();
                extServer = null;
            }
            return 0;
        }
        #endregion

        #region settings



        // 準備
        public int mPrepare(ILogingTool inLog, string[] inSourceNames, string inRealm, ref ExtMediaServerLib.FileDataSendConnectionPool[] outConnectionPoolHdrs)
        {
            // Returns Resources.RETURN_ARGUMENT_ERROR without changing state in three cases: a
            // null name list, a pool array that is not null on entry, or a second call.
            if (inSourceNames == null)
            {
                Debug.mWriteComment(enSpace.Warning, "YoteiDataExtMediaServerControl.mPrepare inSourceNames is null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }
            if (outConnectionPoolHdrs != null)
            {
                Debug.mWriteComment(enSpace.Warning, "YoteiDataExtMediaServerControl.mPrepare outConnectionPoolHdrs is not null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }
            if (extWaitingPool != null)
            {
                Debug.mWriteComment(enSpace.Warning, "YoteiDataExtMediaServerControl.mPrepare already prepared.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }


            Log = inLog;


            // The names are placed in a new array, so later changes to the caller's array do not
            // affect routing.
            SourceNames = new string[inSourceNames.Length];
            for(int i = 0; i < SourceNames.Length; i++)
                SourceNames[i] = inSourceNames[i];


            strRealm = inRealm;

            // Pool index i serves SourceNames[i]. With names "1" to "100" from the main window, a
            // client asking for "7" goes to pool 6.
            extWaitingPool = new SourceNameWaitConnectionPool(iMAX_CONNECTION);
            extConnectionPools = new ExtMediaServerLib.FileDataSendConnectionPool[SourceNames.Length];
            for (int i = 0; i < extConnectionPools.Length; i++)
            {
                extConnectionPools[i] = new ExtMediaServerLib.FileDataSendConnectionPool(iMAX_CONNECTION_IN_POOL);
            }
            extSourceNotSupportedPool = new ExtMediaConnectionPool(iMAX_CONNECTION);

            // The caller receives the same array object, not a copy, so it works with the very
            // pools this class fills and disconnects.
            outConnectionPoolHdrs = extConnectionPools;

            return 0;
        }



        // サーバー設定
        public int mSetParam(MediaServerMode msServerMode, string strInServerNetworkIp, int iInServerPort, ExtAuthParameter[] InAuthParams, bool bInBypassAuth)
        {
            bool bIsServerOn = false;
            // LocalMode and NetworkMode both run the server. Only NetworkMode uses the given
            // address; LocalMode always uses the loopback address.
            if (msServerMode != MediaServerMode.Off)
            {
                bIsServerOn = true;
            }

            string strServerIpTmp = "127.0.0.1";
            if (msServerMode == MediaServerMode.NetworkMode)
            {
                strServerIpTmp = strInServerNetworkIp;
            }

            // Settings are stored before the server is touched, even when the mode is Off.
            bUseServer = bIsServerOn;
            strServerIp = strServerIpTmp;
            iServerPort = iInServerPort;

            // A new array is built, each entry made through CreateFromParameter from the input's
            // user name, A1 hash and realm; a null input stores null.
            if (InAuthParams != null)
            {
                AuthParams = new ExtAuthParameter[InAuthParams.Length];
                for (int i = 0; i < AuthParams.Length; i++)
                {
                    ExtAuthParameter Param = ExtAuthParameter.CreateFromParameter(InAuthParams[i].Username, InAuthParams[i].A1Hash, InAuthParams[i].Realm);
                    AuthParams[i] = Param;
                }
            }
            else
            {
                AuthParams = null;
            }

            bBypassAuth = bInBypassAuth;

            bool bFailure = false;
            // Any running server is stopped first, so each call with the server on creates a fresh
            // ExtFileDataServer with the new settings.
            if (bIsServerOn)
            {
                _mStopServer();
                try
                {
                    extServer = new ExtFileDataServer(strServerIp, iServerPort, iMAX_CONNECTION, iMEDIA_STOCK_NUM, iMESSAGE_CHAR_NUM, this);
                    extServer.NewClientConnected += new ExtMediaClientConnectedEventHandler(this._mClientConnected);
                    mOutputLog(LogingSpace.COMM, "行動予定サーバーを開始します");
                    extServer.StartServer();
                }
                catch (Exception exServer)
                {
                    // A failed start is logged, the partly built server is torn down, and the
                    // method returns 1 instead of 0.
                    mOutputLog(LogingSpace.ERR, "サーバーを開始できませんでした。" + exServer.Message);
                    bFailure = true;
                    _mStopServer();
                }
            }
            else
            {
                _mStopServer();
            }

            if (bFailure)
                return 1;

            return 0;
        }
        #endregion

        #region メインループ


        // Sourceが決まった接続を、振り分け
        private int _mSub_ProcessWaitingConnection_AddToMatchedPool(ExtMediaConnection confirmed)
        {
            try
            {
                string strRequestedSource = "";
                // If the name cannot be read, only a debug warning is written, and the lookup
                // continues with the initial empty name.
                if (!confirmed.GetRequiredSourceName(ref strRequestedSource))
                {
                    Debug.mWriteComment(enSpace.Warning, "YoteiDataExtMediaServerControl._mSub_ProcessWaitingConnection_AddToMatchedPool GetRequiredSourceName fairure.");
                }

                int iId = -1;
                // Linear search that takes the first equal name, so with duplicate names only the
                // earliest pool is ever used.
                for (int i = 0; i < SourceNames.Length; i++)
                {
                    if (strRequestedSource == SourceNames[i])
                    {
                        iId = i;
                        break;
                    }
                }

                if (iId != -1)
                {
                    string[] MediaName = new string[] { strMEDIA_NAME };
                    // Bypass passes a null auth list with true; otherwise the stored list goes
                    // with false. The main window turns bypass on whenever no users are
                    // configured.
                    if (bBypassAuth)
                    {
                        confirmed.SetInitialMediaParameters(MediaName, strRealm, null, true);
                    }
                    else
                    {
                        confirmed.SetInitialMediaParameters(MediaName, strRealm, AuthParams, false);
                    }

                    // A non-zero return tells _mProcessWaitingConnection to dispose this
                    // connection.
                    if (extConnectionPools[iId].AddConnection(confirmed) != true)
                    {
                        mOutputLog(LogingSpace.ERR, "接続最大数（" + iMAX_CONNECTION_IN_POOL.ToString() + "）を超えているため接続に失敗しました。[B1]");
                        return 1;
                    }
                }
                else
                {
                    // Unknown names get a not-available reply and are parked in
                    // extSourceNotSupportedPool. _mProcessEndingConnection later disconnects them
                    // once they ask to end.
                    confirmed.SendSourceNotAvailable();

                    if (!extSourceNotSupportedPool.AddConnection(confirmed))
                    {
                        mOutputLog(LogingSpace.ERR, "接続最大数（" + 1.ToString() + "）を超えているため接続に失敗しました。[B2]");
                        return 1;
                    }

                }

            }
            catch (Exception ex)
            {
                // Returns 2 on an exception, which the caller treats like any other non-zero
                // result.
                mOutputLog(LogingSpace.ERR, "接続に失敗しました。[C] " + ex.Message);
                return 2;
            }

            return 0;
        }

        // Sourceが決まっていない接続を、Sourceごとのプールに振り分け
        private int _mProcessWaitingConnection()
        {
            ExtMediaConnection[] _confirmedConnections = null;
            try
            {
                // Hands over the waiting connections whose source name is settled; null means
                // there are none this cycle.
                _confirmedConnections = extWaitingPool.PutConfirmedConnections();

                if (_confirmedConnections != null)
                {
                    for (int confirmed_i = 0; confirmed_i < _confirmedConnections.Length; confirmed_i++)
                    {
                        int iRetVal = _mSub_ProcessWaitingConnection_AddToMatchedPool(_confirmedConnections[confirmed_i]);
                        if (iRetVal != 0)
                        {
                            // A refused connection is disposed and its slot nulled, so the catch
                            // block below, which disposes every non-null entry, does not dispose
                            // it twice.
                            _confirmedConnections[confirmed_i].Dispose();
                            _confirmedConnections[confirmed_i] = null;
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                mOutputLog(LogingSpace.ERR, "接続に失敗しました。[A] " + ex.Message);

                // On an exception, every entry still non-null is disposed before the method
                // returns 1.
                if (_confirmedConnections != null)
                {
                    for (int i = 0; i < _confirmedConnections.Length; i++)
                    {
                        if (_confirmedConnections[i] != null)
                            _confirmedConnections[i].Dispose();
                    }
                }

                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Collects the connections that asked to disconnect from the waiting pool, from each
        /// per-source pool and from the unknown-source pool, then disconnects and disposes each
        /// one.
        /// </summary>
        private int _mProcessEndingConnection()
        {
            ExtMediaConnection[] _disconnectRequestedConnections = null;

            _disconnectRequestedConnections = extWaitingPool.PutDisconnectRequiredConnections();
            if (_disconnectRequestedConnections != null)
            {
                for (int i = 0; i < _disconnectRequestedConnections.Length; i++)
                {
                    _disconnectRequestedConnections[i].Disconnect();
                    _disconnectRequestedConnections[i].Dispose();
                }
            }

            if (extConnectionPools != null)
            {
                for (int i = 0; i < extConnectionPools.Length; i++)
                {
                    _disconnectRequestedConnections = extConnectionPools[i].PutDisconnectRequiredConnections();
                    if (_disconnectRequestedConnections != null)
                    {
                        for (int j = 0; j < _disconnectRequestedConnections.Length; j++)
                        {
                            _disconnectRequestedConnections[j].Disconnect();
                            _disconnectRequestedConnections[j].Dispose();
                        }
                    }
                }
            }

            _disconnectRequestedConnections = extSourceNotSupportedPool.PutDisconnectRequiredConnections();
            if (_disconnectRequestedConnections != null)
            {
                for (int i = 0; i < _disconnectRequestedConnections.Length; i++)
                {
                    _disconnectRequestedConnections[i].Disconnect();
                    _disconnectRequestedConnections[i].Dispose();
                }
            }

            return 0;
        }

        // 「行動予定サーバー」制御ループ
        public int mControlLoop()
        {
            // Nothing is polled while no server runs: before the first mSetParam, after mode Off,
            // or after a failed start.
            if (extServer == null)
                return 0;

            // 接続中、Source名待ち
            _mProcessWaitingConnection();

            // リクエストによる切断
            _mProcessEndingConnection();

            return 0;
        }

        #endregion

        #region ILoging関連

        // Log出力
        public int mOutputLog(LogingSpace OutputSpace, string strOutputText)
        {

            // Without a log from mPrepare the message is dropped; the method returns 0 in every
            // case.
            if (Log != null)
            {
                Lorrabex.Tools.LogingSpace Space = Lorrabex.Tools.LogingSpace.enLocalComm;
                // Maps library categories to application ones. CONSOLE becomes Debug, OUTPUT_2
                // becomes Trace, and COMM and OUTPUT_1 become enLocalComm. OUTPUT_3 has no case of
                // its own and, like Max, ends as Max.
                switch (OutputSpace)
                {
                    case LogingSpace.CONSOLE:
                        Space = Lorrabex.Tools.LogingSpace.Debug;
                        break;
                    case LogingSpace.ERR:
                        Space = Lorrabex.Tools.LogingSpace.enLocalError;
                        break;
                    case LogingSpace.COMM:
                        Space = Lorrabex.Tools.LogingSpace.enLocalComm;
                        break;
                    case LogingSpace.OUTPUT_2:
                        Space = Lorrabex.Tools.LogingSpace.Trace;
                        break;
                    case LogingSpace.WARN:
                        Space = Lorrabex.Tools.LogingSpace.enLocalWarn;
                        break;
                    case LogingSpace.OUTPUT_1:
                        Space = Lorrabex.Tools.LogingSpace.enLocalComm;
                        break;
                    case LogingSpace.Max:
                        Space = Lorrabex.Tools.LogingSpace.Max;
                        break;
                    default:
                        Space = Lorrabex.Tools.LogingSpace.Max;
                        break;
                }
                Log.mOutputLog(Space, strOutputText);
            }

            return 0;
        }
        #endregion
    }
}
