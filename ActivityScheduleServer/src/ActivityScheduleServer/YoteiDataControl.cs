/*
 * Serves the schedule entry at one fixed index: it takes an incoming CSV request from a connection
 * pool, parses it into a YoteiData plus a read-only flag, request number and user name, and either
 * reads or updates the entry through YoteiFileControl. It then builds a CSV reply, wraps it as an
 * ExtFileData named receive.csv, and sends it back through the same pool. mPrepare must succeed
 * before mControlLoop, because the pool, file control and log fields stay null until then. The
 * stored index is shared by all steps: it checks the request's number, it is passed to the file
 * control, and it prefixes every log line.
 */
using System;
using System.IO;
using System.Text;

using Lorrabex.Tools;
using ExtServerLib.Tools;

using ActivitySchedule.Yotei;

using ExtMediaServerLib;

namespace ActivityScheduleServer
{
    /// <summary>
    /// 予定データのクラスです。
    /// </summary>
    class YoteiDataControl : IDisposable
    {
        #region フィールド

        /** 
         * @name 定数
         */
        //@{

        /// <summary>
        /// 送信用データファイル名
        /// </summary>
        private const String strSEND_FILE_DATA_NAME = "receive.csv";

        //@}

        /** 
         * @name クラスの構成
         */
        //@{

        /// <summary>
        /// 操作する予定データのインデックス
        /// </summary>
        private Int32 iIndex;

        /// <summary>
        /// ロギングクラスのインスタンス
        /// </summary>
        private ILogingTool log;

        /// <summary>
        /// 予定ファイル管理クラスのインスタンス
        /// </summary>
        private YoteiFileControl yfcYoteiFileControl;

        /// <summary>
        /// 接続プールクラスのインスタンス
        /// </summary>
        private FileDataSendConnectionPool fdscConnection;

        /// <summary>
        /// タイムスタンプ管理クラスのインスタンス
        /// </summary>
        private ExtFileDataTimestampCreator etscTimestampCreator;

        //@}

        /** 
         * @name 構造体の状態
         */
        //@{
        
        /// <summary>
        /// Disposeされたかどうか
        /// </summary>
        private Boolean bDisposed;

        //@}

        #endregion
        #region コンストラクタ

        public YoteiDataControl()
        {
            // Index 0 and null collaborators mark an unprepared instance; mPrepare replaces them
            // once all of its checks pass.
            this.iIndex = 0;
            this.log = null;
            this.yfcYoteiFileControl = null;
            this.fdscConnection = null;
            // The timestamp creator is the only collaborator built here, and every reply file
            // created by _mCreateSendYoteiData uses it.
            this.etscTimestampCreator = new ExtFileDataTimestampCreator();
        }

        #endregion
        #region デストラクタ

        /// <summary>
        /// 終了処理を行います。
        /// </summary>
        public void Dispose()
        {
            // The public Dispose passes true, so the references are cleared.
            Dispose(true);
        }

        /// <summary>
        /// 終了処理を行います。
        /// </summary>
        /// <param name="bDisposing">マネージオブジェクトを終了するかどうか</param>
        protected virtual void Dispose(Boolean bDisposing)
        {
            // Repeated Dispose calls return here and do nothing, because bDisposed is set on the
            // first call.
            if (bDisposed == true)
            {
                return;
            }
            
            if (bDisposing == true)
            {
                // The references are only set to null, not disposed. Calling the control methods
                // after this would hit null fields.
                this.log = null;
                this.yfcYoteiFileControl = null;
                this.fdscConnection = null;
                this.etscTimestampCreator = null;
            }

            // The flag is set even when bDisposing is false, so a later Dispose(true) will not
            // clear the references.
            bDisposed = true;
        }

        #endregion
        #region 関数(private)

