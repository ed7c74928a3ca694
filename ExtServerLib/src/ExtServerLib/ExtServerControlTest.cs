/*
 * Runs a self-contained media server test. mStartTest opens a TCP listener, and each accepted
 * client gets an ExtMediaTransportTest in a fixed-size slot array. A dedicated thread then loops:
 * it builds numbered dummy media packets and hands each to every slot, collects received messages,
 * and advances or tears down each transport's negotiation. Connection callbacks and the loop share
 * the slot array under one lock. A second lock serializes log output, which this class supplies to
 * the server and transports by implementing IServerCommLog. mFinishTest stops the thread, disposes
 * the transports and closes the listener, and Dispose calls it.
 */
using System;
using System.Threading;
using ExtServerLib.Log;
using ExtServerLib.Tools;

namespace ExtServerLib
{
    public class ExtServerControlTest : IDisposable, IServerCommLog
    {
        /// <summary>
        /// Passed to every transport's data server control as its stock count and message character
        /// count.
        /// </summary>
        private const int iMEDIA_DATA_STOCK_COUNT = 2;
        private const int iMESSAGE_CHARACTER_COUNT = 100;

        private string strServer;
        private int iPortNo;
        private string strSourceName;
        private string strRealm;
        private ExtAuthParameter[] AuthParameters;
        private string[] MediaNames;
        private int iMaxConnectionCount;

        private ExtTcpServer server;

        // トランスポート管理ハンドルの配列
        private ExtMediaTransportTest[] MediaTransports;

        // テスト用独自スレッド
        private Thread threadTest;
        /// <summary>
        /// Set by mFinishTest to end the loop in _mTestLoop, which checks it once per pass after
        /// sleeping.
        /// </summary>
        private bool bForceFinishFlag;

        // トランスポート管理ハンドル配列を操作する際の占有権　ロック
        private MemoryResourceManager mrTransportListLock;

        // ログファイル記録用のロック
        private MemoryResourceManager mrLogLock;

        private bool bDisposed;

        public ExtServerControlTest(
            string serverIp, int serverPort, string sourceName)
        {
            strServer = serverIp;
            iPortNo = serverPort;
            strSourceName = sourceName;

            strRealm = "";
            AuthParameters = null;
            MediaNames = null;
            iMaxConnectionCount = 0;

            server = null;
            MediaTransports = null;

            threadTest = null;
            bForceFinishFlag = false;

            // Both locks are created here, so they already exist when mStartTest wires up
            // callbacks and the thread.
            mrTransportListLock = new MemoryResourceManager(1);
            mrLogLock = new MemoryResourceManager(1);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
                return;

            if (bDisposing)
            {
                // Stops the thread and releases transports and the listener before the locks are
                // dropped.
                mFinishTest();

                mrTransportListLock = null;
                mrLogLock = null;
            }

            bDisposed = true;
        }

        /// <summary>
        /// Log sink for the server and every transport. COMM goes to the COMM debug space, and
        /// every other level, such as WARN or ERR, goes to WARN. The lock keeps writes from the
        /// test thread and connection callbacks from interleaving. Always returns 0.
        /// </summary>
        public int mOutputLog(LogingSpace OutputSpace, string strOutputText)
        {
            using (new MemoryResourceAutoLock(mrLogLock))
            {
                if (OutputSpace == LogingSpace.COMM)
                {
                    Debug.mWriteComment(Debug.enSpace.COMM, "EXTLOG: " + strOutputText);
                }
                else
                {
                    Debug.mWriteComment(Debug.enSpace.WARN, "EXTLOG: " + strOutputText);
                }
            }
            return (0);
        }

