/*
 * Exchanges one schedule record with a server over an ExtClientControl connection: the caller's
 * record goes out as a CSV message, and the reply comes back as a CSV file assembled from
 * 'file-data' media. mGetAndSetData drives one exchange. It starts a fresh worker thread and
 * queues a copy of the record with a new random send number. It then polls until a reply echoing
 * that number is published or 5000 ms pass, and finally asks the worker to end and joins it. The
 * worker runs a state machine one step per loop pass and reconnects after failures. The two
 * threads touch the send and reply fields only under mrYoteiDataHdrLock and signal each other
 * through volatile flags.
 */
using System;
using System.Threading;
using System.IO;
using System.Text;
using ExtServerLib.Tools;
using Lorrabex.Tools;
using Lorrabex.ExtClient;
using Lorrabex.ExtMediaTools;

namespace ActivitySchedule.Yotei
{
    class YoteiDataTargetFromServer : IYoteiDataTarget, IDisposable
    {
        /// <summary>
        /// Limits handed to ExtClientControl.mPrepare in _mExe_StartConnect each time a connection
        /// attempt begins: maximum media size, maximum message characters and maximum message
        /// count.
        /// </summary>
        private const int iFILE_DATA_MEDIA_MAX_SIZE = 1048576;
        private const int iFILE_DATA_MESSAGE_CHAR_MAX_COUNT = 1000;
        private const int iFILE_DATA_MESSAGE_NUM_MAX_COUNT = 1000;
        /// <summary>
        /// Cap handed to ExtFileDataAssembler.mPrepare. The receive path treats an mSetMediaData
        /// result of 4 as "file too large", logs it and drops the connection.
        /// </summary>
        private const int iMAX_FILE_SIZE = 52428800; // 50MB

        private const int iMAX_END_CONNECT_WAIT = 5;    // 5秒

        /// <summary>
        /// First node of the encoded source name built in mSetPatrameters; the caller's source name
        /// becomes the second node of the same field.
        /// </summary>
        private const string strSOURCE_NAME_USAGE = "MediaRequest";
        /// <summary>
        /// The only media name this client accepts. _mCheckMediaName compares against it exactly,
        /// so case matters.
        /// </summary>
        private const string strMEDIA_NAME_FILE_DATA = "file-data";

        //  接続状態の値
        private const int iCOMM_STATUS_READY = 0;
        /// <summary>
        /// Values compared with ExtClientControl.mGetConnectionStatus results. While waiting to
        /// start, CONNECTED means keep waiting and READY means proceed. While waiting to end,
        /// DISCONNECTED means keep waiting and DISCONNECT_FOR_ENDING means the end is confirmed.
        /// </summary>
        private const int iCOMM_STATUS_CONNECTED = 1;
        private const int iCOMM_STATUS_DISCONNECTED = 8;
        private const int iCOMM_STATUS_DISCONNECT_FOR_ENDING = 16;
        private const int iCOMM_STATUS_VERSION_MISMATCHED = 32;

        /// <summary>
        /// Steps of the worker's state machine, dispatched by _mDataReceiveProcess. The normal path
        /// is PrepareToStart, StartConnect, WaitConnectionStart, GetMediaParameter and Playing. An
        /// end request then leads through RequireConnectionEnd, WaitConnectionEnd and EndConnect to
        /// Disconnected, which stops the loop. A failure goes to CannotConnect and WaitRestart,
        /// which returns to PrepareToStart after the restart delay.
        /// </summary>
        private enum CommunicationState : int
        {
            PrepareToStart = 0,
            StartConnect = 1,
            WaitConnectionStart = 2,
            GetMediaParameter = 3,
            Playing = 4,
            RequireConnectionEnd = 5,
            WaitConnectionEnd = 6,
            EndConnect = 7,
            CannotConnect = 8,
            WaitRestart = 9,
            Disconnected = 10
        }

        /// <summary>
        /// Millisecond limits read from the worker's single stopwatch, which is restarted on entry
        /// to each timed state. Example: a connect requested at 0 ms that is still not ready at
        /// 4001 ms goes to CannotConnect. The next attempt then begins only after WaitRestart's
        /// 10000 ms.
        /// </summary>
        private const int iTIMEOUT_WAIT_CONNECTION_START = 4000;
        private const int iTIMEOUT_WAIT_CONNECTION_END = 2000;
        private const int iTIMEOUT_WAIT_RESTART = 10000;
        /// <summary>
        /// Used twice by the control thread: as the limit for a reply in mGetAndSetData, and as the
        /// limit for the worker to report its end in _mRequireEndStreaming. A slow exchange can
        /// therefore wait 5000 ms for the reply plus up to 5000 ms more before the final Join.
        /// </summary>
        private const float fYOTEI_RECEIVE_TIMEOUT = 5000.0f;

        //  設定処理
        private string strExtName;
        /// <summary>
        /// Copied in by mSetPatrameters and read by the worker in _mExe_StartConnect and the
        /// message builder. strEncodedSourceName is the CSV form of the usage tag plus source name.
        /// The credential's user name is also sent as the sender field.
        /// </summary>
        private string strExtServer;
        private string strEncodedSourceName;
        private WebCredentialInfo wciCredentialInfo;

        //  開始状態
        private bool bRequireStartStreaming;

        //  送信予定データ
        private YoteiData SendYoteiData;
        /// <summary>
        /// Pending outgoing record, set under the lock by _mSetSendYoteiData and cleared by the
        /// worker once it becomes a message. bServerSetYoteiDataOrNot chooses SET or READONLY in
        /// that message. strSendDataNo is the random number the reply must echo back.
        /// </summary>
        private bool bServerSetYoteiDataOrNot;
        private string strSendDataNo;

        //  受信予定データ
        private YoteiData CreatedReceiveYoteiData;
        /// <summary>
        /// Latest reply published by the worker under the lock. strReceiveDataNo holds the number
        /// the server echoed; the control thread reads the reply only when it equals strSendDataNo.
        /// bReceivedError with its message means the server answered with a result other than
        /// SUCCESS.
        /// </summary>
        private bool bReceivedError;
        private string strReceivedErrorMessage;
        private string strReceiveDataNo;