        /// <summary>
        /// 受信データ（csv）から予定データを作成します。
        /// </summary>
        /// <param name="strInCsv">受信データ</param>
        /// <param name="ydOutYoteiData">取得予定データの格納型</param>
        /// <param name="bOutIsReadOnly">読み取り専用かどうかの格納変数</param>
        /// <param name="strOutSendDataNo">送信No</param>
        /// <param name="strOutAuthUsername">認証ユーザー名</param>
        /// <returns>処理に成功したかどうか</returns>
        private Int32 _mCreateReceivedYoteiData(String strInCsv, ref YoteiData ydOutYoteiData, ref Boolean bOutIsReadOnly,
                                            ref String strOutSendDataNo, ref String strOutAuthUsername)
        {
            // Returns RETURN_ARGUMENT_ERROR on null input and RETURN_ERROR on parse or content
            // errors. The ref outputs are assigned only on success, so callers keep their own
            // initial values when this fails.
            if (strInCsv == null)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateReceivedYoteiData strInCsv is null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            // The output slot must come in as null, so an object the caller already holds is never
            // silently replaced.
            if (ydOutYoteiData != null)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateReceivedYoteiData ydOutYoteiData is not null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            // The CSV text is parsed into records first, and then fields 1 to 9 are read by
            // position with mGetDataNode(1, n).
            TextDataRecords tdrsRecords = new TextDataRecords();

            Int32 iResult = TextDataRecordTools.mGetTextDataRecordFromCSVText2(strInCsv, tdrsRecords);
            if (iResult != Resources.RETURN_SUCCESS)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateReceivedYoteiData mGetTextDataRecordFromCSVText Error.");
                return Resources.RETURN_ERROR;
            }

            // Results are built in locals and copied to the ref outputs at the end, so a partial
            // parse never leaks out.
            YoteiData ydYoteiData = new YoteiData();
            Boolean bDataError = false;
            Boolean bIsReadOnly = false;
            String strSendDataNo = "";
            String strAuthUserName = "";

            /** 行１ **/

            #region 行１

            Int32 iInNo = -1;

            // Field 1 is the entry number. If it is empty, the number is left unset and parsing
            // continues without error.
            String strLine1FieldValue1 = tdrsRecords.mGetDataNode(1, 1);
            if (strLine1FieldValue1 != "")
            {
                // If field 1 is not an integer, for example "abc", bDataError is set. Every later
                // block then skips its reads.
                if (Int32.TryParse(strLine1FieldValue1, out iInNo) == false)
                {
                    Debug.mWriteComment(Debug.enSpace.Error,
                                        "YoteiDataControl._mCreateReceivedYoteiData TryParse Error. (1)");
                    bDataError = true;
                }
                else
                {
                    // A request addressed to another index is rejected. For example, "5" arriving
                    // at the control for index 3 logs "5 != 3".
                    if (iInNo != iIndex)
                    {
                        Debug.mWriteComment(Debug.enSpace.Error,
                                            "YoteiDataControl._mCreateReceivedYoteiData Index Error. "
                                            + iInNo.ToString() + " != "
                                            + this.iIndex.ToString());
                        bDataError = true;
                    }
                    else
                    {
                        ydYoteiData.mSetNo(iInNo);
                    }
                }
            }

            #endregion

            /** 行１ の終了 **/

            /** 行２ **/

            #region 行２

            if (bDataError == false)
            {
                ydYoteiData.mSetNamae(tdrsRecords.mGetDataNode(1, 2));
                // Only "SHOW", in any case, selects SideA. Every other value, including an empty
                // field, selects SideB.
                if (tdrsRecords.mGetDataNode(1, 3).ToUpperInvariant() == "SHOW")
                {
                    ydYoteiData.mSetNamaePlateSide(NamaePlateSide.SideA);
                }
                else
                {
                    ydYoteiData.mSetNamaePlateSide(NamaePlateSide.SideB);
                }
                // Fields 4 to 6 are stored as given, with no checks on format or length.
                ydYoteiData.mSetYotei(tdrsRecords.mGetDataNode(1, 4));
                ydYoteiData.mSetJikoku(tdrsRecords.mGetDataNode(1, 5));
                ydYoteiData.mSetBikou(tdrsRecords.mGetDataNode(1, 6));
            }

            #endregion

            /** 行２ の終了 **/

            /** 行３ **/

            #region 行３

            if (bDataError == false)
            {
                // Field 7 holds the operation. "READONLY" means fetch only and "SET" means write,
                // compared without regard to case.
                String strAuthButton = tdrsRecords.mGetDataNode(1, 7).ToUpperInvariant();
                if (strAuthButton == "READONLY")
                {
                    bIsReadOnly = true;
                }
                else if (strAuthButton == "SET")
                {
                    bIsReadOnly = false;
                }
                else
                {
                    // Any other operation value, including an empty one, makes the whole request
                    // invalid.
                    bDataError = true;
                }
            }
            if (bDataError == false)
            {
                // Field 8 is the request number. The caller echoes it back in the reply, so the
                // requester can match the reply to its request.
                strSendDataNo = tdrsRecords.mGetDataNode(1, 8);
            }
            if (bDataError == false)
            {
                // Field 9 is the user name. It is only used in the log messages after a successful
                // send.
                strAuthUserName = tdrsRecords.mGetDataNode(1, 9);
            }