        /// <summary>
        /// Holds the slot lock so the test loop cannot walk the array while a slot is filled. The
        /// first empty slot is used; when every slot is taken or the transport cannot be built, the
        /// connection is released with mEndUse and nothing is stored.
        /// </summary>
        private void _mClientConnected(ExtTcpConnectedEventArgs e)
        {
            using (new MemoryResourceAutoLock(mrTransportListLock))
            {
                // MediaTransports空き領域のある位置のカウントを返却
                int listCount = -1;
                for (int index = 0; index < MediaTransports.Length; index++)
                {
                    if (MediaTransports[index] == null)
                    {
                        listCount = index;
                        break;
                    }
                }

                // 空きが無い
                if (listCount == -1)
                {
                    mOutputLog(LogingSpace.WARN, "_mClientConnected TRANSPORT_TEST LIST NOT EMPTY");
                    e.GetConnectionHdr().mEndUse();
                    return;
                }

                // トランスポート管理ハンドルを作成して、リストについか
                try
                {
                    MediaTransports[listCount] = new ExtMediaTransportTest(
                        e.GetConnectionHdr(), iMEDIA_DATA_STOCK_COUNT, iMESSAGE_CHARACTER_COUNT,
                        this, strSourceName, strRealm, AuthParameters, MediaNames);
                }
                catch (Exception ex)
                {
                    mOutputLog(LogingSpace.ERR, "_mClientConnected error -> " + ex.Message);
                    e.GetConnectionHdr().mEndUse();
                    return;
                }

                mOutputLog(LogingSpace.COMM, "_mClientConnected TRANSPORT_TEST ADDED To LIST -> " + listCount);
            }
        }

        /// <summary>
        /// Each pass takes the slot lock three separate times, for sending, reading messages and
        /// advancing negotiation, so a connecting client can be added between those steps.
        /// </summary>
        private void _mTestLoop()
        {
            int iRet;

            DateTime dtStartTime = DateTime.Now;
            Int64 diLastSetTimeStamp = 0;
            int count = 0;

            ExtSendMediaData mediaDataToSend = null;

            do
            {
                using (new MemoryResourceAutoLock(mrTransportListLock))
                {
                    // メディアデータの送信が終了しているか？
                    if ((mediaDataToSend == null) || (mediaDataToSend.IsSending() == false))
                    {
                        // Reached when no packet exists yet or the last one finished sending. At
                        // most one packet is in flight, shared by every transport, and the
                        // finished one is disposed before a new one is built.
                        if (mediaDataToSend != null)
                        {
                            mediaDataToSend.Dispose();
                            mediaDataToSend = null;
                        }

                        // タイムスタンプを作成する
                        // タイムスタンプは今までの最終時刻より過去のTimeStampになってはならない
                        TimeSpan span = DateTime.Now.Subtract(dtStartTime);
                        Int64 diTimeStamp = span.Ticks;
                        // Ticks since start are forced strictly upward: if two passes both read
                        // 5000 ticks, the second uses 5001.
                        if(diTimeStamp <= diLastSetTimeStamp)
                        {
                            diTimeStamp = diLastSetTimeStamp + 1;
                        }
                        // The packet built next is 4 bytes plus count long, with count in its
                        // first 4 bytes, and its media name cycles through MediaNames. With two
                        // names and count 3, that gives MediaNames[1] and 7 bytes, so mediaNames
                        // must be non-null and non-empty.
                        diLastSetTimeStamp = diTimeStamp;

                        // データサイズ = int:ステップ数＋データ
                        int size = sizeof(Int32) + count;

                        // メディアデータの作成
                        mediaDataToSend = new ExtSendMediaData( MediaNames[count%MediaNames.Length],size );

                        // ロック
                        byte[] byteBuf = mediaDataToSend.LockMediaData();

                        // データ設定：送る内容には意味がないのでステップ数を送る
                        Array.Copy(WebBitConvert.mGetBytes(count), byteBuf, sizeof(Int32));

                        // メディアデータを解放をして完成
                        mediaDataToSend.UnlockMediaData(ref byteBuf, size, diTimeStamp);

                        // メディアデータを送る
                        for (int i = 0; i < MediaTransports.Length; i++)
                        {
                            if (MediaTransports[i] != null)
                            {
                                // Transports not yet Connected return 2 and simply miss this
                                // packet; only accepted data is logged.
                                iRet = MediaTransports[i].mSetMediaData(mediaDataToSend);

                                if (iRet == 0)
                                {
                                    mOutputLog(LogingSpace.COMM, "_mTestLoop MEDIA DATA SET index = " + i + " Timestamp = " + diTimeStamp);
                                }
                            }
                        }
                    }
                }

                using (new MemoryResourceAutoLock(mrTransportListLock))
                {
                    // メッセージの受信チェック
                    for (int i = 0; i < MediaTransports.Length; i++)
                    {
                        if (MediaTransports[i] != null)
                        {
                            // A fresh empty string is needed per transport, because mGetMessage
                            // appends to what it is given.
                            string strMessage = "";

                            iRet = MediaTransports[i].mGetMessage(ref strMessage);
                            if (iRet == 0)
                            {
                                mOutputLog(LogingSpace.COMM, "_mTestLoop MESSAGE : " + strMessage);
                            }
                        }
                    }
                }

                using (new MemoryResourceAutoLock(mrTransportListLock))
                {
                    // コントロールループ
                    for (int i = 0; i < MediaTransports.Length; i++)
                    {
                        if (MediaTransports[i] != null)
                        {
                            iRet = MediaTransports[i].mControlLoop();
                            // Code 1 means error, end or a failed negotiation step, so the
                            // transport is ended, disposed and its slot freed for a new client.
                            // Other codes, including 4 for a rejected source, leave it in place.
                            if (iRet == 1)
                            {
                                MediaTransports[i].mEnd();
                                MediaTransports[i].Dispose();
                                MediaTransports[i] = null;
                            }
                        }
                    }
                }

                // カウントの更新
                count++;
                // count advances every pass, even when no packet was built, and wraps to 0 after
                // passing 1,048,576, which caps a packet at 1,048,580 bytes.
                if (count > 1024 * 1024)
                {
                    count = 0;
                }

                // The short sleep stops the loop from spinning at full speed between passes.
                Thread.Sleep(1);
            }
            while (bForceFinishFlag == false);

            // 残ったトランスポートを終了させようとする
            for (int i = 0; i < MediaTransports.Length; i++)
            {
                // Remaining transports are only ended here; mFinishTest disposes them after this
                // thread has been joined.
                if (MediaTransports[i] != null)
                {
                    MediaTransports[i].mEnd();
                }
            }

            // メディアデータが参照されていないかもしれないので注意
            if (mediaDataToSend != null)
            {
                mediaDataToSend.Dispose();
                mediaDataToSend = null;
            }
        }