        //  同期排他(通信スレッドと制御スレッドの呼び出し）
        private volatile MemoryResourceManager mrYoteiDataHdrLock;

        //  タイムアウト計測
        private StopWatchN swReceiveTimeout;

        //  通信状態
        private volatile bool bConnectionStarted;
        /// <summary>
        /// Cross-thread flags. The control thread sets bConnectionEndRequired to steer the state
        /// machine to a graceful end. The worker clears bConnectionStarted in EndConnect to show it
        /// has finished. bReceiveForceFinishFlag stops the worker loop outright before each Join.
        /// </summary>
        private volatile bool bConnectionEndRequired;
        private volatile bool bReceiveForceFinishFlag;

        //  通信スレッド
        private Thread threadDataReceiveThread;

        //  Log関係
        ILogingTool Log;
        LogOutput LogOut;
        /// <summary>
        /// Adapter passed to ExtClientControl as its log sink, also used by this class. It has its
        /// own lock because the control thread sets the log and header while the worker writes
        /// lines. Each line is prefixed with the header and a full-width space, and nothing is
        /// written until a log has been set.
        /// </summary>
        class LogOutput : IExtCommLog
        {
            ILogingTool Log;
            MemoryResourceManager mrLock;
            string strHeaderText;

            public LogOutput()
            {
                Log = null;
                mrLock = new MemoryResourceManager(1);
                strHeaderText = "";
            }

            public void mSetLog(ILogingTool InLog)
            {
                using (new MemoryResourceAutoLock(mrLock))
                {
                    Log = InLog;
                }
            }
            public int mSetHeaderText(string strInHeaderText)
            {
                using (new MemoryResourceAutoLock(mrLock))
                {
                    strHeaderText = strInHeaderText;
                }
                return 0;
            }