            #endregion

            /** 行３ の終了 **/

            if (bDataError == true)
            {
                // One generic failure is logged here. Only the number checks above log their own
                // detail.
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateReceivedYoteiData Operation failed.");

                return Resources.RETURN_ERROR;
            }

            // All four outputs are assigned together, and only once parsing has fully succeeded.
            ydOutYoteiData = ydYoteiData;
            bOutIsReadOnly = bIsReadOnly;
            strOutSendDataNo = strSendDataNo;
            strOutAuthUsername = strAuthUserName;

            return Resources.RETURN_SUCCESS;
        }

        /// <summary>
        /// 送信用の予定データから送信データを作成します。
        /// </summary>
        /// <param name="ydInYoteiData">作成する予定データ</param>
        /// <param name="bInIsError">エラーかどうか</param>
        /// <param name="strInErrorMessage">エラーメッセージ</param>
        /// <param name="strInReceiveDataNo">受信データNo</param>
        /// <param name="efdOutFileData">作成データの格納型</param>
        /// <returns>処理に成功したかどうか</returns>
        private Int32 _mCreateSendYoteiData(YoteiData ydInYoteiData, Boolean bInIsError, String strInErrorMessage, String strInReceiveDataNo,
                                            ref ExtFileData efdOutFileData)
        {
            // The log messages here use the _mCreateReceivedYoteiData name even though they come
            // from this method. Search logs for that text.
            if (ydInYoteiData == null)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateReceivedYoteiData ydInYoteiData is null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            // As with the parser, the output slot must be null on entry, and it is assigned only
            // after the file is fully built.
            if (efdOutFileData != null)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateReceivedYoteiData efdOutFileData is not null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            // The reply holds nine entries, numbered 1 to 9, and each has one node at index 1
            // except entry 3. Entries 1 to 6 mirror the request layout, and entries 7 to 9 carry
            // the status, the error message and the echoed request number.
            TextDataRecords tdrsRecords = new TextDataRecords();
            
            /** 行１ **/

            TextDataFields tdfsLine = new TextDataFields();
            tdfsLine.iIndex = 1;

            TextDataNode tdnNode = new TextDataNode();
            tdnNode.iIndex = 1;
            // Entry 1 is the entry number, written as a decimal string.
            tdnNode.strTextData = ydInYoteiData.mGetNo().ToString();
            tdfsLine.mAddDataNode(tdnNode);

            /** 行１ の終了 **/

            /** 行２ **/

            TextDataFields tdfsLine2 = new TextDataFields();
            tdfsLine2.iIndex = 2;

            TextDataNode tdnNode21 = new TextDataNode();
            tdnNode21.iIndex = 1;
            tdnNode21.strTextData = ydInYoteiData.mGetNamae();
            tdfsLine2.mAddDataNode(tdnNode21);

            TextDataFields tdfsLine3 = new TextDataFields();
            tdfsLine3.iIndex = 3;

            // Entry 3 becomes two flags, where the inbound form used a single field. SideA gives
            // "SHOW","HIDE" and SideB gives "HIDE","SHOW". Exactly one flag is always "SHOW".
            String strNamaePlate1 = "HIDE";
            String strNamaePlate2 = "HIDE";

            if (ydInYoteiData.mGetNamaePlateSide() == NamaePlateSide.SideA)
            {
                strNamaePlate1 = "SHOW";
            }
            else
            {
                strNamaePlate2 = "SHOW";
            }

            TextDataNode tdnNode31 = new TextDataNode();
            tdnNode31.iIndex = 1;
            tdnNode31.strTextData = strNamaePlate1;
            tdfsLine3.mAddDataNode(tdnNode31);

            TextDataNode tdnNode32 = new TextDataNode();
            tdnNode32.iIndex = 2;
            tdnNode32.strTextData = strNamaePlate2;
            tdfsLine3.mAddDataNode(tdnNode32);

            TextDataFields tdfsLine4 = new TextDataFields();
            tdfsLine4.iIndex = 4;

            TextDataNode tdnNode41 = new TextDataNode();
            tdnNode41.iIndex = 1;
            tdnNode41.strTextData = ydInYoteiData.mGetYotei();
            tdfsLine4.mAddDataNode(tdnNode41);

            TextDataFields tdfsLine5 = new TextDataFields();
            tdfsLine5.iIndex = 5;

            TextDataNode tdnNode51 = new TextDataNode();
            tdnNode51.iIndex = 1;
            tdnNode51.strTextData = ydInYoteiData.mGetJikoku();
            tdfsLine5.mAddDataNode(tdnNode51);

            TextDataFields tdfsLine6 = new TextDataFields();
            tdfsLine6.iIndex = 6;

            TextDataNode tdnNode61 = new TextDataNode();
            tdnNode61.iIndex = 1;
            tdnNode61.strTextData = ydInYoteiData.mGetBikou();
            tdfsLine6.mAddDataNode(tdnNode61);

            /** 行２ の終了 **/

            /** 行３ **/

            TextDataFields tdfsLine7 = new TextDataFields();
            tdfsLine7.iIndex = 7;

            TextDataNode tdnNode71 = new TextDataNode();
            tdnNode71.iIndex = 1;

            // Entry 7 is "ERROR" or "SUCCESS", chosen only by bInIsError.
            if (bInIsError == true)
            {
                tdnNode71.strTextData = "ERROR";
            }
            else
            {
                tdnNode71.strTextData = "SUCCESS";
            }

            tdfsLine7.mAddDataNode(tdnNode71);

            TextDataFields tdfsLine8 = new TextDataFields();
            tdfsLine8.iIndex = 8;

            TextDataNode tdnNode81 = new TextDataNode();
            tdnNode81.iIndex = 1;
            // Entry 8 carries the error message; the success path passes an empty string.
            tdnNode81.strTextData = strInErrorMessage;
            tdfsLine8.mAddDataNode(tdnNode81);

            TextDataFields tdfsLine9 = new TextDataFields();
            tdfsLine9.iIndex = 9;

            TextDataNode tdnNode91 = new TextDataNode();
            tdnNode91.iIndex = 1;
            // Entry 9 echoes the request number from inbound field 8. It is empty when the request
            // could not be parsed.
            tdnNode91.strTextData = strInReceiveDataNo;
            tdfsLine9.mAddDataNode(tdnNode91);

            /** 行３ の終了 **/

            tdrsRecords.mAddDataFields(tdfsLine);
            // The fields are added in numeric order, and mSortDataFields is then called before the
            // CSV text is produced.
            tdrsRecords.mAddDataFields(tdfsLine2);
            tdrsRecords.mAddDataFields(tdfsLine3);
            tdrsRecords.mAddDataFields(tdfsLine4);
            tdrsRecords.mAddDataFields(tdfsLine5);
            tdrsRecords.mAddDataFields(tdfsLine6);
            tdrsRecords.mAddDataFields(tdfsLine7);
            tdrsRecords.mAddDataFields(tdfsLine8);
            tdrsRecords.mAddDataFields(tdfsLine9);

            tdrsRecords.mSortDataFields();

            // The CSV text is encoded as UTF-8, and Encoding.GetBytes adds no byte order mark.
            Encoding enc = Encoding.GetEncoding("utf-8");

            String strMediaText = "";

            // mGetCSVTextFromTextDataRecord is called with the arguments 2 and 9. Any failure to
            // produce text aborts the reply with RETURN_ERROR.
            if (TextDataRecordTools.mGetCSVTextFromTextDataRecord(tdrsRecords, 2, 9, ref strMediaText) != Resources.RETURN_SUCCESS)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateSendYoteiData mGetCSVTextFromTextDataRecord failed.");
                return Resources.RETURN_ERROR;
            }