        /// <summary>
        /// Returns 1 if a server already exists or listening fails, otherwise 0 after starting the
        /// test thread. The slot array is allocated before StartListen so that a client accepted at
        /// once finds it. On a listen failure the server is disposed and cleared so the call can be
        /// retried.
        /// </summary>
        public int mStartTest(string realm, ExtAuthParameter[] authParameters, string[] mediaNames, int maxConnectionCount)
        {
            if (server != null)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerControlTest.mStartTest a server is created.");
                return (1);
            }

            strRealm = realm;
            AuthParameters = authParameters;
            MediaNames = mediaNames;
            iMaxConnectionCount = maxConnectionCount;

            // 通信ハンドルの作成
            server = new ExtTcpServer(this, iMaxConnectionCount);

            // クライアントの要求待機そしてスレッド内イベントに登録
            server.NewClientConnected += new ExtTcpConnectedEventHandler(_mClientConnected);

            MediaTransports = new ExtMediaTransportTest[maxConnectionCount];

            try
            {
                server.StartListen(strServer, iPortNo);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.WARN,
                    "ExtServerControlTest._mTestLoop server.StartListen failed. -> " + e.Message);
                server.Dispose();
                server = null;
                return (1);
            }

            // コントロールスレッドの生成
            threadTest = new Thread(new ThreadStart(_mTestLoop));
            threadTest.Name = "Ext Server Control Test Thread";
            threadTest.Start();

            return (0);
        }

        /// <summary>
        /// Works whether or not a test was started, since each step checks for null. The flag is
        /// cleared after the join so a later mStartTest runs a fresh loop. Transports are disposed
        /// and the listener closed only once the thread has stopped using them.
        /// </summary>
        public int mFinishTest()
        {
            // Open/Closeは動作スレッドと違うスレッドから呼ばれる可能性がある
            bForceFinishFlag = true;

            if (threadTest != null)
            {
                threadTest.Join();
                threadTest = null;
            }

            bForceFinishFlag = false;

            if (MediaTransports != null)
            {
                for (int i = 0; i < MediaTransports.Length; i++)
                {
                    if (MediaTransports[i] != null)
                    {
                        MediaTransports[i].Dispose();
                    }
                }
                MediaTransports = null;
            }

            if (server != null)
            {
                // サーバー停止
                server.EndListen();
                server.Dispose();
                server = null;
            }

            return (0);
        }
    }
}