            public int mOutputLog(LogingSpace OutputSpace, string strOutputText)
            {
                using (new MemoryResourceAutoLock(mrLock))
                {
                    if (Log != null)
                    {
                        Log.mOutputLog(OutputSpace, strHeaderText + @"　" + strOutputText);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Routes every log line of this class through LogOut, so all of them carry the server and
        /// source-name header.
        /// </summary>
        private int _mOutputLog(LogingSpace OutputSpace, string strOutputText)
        {
            LogOut.mOutputLog(OutputSpace, strOutputText);
            return 0;
        }





        //  ****************************
        //  通信スレッド関係（ここから）
        //  ****************************


        private int _mCheckMediaName(string strMediaName)
        {
            // Returns 0 for the accepted media name and 1 for anything else, including null.
            if (strMediaName == strMEDIA_NAME_FILE_DATA)
            {
                return 0;
            }

            return 1;
        }

        //  予定データをクリーンアップ
        private int _mReleaseYoteiData(bool bOnlyReceivedData)
        {
            // Clears the reply and its error state under the lock. When bOnlyReceivedData is true
            // the pending outgoing record is kept, so a reconnect does not lose a record queued
            // before it. strReceiveDataNo is left as it is in both cases.
            using (new MemoryResourceAutoLock(mrYoteiDataHdrLock))
            {
                if (bOnlyReceivedData == false)
                {
                    if (SendYoteiData != null)
                    {
                        SendYoteiData = null;
                    }
                }
                if (CreatedReceiveYoteiData != null)
                {
                    CreatedReceiveYoteiData = null;
                }
                bReceivedError = false;
                strReceivedErrorMessage = "";
            }

            return 0;
        }


        //  *******************
        //  処理変数 (ここから)
        //  *******************


        private int _mExe_PrepareStart(ref CommunicationState csState, ref bool bIsBusy)
        {
            // An end request seen before connecting goes straight to EndConnect, so the worker can
            // finish without ever opening a connection.
            if (bConnectionEndRequired)
            {
                csState = CommunicationState.EndConnect;
                bIsBusy = true;
                return 0;
            }

            _mOutputLog(LogingSpace.enLocalComm, @"接続を開始します");
            csState = CommunicationState.StartConnect;
            bIsBusy = true;

            return 0;
        }


        /// <summary>
        /// Builds a fresh client control and file assembler for each attempt, disposing any left
        /// over from the previous attempt, and drops stale reply data. On success it starts the
        /// stopwatch and moves to WaitConnectionStart. If prepare or connect fails it moves to
        /// CannotConnect, which leads to the restart delay. The control and assembler are passed by
        /// ref so the loop keeps the new objects.
        /// </summary>
        private int _mExe_StartConnect(ref ExtClientControl clControl, ref CommunicationState csState, ref ExtFileDataAssembler fdAssembler,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            if (bConnectionEndRequired)
            {
                csState = CommunicationState.EndConnect;
                bIsBusy = true;
                return 0;
            }

            if (clControl != null)
            {
                clControl.Dispose();
                clControl = null;
            }
            if (fdAssembler != null)
            {
                fdAssembler.Dispose();
                fdAssembler = null;
            }

            _mReleaseYoteiData(true);

            clControl = new ExtClientControl();
            if (clControl.mPrepare(LogOut, iFILE_DATA_MEDIA_MAX_SIZE, iFILE_DATA_MESSAGE_CHAR_MAX_COUNT, iFILE_DATA_MESSAGE_NUM_MAX_COUNT) != 0)
            {
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mDataReceiveLoop clControl.mPrepare error.");
                csState = CommunicationState.CannotConnect;
                return 0;
            }
            fdAssembler = new ExtFileDataAssembler();
            fdAssembler.mPrepare(iMAX_FILE_SIZE);

            if (clControl.mStartConnect(strExtServer, strEncodedSourceName, wciCredentialInfo) != 0)
            {
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mExe_StartConnect Client Control mStartConnect failed.");
                csState = CommunicationState.CannotConnect;
                bIsBusy = true;
                return 0;
            }

            // The stopwatch restarts here so the 4000 ms start limit counts from the connect
            // request.
            swTimeoutTimer.mStart();
            csState = CommunicationState.WaitConnectionStart;
            bIsBusy = true;

            return 0;
        }


        /// <summary>
        /// Polls the status once per pass until READY or the 4000 ms limit. CONNECTED keeps the
        /// state without marking busy, so the loop sleeps 1 ms between polls. A version mismatch or
        /// any other status logs the reason and moves to CannotConnect.
        /// </summary>
        private int _mExe_WaitConnectionStart(ExtClientControl clControl, ref CommunicationState csState,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_CONNECTION_START)
            {
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（タイムアウト[接続開始]）");
                csState = CommunicationState.CannotConnect;
                return 0;
            }

            int iGetStatus = clControl.mGetConnectionStatus();
            if (iGetStatus == iCOMM_STATUS_CONNECTED)
            {
                return 0;
            }
            if (iGetStatus == iCOMM_STATUS_READY)
            {
                csState = CommunicationState.GetMediaParameter;
                bIsBusy = true;
                return 0;
            }
            if (iGetStatus == iCOMM_STATUS_VERSION_MISMATCHED)
            {
                Debug.mWriteComment(Debug.enSpace.Debug, @"YoteiDataTargetFromServer._mExe_StartConnect Server is not supported version.");
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（サーバーがこのバージョンに対応していません）");
                csState = CommunicationState.CannotConnect;
                return 0;
            }

            Debug.mWriteComment(Debug.enSpace.Debug, @"YoteiDataTargetFromServer._mExe_StartConnect clControl.mGetConnectionStatus failed.");
            _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（通信開始エラー）");
            csState = CommunicationState.CannotConnect;

            return 0;
        }


        /// <summary>
        /// Accepts the server only if exactly one advertised media name is 'file-data'. Example:
        /// {'file-data', 'audio'} counts 1 and passes, while {'file-data', 'file-data'} counts 2
        /// and fails. An empty or null list counts 0 and fails. On a pass it restarts the stopwatch
        /// and enters Playing.
        /// </summary>
        private int _mExe_GetMediaParameter(ExtClientControl clControl, ref CommunicationState csState,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            string[] strarrMediaName = null;
            if (clControl.mGetMediaParams(ref strarrMediaName) != 0)
            {
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mExe_GetMediaParameter clControl.mGetMediaParams failed.");
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（メディアパラメータの取得失敗）");
                csState = CommunicationState.CannotConnect;
                return 0;
            }

            bool bIsMediaNameError = false;
            if (strarrMediaName != null)
            {
                int iNameCheckCount = 0;
                for (int li = 0; li < strarrMediaName.Length; li++)
                {
                    if (_mCheckMediaName(strarrMediaName[li]) == 0)
                    {
                        iNameCheckCount++;
                    }
                }
                if (iNameCheckCount != 1)
                {
                    bIsMediaNameError = true;
                }
            }
            else
            {
                bIsMediaNameError = true;
            }
            if (bIsMediaNameError)
            {
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mExe_GetMediaParameter Media name error.");
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（対応していないメディアの受信を要求されました）");
                csState = CommunicationState.CannotConnect;
                return 0;
            }

            swTimeoutTimer.mStart();
            csState = CommunicationState.Playing;
            bIsBusy = true;

            return 0;
        }


        /// <summary>
        /// Turns the pending record into the outgoing CSV message under the lock and then clears
        /// it. Returns 1 with an empty message when nothing is pending, which Playing takes as
        /// nothing to send. Field order: number, name, plate side, schedule, time, note, SET or
        /// READONLY, send number, sender user name.
        /// </summary>
        private int _mSub_Exe_Playing_CreateMessageData(ref string strSendMessage)
        {
            using (new MemoryResourceAutoLock(mrYoteiDataHdrLock))
            {
                if (SendYoteiData == null)
                {
                    strSendMessage = "";
                    return 1;
                }

                YoteiData ydSend = new YoteiData(SendYoteiData);

                TextDataRecords tdrParam = new TextDataRecords();

                int iIndexDataFields = 1;
                TextDataFields tdfStructParams = null;
                TextDataNode tdnItem;
                TextDataNode tdnItemAdd;

                //  番号
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                tdnItem.mSetData(1, ydSend.mGetNo().ToString());
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                //  氏名
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                tdnItem.mSetData(1, ydSend.mGetNamae());
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                //  名前板片側
                NamaePlateSide nsNamaePlateSide = ydSend.mGetNamaePlateSide();
                tdnItem = new TextDataNode();
                tdnItemAdd= new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                // The plate side takes two nodes: SideA gives SHOW then HIDE, and any other side
                // gives HIDE then SHOW.
                if (nsNamaePlateSide == NamaePlateSide.SideA)
                {
                    tdnItem.mSetData(1, "SHOW");
                    tdnItemAdd.mSetData(2, "HIDE");
                }
                else
                {
                    tdnItem.mSetData(1, "HIDE");
                    tdnItemAdd.mSetData(2, "SHOW");
                }
                tdfStructParams.mAddDataNode(tdnItem);
                tdfStructParams.mAddDataNode(tdnItemAdd);
                tdrParam.mAddDataFields(tdfStructParams);

                //  予定
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                tdnItem.mSetData(1, ydSend.mGetYotei());
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                //  時刻
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                tdnItem.mSetData(1, ydSend.mGetJikoku());
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                //  備考
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                tdnItem.mSetData(1, ydSend.mGetBikou());
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                //  Readonlyかどうか
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                if (bServerSetYoteiDataOrNot)
                {
                    tdnItem.mSetData(1, "SET");
                }
                else
                {
                    tdnItem.mSetData(1, "READONLY");
                }
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                //  ユニーク送信データ
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                tdnItem.mSetData(1, strSendDataNo);
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                //  送信者
                string strUserName = "";
                // The sender field is empty when no credential was supplied.
                if (wciCredentialInfo != null)
                {
                    strUserName = wciCredentialInfo.strCredUserName;
                }
                tdnItem = new TextDataNode();
                tdfStructParams = new TextDataFields();
                tdfStructParams.iIndex = iIndexDataFields++;
                tdnItem.mSetData(1, strUserName);
                tdfStructParams.mAddDataNode(tdnItem);
                tdrParam.mAddDataFields(tdfStructParams);

                // The indexes run 1 to 9 because iIndexDataFields starts at 1 and is
                // post-incremented once for each of the nine fields. Sorting by them fixes the
                // column order.
                tdrParam.mSortDataFields();
                TextDataRecordTools.mGetCSVTextFromTextDataRecord(tdrParam, 2, 9, ref strSendMessage);

                Debug.mWriteComment(Debug.enSpace.Debug, @"CLIENT SEND MESSAGE : " + strSendMessage);

                // Cleared while still inside the lock, so each queued record yields at most one
                // message. A later Playing pass finds nothing and skips sending.
                SendYoteiData = null;
            }
            return 0;
        }


        /// <summary>
        /// Feeds one media block to the assembler and, once a whole file is available, parses it as
        /// the reply. Returns 0 when a reply is parsed or the file is empty, and 1 on an error that
        /// is already logged. Returns 2 when the file is not complete yet, and 4 when the block is
        /// not 'file-data' or the file is not CSV. The out parameters other than the working record
        /// are written only on the parse path.
        /// </summary>
        private int _mSubSub_CreateReceivedData(ExtMediaData MData,ExtFileDataAssembler fdAssembler,
            ref YoteiData ydReceiveYoteiData_Creating, ref bool bOutErrorMessage, ref string strOutReceivedErrorMessage, ref string strOutReceiveDataNo)
        {
            //  受信処理
            int iSubRet = 0;
            string strMediaName = MData.mGetMediaName();
            long qwTimestamp = MData.mGetTimestamp();
            int iDataSize = MData.mGetMediaDataSize();
            long qwReceivedCount = MData.mGetReceiveCount();
            byte[] MediaDataHdr = MData.mGetMediaDataHdr();

            Debug.mWriteComment(Debug.enSpace.Debug,
                @"YoteiDataTargetFromServer Media Data : Name: [" + strMediaName + "] Time: [" + qwTimestamp.ToString() +
                "]\n        Size: [" + iDataSize.ToString() + "] Receive: [" + qwReceivedCount.ToString() + "]");

            if (_mCheckMediaName(strMediaName) != 0)
            {
                //  ファイルデータ以外のメディアは無視
                return 4;
            }

            // Appends the block. A result of 4 is reported as too large and any other nonzero
            // result as an assembly failure; both return 1, so Playing drops the connection.
            iSubRet = fdAssembler.mSetMediaData(MediaDataHdr);
            if (iSubRet != 0)
            {
                if (iSubRet == 4)
                {
                    Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mSubSub_CreateReceivedData Received file data size is over.");
                    _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（ファイルサイズが大きすぎます）");
                    return 1;
                }
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mSubSub_CreateReceivedData fdAssembler.mSetMediaData failed.");
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（ファイルの組み立てに失敗）");
                return 1;
            }

            string strFileName = "";
            string strContentType = "";
            MemoryStream ms = null;
            // A result of 1 means the file is still incomplete, which is normal and returns 2; any
            // other nonzero result is an error. After a 0 result the stream is locked and is
            // released through mReleaseLockedFileData on every path below.
            iSubRet = fdAssembler.mGetLockedFileData(ref strFileName, ref strContentType, ref ms);
            if (iSubRet != 0)
            {
                if (iSubRet == 1)
                {
                    //  正常処理）　ファイルの受信が終わっていない
                    return 2;
                }
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mSubSub_CreateReceivedData fdAssembler.mGetLockedFileData failed.");
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（ファイルの組み立てに失敗[2]）");
                return 1;
            }

            // A file counts as CSV if its content type is text/csv in any case or, failing that,
            // its file name ends in .csv in any case. Example: type 'application/octet-stream'
            // with name 'Plan.CSV' is accepted. Type null with name 'plan.txt' is rejected with 4.
            bool bIsCSVFile = false;

            string strContentTypeLower = "";
            if (strContentType != null)
            {
                strContentTypeLower = strContentType.ToLowerInvariant();
            }
            if (strContentTypeLower == "text/csv")
            {
                bIsCSVFile = true;
            }

            if (bIsCSVFile == false)
            {
                string strFileNameLower = "";
                if (strFileName != null)
                {
                    strFileNameLower = strFileName.ToLowerInvariant();
                }

                if (Path.GetExtension(strFileNameLower) == ".csv")
                {
                    bIsCSVFile = true;
                }
            }

            if (bIsCSVFile == false)
            {
                //  CSVファイルでなければ拒否する
                fdAssembler.mReleaseLockedFileData(ref ms);
                return 4;
            }

            if (ydReceiveYoteiData_Creating != null)
            {
                ydReceiveYoteiData_Creating = null;
            }

            try
            {
                // Reads from the start, wherever the assembler left the stream position.
                ms.Seek(0, SeekOrigin.Begin);

                if (ms.Length > 0)
                {
                    // leaveOpen is true, so disposing the reader keeps ms usable for
                    // mReleaseLockedFileData in the finally block. The text is read as UTF-8 with
                    // byte-order-mark detection off and a 2048-byte buffer.
                    StreamReader streamRead = new StreamReader(ms, Encoding.UTF8, false, 2048, true);
                    string strCSVData = streamRead.ReadToEnd();
                    streamRead.Dispose();

                    Debug.mWriteComment(Debug.enSpace.Debug, @"CLIENT RECEIVED MEDIA : " + strCSVData);

                    TextDataRecords ydrReceiveData = new TextDataRecords();
                    TextDataRecordTools.mGetTextDataRecordFromCSVText2(strCSVData, ydrReceiveData);

                    // The reply is read node by node as (1, n): 1 number, 2 name, 3 plate side, 4
                    // schedule, 5 time, 6 note, 7 result, 8 message, 9 echoed send number. A
                    // number that fails int.TryParse becomes 0.
                    YoteiData ydOut = new YoteiData();
                    int iYoteiDataNo = 0;
                    int.TryParse(ydrReceiveData.mGetDataNode(1, 1), out iYoteiDataNo);
                    ydOut.mSetNo(iYoteiDataNo);
                    ydOut.mSetNamae(ydrReceiveData.mGetDataNode(1, 2));
                    // Only SHOW, in any case, gives SideA; every other value gives SideB.
                    if (ydrReceiveData.mGetDataNode(1, 3).ToUpperInvariant() == "SHOW")
                    {
                        ydOut.mSetNamaePlateSide(NamaePlateSide.SideA);
                    }
                    else
                    {
                        //  HIDDEN（不可視）の場合は常に裏面
                        ydOut.mSetNamaePlateSide(NamaePlateSide.SideB);
                    }
                    ydOut.mSetYotei(ydrReceiveData.mGetDataNode(1, 4));
                    ydOut.mSetJikoku(ydrReceiveData.mGetDataNode(1, 5));
                    ydOut.mSetBikou(ydrReceiveData.mGetDataNode(1, 6));

                    //  成功失敗も取得
                    bool bCreateSuccessOrError = true;
                    // The result must be exactly SUCCESS, case included. Otherwise no record is
                    // kept and node 8 becomes the error message.
                    if (ydrReceiveData.mGetDataNode(1, 7) != "SUCCESS")
                    {
                        bCreateSuccessOrError = false;
                    }
                    string strCreateMessage = ydrReceiveData.mGetDataNode(1, 8);

                    // The echoed number is kept on both success and failure, so a server error
                    // still completes the matching exchange in mGetAndSetData.
                    strOutReceiveDataNo = ydrReceiveData.mGetDataNode(1, 9);


                    if (bCreateSuccessOrError)
                    {
                        ydReceiveYoteiData_Creating = new YoteiData(ydOut);
                        bOutErrorMessage = false;
                        strOutReceivedErrorMessage = "";
                    }
                    else
                    {
                        ydReceiveYoteiData_Creating = null;
                        bOutErrorMessage = true;
                        strOutReceivedErrorMessage = strCreateMessage;
                    }
                }
                else
                {
                    ydReceiveYoteiData_Creating = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading or parsing ends as error 1 with the working record
                // cleared. The finally block still releases the locked stream.
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mSubSub_CreateReceivedData create image failed. -> " + ex.Message);
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（予定データの生成に失敗）");
                ydReceiveYoteiData_Creating = null;
                return 1;
            }
            finally
            {
                fdAssembler.mReleaseLockedFileData(ref ms);
            }

            return 0;
        }


        /// <summary>
        /// Maps one receive onto what Playing needs. It returns 0 when something was handled,
        /// including ignored media (code 4), and 2 when nothing new arrived (null MData or an
        /// incomplete file). It returns 1 on a logged error and 128 on an unknown code. Only a
        /// parsed reply (code 0) is published to the shared fields.
        /// </summary>
        private int _mSub_Exe_Playing_ProcessMediaData(ExtMediaData MData, ExtFileDataAssembler fdAssembler)
        {
            //  受信処理
            int iReceiveProcessRet = 0;
            bool bReceived = false;
            bool bNotification = false;

            YoteiData ydReceiveYoteiData_Creating = null;
            bool bReceiveCreateError = false;
            string strReceiveCreateErrorMessage = "";
            string strReceiveDataNo = "";



            if (MData != null)
            {
                iReceiveProcessRet = _mSubSub_CreateReceivedData(MData, fdAssembler,
                    ref ydReceiveYoteiData_Creating, ref bReceiveCreateError, ref strReceiveCreateErrorMessage, ref strReceiveDataNo);
                if (iReceiveProcessRet == 0)
                {
                    bReceived = true;
                    //  受信成功
                }
                else if (iReceiveProcessRet == 1)
                {
                    //  エラー発生(エラーログ済み）
                    return 1;
                }
                else if (iReceiveProcessRet == 2)
                {
                    //  受領してるが無処理
                    bNotification = true;
                }
                else if (iReceiveProcessRet == 4)
                {
                    //  対象外のメディアやファイルの時に発生するのは正常（無処理）
                }
                else
                {
                    //  有りえない
                    Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mSub_Exe_Playing_ProcessMediaData fatal error.");
                    return 128;
                }
            }
            else
            {
                //  データが無いのは正常（無処理）　タイムアウトか接続を積んでいない
                bNotification = true;
            }
            if (bReceived)
            {
                // Publishes the reply, its error state and the echoed number together under one
                // lock, so _mGetReceivedYoteiData never pairs a matching number with an older
                // reply.
                using (new MemoryResourceAutoLock(mrYoteiDataHdrLock))
                {
                    if (ydReceiveYoteiData_Creating == null)
                    {
                        CreatedReceiveYoteiData = null;
                    }
                    else
                    {
                        CreatedReceiveYoteiData = new YoteiData(ydReceiveYoteiData_Creating);
                    }
                    if (bReceiveCreateError)
                    {
                        bReceivedError = true;
                        strReceivedErrorMessage = strReceiveCreateErrorMessage;
                    }
                    else
                    {
                        bReceivedError = false;
                        strReceivedErrorMessage = "";
                    }
                    this.strReceiveDataNo = strReceiveDataNo;
                }
            }

            if (bNotification)
            {
                return 2;
            }

            return 0;
        }


        /// <summary>
        /// Each pass sends the pending record, if any, before fetching at most one media block.
        /// Playing stays in its state until an end request or an error. The end request is checked
        /// first, so once bConnectionEndRequired is set no further message goes out.
        /// </summary>
        private int _mExe_Playing(ExtClientControl clControl, ref CommunicationState csState, ExtFileDataAssembler fdAssembler,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            if (bConnectionEndRequired)
            {
                csState = CommunicationState.RequireConnectionEnd;
                bIsBusy = true;
                return 0;
            }

            //  メッセージデータ送信だけは最初に全て行う,
            string strSendMessage = "";
            int iSubRet = _mSub_Exe_Playing_CreateMessageData(ref strSendMessage);
            if (iSubRet == 0)
            {
                iSubRet = clControl.mSetMessageData(ExtCommunicationMessage.I_COMMUNICATION_DATA, strSendMessage);
                if (iSubRet != 0)
                {
                    Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mExe_Playing message send error.");
                    _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（メッセージデータの送信失敗）");
                    csState = CommunicationState.CannotConnect;
                    return 0;
                }
            }

            //  比較的短時間でメディア取得してくるか、nullを返すかするので、メディアが無いのに何回もループは不要
            ExtMediaData MData = null;
            iSubRet = clControl.mGetMediaData(ref MData);
            // mGetMediaData results 0 and 1 are both accepted, and MData may be null after either.
            // Any other value is taken as a lost connection.
            if (!(iSubRet == 0 || iSubRet == 1))
            {
                //  通信切断
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mExe_Playing Media name error.");
                _mOutputLog(LogingSpace.enLocalError, @"通信できませんでした（メディアデータの取得失敗）");
                csState = CommunicationState.CannotConnect;
                return 0;
            }

            // The media is handed back to the client control after processing, whether or not it
            // was used. A result of 2 leaves bIsBusy false, so the loop sleeps 1 ms. Results 1 and
            // 128 drop to CannotConnect.
            iSubRet = _mSub_Exe_Playing_ProcessMediaData(MData, fdAssembler);
            if (MData != null)
            {
                clControl.mReleaseMediaData(MData);
            }
            if (iSubRet == 0)
            {
                bIsBusy = true;
            }
            else if (iSubRet == 2)
            {
                //  無処理
            }
            else
            {
                //  エラー　切断する
                csState = CommunicationState.CannotConnect;
            }

            return 0;
        }


        /// <summary>
        /// Asks the client control to end and restarts the stopwatch, giving it 2000 ms in
        /// WaitConnectionEnd to confirm.
        /// </summary>
        private int _mExe_RequireConnectionEnd(ExtClientControl clControl, ref CommunicationState csState,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            clControl.mRequireEndConnect();
            swTimeoutTimer.mStart();
            csState = CommunicationState.WaitConnectionEnd;
            bIsBusy = true;

            return 0;
        }


        /// <summary>
        /// Moves to EndConnect when the status is DISCONNECT_FOR_ENDING, when any status other than
        /// DISCONNECTED is read, or after 2000 ms. DISCONNECTED keeps waiting.
        /// </summary>
        private int _mExe_WaitConnectionEnd(ExtClientControl clControl, ref CommunicationState csState,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_CONNECTION_END)
            {
                //  サーバーが切れなくなるリスクもあるためタイムアウト終了を行う
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mExe_WaitConnectionEnd Timeout.");
                csState = CommunicationState.EndConnect;
                return 0;
            }

            int iGetStatus = clControl.mGetConnectionStatus();
            if (iGetStatus == iCOMM_STATUS_DISCONNECTED)
            {
                return 0;
            }
            if (iGetStatus == iCOMM_STATUS_DISCONNECT_FOR_ENDING)
            {
                csState = CommunicationState.EndConnect;
                bIsBusy = true;
                return 0;
            }

            Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer._mExe_WaitConnectionEnd clControl.mGetConnectionStatus failed.");
            csState = CommunicationState.EndConnect;

            return 0;
        }


        /// <summary>
        /// Clearing bConnectionStarted releases the wait loop in _mRequireEndStreaming.
        /// Disconnected then makes _mDataReceiveProcess return 1, and the worker loop exits.
        /// </summary>
        private int _mExe_EndConnect(ExtClientControl clControl, ref CommunicationState csState,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            _mOutputLog(LogingSpace.enLocalComm, @"接続を終了します");

            if (clControl != null)
            {
                clControl.mEndConnect();
            }
            bConnectionStarted = false;

            csState = CommunicationState.Disconnected;
            bIsBusy = true;

            return 0;
        }


        /// <summary>
        /// Ends the connection but keeps the control object, which _mExe_StartConnect disposes on
        /// the next attempt. bConnectionStarted stays set, so an ending caller keeps waiting until
        /// WaitRestart sees the end request.
        /// </summary>
        private int _mExe_CannotConnect(ExtClientControl clControl, ref CommunicationState csState,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            if (clControl != null)
            {
                clControl.mEndConnect();
            }

            _mOutputLog(LogingSpace.enLocalError, @"接続が切断されました");
            swTimeoutTimer.mStart();
            csState = CommunicationState.WaitRestart;
            bIsBusy = true;

            return 0;
        }


        /// <summary>
        /// Checked every pass: an end request leaves at once through EndConnect, otherwise the
        /// cycle restarts at PrepareToStart once 10000 ms have passed. Until then bIsBusy stays
        /// false and the loop sleeps 1 ms per pass.
        /// </summary>
        private int _mExe_WaitRestart(ref CommunicationState csState,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            if (bConnectionEndRequired)
            {
                csState = CommunicationState.EndConnect;
                bIsBusy = true;
                return 0;
            }

            if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_RESTART)
            {
                //  iTIMEOUT_WAIT_RESTARTミリ秒待ってからやり直し
                csState = CommunicationState.PrepareToStart;
                return 0;
            }

            return 0;
        }


        //  *******************
        //  処理関数 (ここから)
        //  *******************


        private int _mDataReceiveProcess(ref ExtClientControl clControl, ref CommunicationState csState, ref ExtFileDataAssembler fdAssembler,
            StopWatchN swTimeoutTimer, ref bool bIsBusy)
        {
            // Runs exactly one state handler per call. Only Disconnected returns 1, which tells
            // the loop to stop.
            switch (csState)
            {
                case CommunicationState.PrepareToStart:
                    _mExe_PrepareStart(ref csState, ref bIsBusy);
                    break;

                case CommunicationState.StartConnect:
                    _mExe_StartConnect(ref clControl, ref csState,ref fdAssembler, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.WaitConnectionStart:
                    _mExe_WaitConnectionStart(clControl, ref csState, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.GetMediaParameter:
                    _mExe_GetMediaParameter(clControl, ref csState, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.Playing:
                    _mExe_Playing(clControl, ref csState,fdAssembler, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.RequireConnectionEnd:
                    _mExe_RequireConnectionEnd(clControl, ref csState, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.WaitConnectionEnd:
                    _mExe_WaitConnectionEnd(clControl, ref csState, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.EndConnect:
                    _mExe_EndConnect(clControl, ref csState, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.CannotConnect:
                    _mExe_CannotConnect(clControl, ref csState, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.WaitRestart:
                    _mExe_WaitRestart(ref csState, swTimeoutTimer, ref bIsBusy);
                    break;

                case CommunicationState.Disconnected:
                    return 1;

                default:
                    Debug.mWriteComment(Debug.enSpace.Error, "ExtFileImageGetterForMovie._mDataReceiveProcess fatal error.");
                    break;
            }
            return 0;
        }


        /// <summary>
        /// Worker thread body. The state, stopwatch, client control and assembler are locals owned
        /// by this thread; only the flags and the record fields are shared. The loop ends on
        /// Disconnected or when bReceiveForceFinishFlag is set. In either case the connection is
        /// ended, both objects are disposed, and all record data, including a pending send, is
        /// cleared.
        /// </summary>
        private void _mDataReceiveLoop()
        {
            //  通信状態
            CommunicationState csState = CommunicationState.PrepareToStart;
            StopWatchN swTimeoutTimer = new StopWatchN();

            //  クライアントコントロールの確保
            ExtClientControl clControl = null;
            ExtFileDataAssembler fdAssembler = null;

            do
            {
                bool bBusy = false;
                if (_mDataReceiveProcess(ref clControl, ref csState,ref fdAssembler, swTimeoutTimer, ref bBusy) == 1)
                {
                    //  切断済み
                    break;
                }

                if (bBusy == false)
                {
                    Thread.Sleep(1);
                }
            } while (bReceiveForceFinishFlag == false);

            if (clControl != null)
            {
                clControl.mEndConnect();
                clControl.Dispose();
                clControl = null;
            }
            if (fdAssembler != null)
            {
                fdAssembler.Dispose();
                fdAssembler = null;
            }
            _mReleaseYoteiData(false);
        }




        /// <summary>
        /// Stops and joins any previous worker with the force flag, then clears the end request.
        /// bConnectionStarted is set before the new thread runs, so _mRequireEndStreaming waits for
        /// this worker's EndConnect rather than a leftover false.
        /// </summary>
        private int _mRequireStartStreaming()
        {
            bRequireStartStreaming = true;
            if (threadDataReceiveThread != null)
            {
                bReceiveForceFinishFlag = true;
                threadDataReceiveThread.Join();
                bReceiveForceFinishFlag = false;
            }
            bConnectionEndRequired = false;
            bConnectionStarted = true;
            threadDataReceiveThread = new Thread(_mDataReceiveLoop);
            threadDataReceiveThread.Name = "Yotei Data Receive Thread";
            threadDataReceiveThread.Start();

            return 0;
        }

        /// <summary>
        /// Requests a graceful end, then polls every 10 ms until the worker clears
        /// bConnectionStarted or 5000 ms pass. Either way the worker is then stopped with the force
        /// flag and joined. Both flags are reset before returning.
        /// </summary>
        private int _mRequireEndStreaming()
        {
            bRequireStartStreaming = false;
            bConnectionEndRequired = true;

            //  剥がれるまで待機
            StopWatchN swEndConnectTimer = new StopWatchN();
            swEndConnectTimer.mStart();
            while (true)
            {
                if (bConnectionStarted == false)
                {
                    break;
                }
                if (swEndConnectTimer.mGetTime() > fYOTEI_RECEIVE_TIMEOUT)
                {
                    break;
                }
                Thread.Sleep(10);
            }

            if (threadDataReceiveThread != null)
            {
                bReceiveForceFinishFlag = true;
                threadDataReceiveThread.Join();
                bReceiveForceFinishFlag = false;
            }
            bConnectionEndRequired = false;
            bConnectionStarted = false;

            return 0;
        }








        //  **********************
        //  インターフェース関数
        //  **********************

        //  コンストラクタ
        public YoteiDataTargetFromServer()
        {
            //  設定処理
            strExtName = "";
            strExtServer = "";
            strEncodedSourceName = "";
            wciCredentialInfo = null;

            //  開始状態
            bRequireStartStreaming = false;

            //  送信予定データ
            SendYoteiData = null;
            bServerSetYoteiDataOrNot = false;
            strSendDataNo = "";

            //  受信予定データ
            CreatedReceiveYoteiData = null;
            bReceivedError = false;
            strReceivedErrorMessage = "";
            strReceiveDataNo = "";

            //  同期排他(通信スレッドと制御スレッドの呼び出し）
            mrYoteiDataHdrLock = new MemoryResourceManager(1);

            //  タイムアウト計測
            swReceiveTimeout = new StopWatchN();

            //  通信スレッド
            threadDataReceiveThread = null;
            bConnectionStarted = false;
            bConnectionEndRequired = false;
            bReceiveForceFinishFlag = false;

            //  Log関係
            Log = null;
            LogOut = new LogOutput();
        }

        //  デストラクタ
        public void Dispose()
        {
            Dispose(true);
        }

        private bool bDisposed = false;
        /// <summary>
        /// Stops the worker with the force flag and joins it, so the worker ends its connection and
        /// disposes its own objects before the shared fields are dropped. A second call returns
        /// without doing anything.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed == true)
            {
                return;
            }

            if (bDisposing)
            {
                if (threadDataReceiveThread != null)
                {
                    bReceiveForceFinishFlag = true;
                    threadDataReceiveThread.Join();
                    bReceiveForceFinishFlag = false;
                    threadDataReceiveThread = null;
                }

                wciCredentialInfo = null;

                CreatedReceiveYoteiData = null;
                SendYoteiData = null;
                mrYoteiDataHdrLock = null;
                swReceiveTimeout = null;
            }

            bDisposed = true;
        }

        /// <summary>
        /// Both this class and the LogOutput adapter keep the log; the adapter's copy is the one
        /// every log line goes through.
        /// </summary>
        public int mPrepare(ILogingTool InLog)
        {
            Log = InLog;
            LogOut.mSetLog(InLog);
            return 0;
        }

        /// <summary>
        /// Encodes the source name as a one-field CSV record whose nodes 1 and 2 hold the usage tag
        /// and the caller's source name. Stores a copy of the credential, or null when none is
        /// given. The log header is rebuilt from the server and source name. The worker reads these
        /// values when it connects and builds messages.
        /// </summary>
        public int mSetPatrameters(string strInExtName, string strInServer, string strInSourceName, WebCredentialInfo wciInCredencialInfo)
        {
            string strEncoded = "";

            TextDataRecords tdrParam = new TextDataRecords();

            TextDataFields tdfStructParams = new TextDataFields();
            TextDataNode tdnItem = new TextDataNode();
            TextDataNode tdnItemInstance = new TextDataNode();

            tdnItem.mSetData(1, strSOURCE_NAME_USAGE);
            tdnItemInstance.mSetData(2, strInSourceName);

            tdfStructParams.mAddDataNode(tdnItem);
            tdfStructParams.mAddDataNode(tdnItemInstance);
            tdfStructParams.mSortDataNode();
            tdfStructParams.iIndex = 1;

            tdrParam.mAddDataFields(tdfStructParams);
            tdrParam.mSortDataFields();

            TextDataRecordTools.mGetCSVTextFromTextDataRecord(tdrParam, 2, 1, ref strEncoded);

            strExtName = strInExtName;
            strExtServer = strInServer;
            strEncodedSourceName = strEncoded;
            if (wciInCredencialInfo != null)
            {
                wciCredentialInfo = new WebCredentialInfo(wciInCredencialInfo);
            }
            else
            {
                wciCredentialInfo = null;
            }

            LogOut.mSetHeaderText(@"サーバー (" + strInServer + " \"" + strInSourceName + "\")");

            return 0;
        }

        //  共通サブ処理
        private int _mSetSendYoteiData(bool bSetOrNot, YoteiData InSendYotei)
        {
            // Replaces any pending record with a copy of the input and draws a new send number
            // under the same lock, so the worker never pairs a record with the previous number.
            // Because the number changes, a late reply to an earlier exchange no longer matches.
            using (new MemoryResourceAutoLock(mrYoteiDataHdrLock))
            {
                if (SendYoteiData != null)
                {
                    SendYoteiData = null;
                }
                SendYoteiData = new YoteiData(InSendYotei);

                bServerSetYoteiDataOrNot = bSetOrNot;

                strSendDataNo = MP.mGetRandomStringForCrypto("SendNo:", 16);
            }
            return 0;
        }


        /// <summary>
        /// Returns 1 while the published echo number differs from the current send number. Once
        /// they match, it copies the reply out and sets OutRet to 2 when the server reported an
        /// error, otherwise to 0.
        /// </summary>
        private int _mGetReceivedYoteiData(ref YoteiData OutReceivedYotei, ref int OutRet, ref string strOutMessage)
        {
            using (new MemoryResourceAutoLock(mrYoteiDataHdrLock))
            {
                if (strReceiveDataNo != strSendDataNo)
                {
                    //  未受領
                    return 1;
                }

                if (CreatedReceiveYoteiData != null)
                {
                    OutReceivedYotei = new YoteiData(CreatedReceiveYoteiData);
                }
                else
                {
                    OutReceivedYotei = null;
                }
                if (bReceivedError)
                {
                    OutRet = 2;     //  エラーメッセージを受領した
                    strOutMessage = strReceivedErrorMessage;
                }
                else
                {
                    OutRet = 0;
                    strOutMessage = "";
                }
            }

            return 0;
        }


        /// <summary>
        /// Blocking round trip for one record. Returns 128 for a null input, and 1 with a message
        /// on timeout or a server error. Returns 0 on success with OutReceivedYotei set. The worker
        /// is started before polling and stopped before returning on every path except the null
        /// input.
        /// </summary>
        public int mGetAndSetData(bool bSetOrNot, YoteiData InSendYotei, ref YoteiData OutReceivedYotei, ref string strOutMessage)
        {
            if (InSendYotei == null)
            {
                Debug.mWriteComment(Debug.enSpace.Error, @"YoteiDataTargetFromServer.mGetAndSetData directory dir not found.");
                return 128;
            }

            _mRequireStartStreaming();

            _mSetSendYoteiData(bSetOrNot, InSendYotei);

            swReceiveTimeout.mStart();

            bool bReceivedErrorMessage = false;
            string strSubErrorMessage = "";
            bool bTimeout = false;
            do
            {
                YoteiData ydOut = null;
                int iOutRet = 0;
                if (_mGetReceivedYoteiData(ref ydOut, ref iOutRet, ref strSubErrorMessage) == 0)
                {
                    if (iOutRet == 2)
                    {
                        bReceivedErrorMessage = true;
                    }
                    OutReceivedYotei = ydOut;
                    break;
                }
                else
                {
                    //  未受領・・・続ける
                }

                // Example: with no matching reply by 5001 ms, bTimeout is set and OutReceivedYotei
                // is left untouched. The timeout message is returned after the worker has been
                // stopped.
                if (swReceiveTimeout.mGetTime() > fYOTEI_RECEIVE_TIMEOUT)
                {
                    bTimeout = true;
                    break;
                }
            } while (true);

            _mRequireEndStreaming();

            if (bTimeout)
            {
                strOutMessage = "サーバーへの接続がタイムアウトしました";
                return 1;
            }
            // A server error leaves OutReceivedYotei null, since the worker stores no record for a
            // non-SUCCESS reply, and returns the server's own message.
            if (bReceivedErrorMessage)
            {
                strOutMessage = strSubErrorMessage;
                return 1;
            }

            strOutMessage = "";
            return 0;
        }
    }
}