            // The full reply text goes to the debug log, including the entry's name, schedule,
            // time and remarks fields.
            Debug.mWriteComment(Debug.enSpace.Debug,
                                    "SERVER SEND MEDIA : " + strMediaText);

            Byte[] bData = enc.GetBytes(strMediaText);

            MemoryStream msMemory = null;

            try
            {
                 // The stream wraps the encoded bytes, and its length is the reply size passed to
                 // Create.
                 msMemory = new MemoryStream(bData);
            }
            catch (Exception ex)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateSendYoteiData memoryStream not created. -> "
                                        + ex.Message);
                return Resources.RETURN_ERROR;
            }

            ExtFileData fdtTmpFileData = new ExtFileData();

            try
            {
                // The file is created with the fixed name receive.csv, an empty second string and
                // the shared timestamp creator.
                fdtTmpFileData.Create(msMemory,
                                        msMemory.Length,
                                        strSEND_FILE_DATA_NAME,
                                        "",
                                        this.etscTimestampCreator);
            }
            catch (Exception ex)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl._mCreateSendYoteiData tmpFileData not created. -> "
                                        + ex.Message);
                return Resources.RETURN_ERROR;
            }
            finally
            {
                // The finally block disposes the stream whether Create succeeds or throws.
                msMemory.Dispose();
                msMemory = null;
            }

            efdOutFileData = fdtTmpFileData;

            return Resources.RETURN_SUCCESS;
        }

        /// <summary>
        /// 受信メッセージを処理し送信データを送信します。
        /// </summary>
        /// <returns>処理に成功したかどうか</returns>
        private Int32 _mGetReceivedMessageAndSendDataFile()
        {
            // One call fetches the pending messages for this entry. A null result means there is
            // nothing to answer, and no reply is sent.
            String[] strMessages = this.fdscConnection.GetMessage();

            if (strMessages == null)
            {
                return Resources.RETURN_ERROR;
            }

            // More than one message at once is treated as concurrent access. It is logged and
            // answered with 2, and no reply is sent to any of them.
            if (strMessages.Length > 1)
            {
                this._mOutputLog(LogingSpace.enLocalWarn,
                                    "同じ予定データへ複数のアクセスがあります（エラー）");
                return 2;
            }

            // If the single message is null, RETURN_ERROR is returned with no reply.
            if (strMessages[0] == null)
            {
                return Resources.RETURN_ERROR;
            }

            // bSEError and strSEMessage collect the first reason to send an error reply instead of
            // data.
            Boolean bSEError = false;
            String strSEMessage = "";

            // A schedule file that is not ready marks an error, but the request is still parsed. A
            // later parse error overwrites the message.
            Int32 iResult = this.yfcYoteiFileControl.mCheckStatus();
            if (iResult == Resources.RETURN_ACTIVITYSCHEDULE_FILE_NOT_PREPARED)
            {
                strSEMessage = "サーバー上の予定データが準備されていません。";
                bSEError = true;
            }

            YoteiData ydInYoteiData = null;
            Boolean bIsReadOnly = false;
            String strInSendDataNo = "";
            String strInAuthUserName = "";

            // The request number only comes out of a successful parse. After a parse failure, the
            // error reply echoes an empty string.
            iResult = this._mCreateReceivedYoteiData(strMessages[0],
                                                     ref ydInYoteiData, ref bIsReadOnly, ref strInSendDataNo, ref strInAuthUserName);
            if (iResult != Resources.RETURN_SUCCESS)
            {
                strSEMessage = "サーバーが受信したデータにエラーがあります。";
                bSEError = true;
            }

            ExtFileData efdSendData = null;

            if (bSEError == true)
            {
                this._mOutputLog(LogingSpace.enLocalWarn, strSEMessage);

                // An error reply carries a blank YoteiData holding only this control's index, so
                // the requester can still tell which entry answered.
                YoteiData ydTmpYotei = new YoteiData();
                ydTmpYotei.mSetNo(this.iIndex);

                // If even the error reply cannot be built, 2 is returned and nothing is sent.
                iResult = this._mCreateSendYoteiData(ydTmpYotei, true, strSEMessage, strInSendDataNo, ref efdSendData);

                if (iResult != Resources.RETURN_SUCCESS)
                {
                    this._mOutputLog(LogingSpace.enLocalWarn,
                                        "送信データ生成エラーが発生しました。（エラー情報）");

                    return 2;
                }
            }
            else
            {
                YoteiData ydYoteiData = null;

                // The parsed request is passed through together with the read-only flag. The
                // entry's resulting data comes back in ydYoteiData, and that is what is sent.
                iResult = this.yfcYoteiFileControl.mGetAndSetYoteiData(this.iIndex,
                                                                       bIsReadOnly,
                                                                       ydInYoteiData,
                                                                       ref ydYoteiData);

                if (iResult != Resources.RETURN_SUCCESS)
                {
                    // A save failure is only logged, and the reply is still built and sent with
                    // ydYoteiData marked as success. Any other failure returns 2 without a reply.
                    if (iResult == Resources.RETURN_ACTIVITYSCHEDULE_FILE_SAVE_ERROR)
                    {
                        this._mOutputLog(LogingSpace.enLocalWarn,
                                         "データの保存に失敗しました。");
                    }
                    else
                    {
                        this._mOutputLog(LogingSpace.enLocalWarn,
                                            "データの操作に失敗しました。");

                        return 2;
                    }
                }

                // On success the reply has an empty error message and echoes the request number.
                iResult = this._mCreateSendYoteiData(ydYoteiData, false, "", strInSendDataNo, ref efdSendData);

                if (iResult != Resources.RETURN_SUCCESS)
                {
                    this._mOutputLog(LogingSpace.enLocalWarn,
                                        "送信データ生成エラーが発生しました。（送信予定データ）");

                    return 2;
                }
            }

            // The file data is passed by ref, and it is disposed here if it is still set after the
            // send, whether or not the send succeeded.
            Boolean bSendResult = this.fdscConnection.SendFileData(ref efdSendData);

            if (efdSendData != null)
            {
                efdSendData.Dispose();
                efdSendData = null;
            }

            // A failed send returns 2 after the file data has already been released.
            if (bSendResult == false)
            {
                this._mOutputLog(LogingSpace.enLocalWarn,
                                    "送信エラーが発生しました。");

                return 2;
            }

            // Success is logged only for data replies. Error replies were already logged before
            // the send.
            if (bSEError == false)
            {
                if(bIsReadOnly == true)
                {
                    this._mOutputLog(LogingSpace.enLocalComm,
                                     "データを取得しました。（ユーザー： "
                                        + strInAuthUserName + "）");
                }
                else
                {
                    this._mOutputLog(LogingSpace.enLocalComm,
                                     "データを更新しました。（ユーザー： "
                                        + strInAuthUserName + "）");
                }
            }

            return Resources.RETURN_SUCCESS;
        }

        /// <summary>
        /// クラスのログをログクラスへ送信します。
        /// </summary>
        /// <param name="space">ログの種類</param>
        /// <param name="strMessage">ログメッセージ</param>
        /// <returns>処理に成功したかどうか</returns>
        private Int32 _mOutputLog(LogingSpace space, String strMessage)
        {
            // Each log line is prefixed with the entry index. For example, index 3 and
            // "送信エラーが発生しました。" become "[番号 3] 送信エラーが発生しました。".
            String strInsertMessage = "[番号 "
                                      + this.iIndex.ToString()
                                      + "] "
                                      + strMessage;

            // This needs the log set by mPrepare, and the logger's return value is passed straight
            // back.
            return this.log.mOutputLog(space, strInsertMessage);
        }

        #endregion
        #region 関数

        /// <summary>
        /// クラスの準備を行います。
        /// </summary>
        /// <param name="iInIndex">操作する予定データのインデックス</param>
        /// <param name="yfcInControl">予定ファイル管理クラスのインスタンス</param>
        /// <param name="fdscInConnectionPool">接続プールクラスのインスタンス</param>
        /// <param name="InLog">ロギングクラスのインスタンス</param>
        /// <returns>処理に成功したかどうか</returns>
        public Int32 mPrepare(Int32 iInIndex, YoteiFileControl yfcInControl, FileDataSendConnectionPool fdscInConnectionPool, ILogingTool InLog)
        {
            // The checks run in order, and the first failure returns RETURN_ARGUMENT_ERROR before
            // any field is assigned. A failed call leaves the instance unchanged.
            if (iInIndex < Resources.YOTEI_INDEX_MINIMUM_VALUE)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl.mPrepare iIndex is less than 1.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            if (yfcInControl == null)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl.mPrepare yfcInControl is null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            if (fdscInConnectionPool == null)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl.mPrepare fdscInConnectionPool is null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            if (InLog == null)
            {
                Debug.mWriteComment(Debug.enSpace.Error,
                                    "YoteiDataControl.mPrepare InLog is null.");
                return Resources.RETURN_ARGUMENT_ERROR;
            }

            // The index set here fixes which entry this instance serves for its whole life. It
            // drives the number check, the file control calls and the log prefix.
            this.iIndex = iInIndex;
            this.yfcYoteiFileControl = yfcInControl;
            this.fdscConnection = fdscInConnectionPool;

            this.log = InLog;

            return Resources.RETURN_SUCCESS;
        }

        /// <summary>
        /// クラスの制御を行います。
        /// </summary>
        /// <returns>処理に成功したかどうか</returns>
        public Int32 mControlLoop()
        {
            // Each call handles at most one message set. The helper's result is discarded, so this
            // always reports RETURN_SUCCESS, even when nothing was sent.
            this._mGetReceivedMessageAndSendDataFile();
            
            return Resources.RETURN_SUCCESS;
        }

        #endregion
    }
}
