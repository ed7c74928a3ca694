/*
 * Wraps one client's media transport, an ExtMediaDataServerControl, and walks it through a
 * handshake tracked in phase. GetRequiredSourceName parses and validates the client's CSV source
 * request. The caller then either answers with SetInitialMediaParameters or refuses with
 * SendSourceNotAvailable, both allowed only while the phase is SourceNameReceived. Once the
 * transport reports a ready status, the connection counts as connected: SendFileData queues file
 * pieces into the transport's stock, and GetMessage collects the client's text messages.
 * IsRequiredDisconnect and Disconnect handle shutdown, and ExtMediaConnectionPool polls these
 * methods to decide when to move connections out of its pool.
 */
using System;
using System.Net.Sockets;
using ExtServerLib;
using ExtServerLib.Tools;
using ExtServerLib.Log;

namespace ExtMediaServerLib
{
    public class ExtMediaConnection : IDisposable, ExtServerLib.Tools.IDataHdrNode
    {
        /// <summary>
        /// Value required in the first field of the client's source request; any other value is
        /// rejected.
        /// </summary>
        private const string strSOURCE_NAME_USAGE = "MediaRequest";

        /// <summary>
        /// Set by GetRequiredSourceName (SourceNameReceived or Error), SetInitialMediaParameters
        /// (WaitConnection) and _mIsConnected (Connected); nothing here moves it back to
        /// WaitGetSourceName.
        /// </summary>
        private enum Phase
        {
            WaitGetSourceName,          // ソース名要求を待つ
            SourceNameReceived,         // ソース名を取得した
            WaitConnection,             // 初期パラメーターをセットした
            Connected,                  // 接続状態が確立した
            Error                       // エラーが発生した
        }

        /// <summary>
        /// Cached request value; once non-null, GetRequiredSourceName returns it without parsing
        /// again and without touching phase.
        /// </summary>
        private string strRequiredSourceName;

        /// <summary>
        /// Gates SetInitialMediaParameters and SendSourceNotAvailable, and serves _mIsConnected as
        /// a cache of the connected state.
        /// </summary>
        private Phase phase;

        private ExtMediaDataServerControl MediaDataTransport;

        private IServerCommLog Log;

        private bool bDisposed;

        /// <summary>
        /// Transport construction failures are wrapped in InvalidOperationException, with the
        /// original kept as the inner exception.
        /// </summary>
        public ExtMediaConnection(ExtTcpConnection connection, int mediaDataStockCount, int messageCharacterCount, IServerCommLog log)
        {
            Log = log;
            strRequiredSourceName = null;
            phase = Phase.WaitGetSourceName;
            try
            {
                MediaDataTransport = new ExtMediaDataServerControl(connection, mediaDataStockCount, messageCharacterCount, log);
            }
            catch(Exception ex)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.ExtMediaConnection error -> " + ex.Message);
                throw new InvalidOperationException("MediaDataTransportの初期化に失敗しました", ex);
            }
        }

        #region IDisposable メンバ
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Disposes the transport and drops the log reference; afterwards every public method
        /// except mCompareIndex throws ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
            {
                return;
            }

            if (bDisposing)
            {

                if (MediaDataTransport != null)
                {
                    MediaDataTransport.Dispose();
                    MediaDataTransport = null;
                }
                Log = null;
            }

            bDisposed = true;
        }



        #region IDataHdrNode メンバ

        /// <summary>
        /// Compares by reference only, returning 0 for the same instance and -1 for any other, so
        /// it gives identity and no ordering.
        /// </summary>
        public int mCompareIndex(IDataHdrNode CompareTo)
        {
            if (this == CompareTo)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        #endregion


        /// <summary>
        /// Prefixes every entry with a fixed label and returns 0; it does nothing once Log is null.
        /// </summary>
        private int _mSetLogMessage(LogingSpace Space, string strMessage)
        {
            if (Log != null)
            {
                Log.mOutputLog(Space, "外部入力メディア接続：" + strMessage);
            }
            return 0;
        }

        /// <summary>
        /// 準備が整ったかのチェック
        /// </summary>
        /// <returns></returns>
        public bool IsConfirmed()
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // True as soon as the transport has any source name, even before GetRequiredSourceName
            // has parsed or validated it, so a confirmed connection can still fail that
            // validation.
            if (strRequiredSourceName != null)
            {
                return true;
            }
            if (MediaDataTransport.GetSourceName() != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// クライアントが要求してきたソース名を取得する
        /// </summary>
        /// <param name="outSourceName"></param>
        /// <returns>取得できなかったときはfalse</returns>
        public bool GetRequiredSourceName(ref string outSourceName)
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // 記憶済みかのチェック
            if (strRequiredSourceName != null)
            {
                outSourceName = strRequiredSourceName;
                return true;
            }

            // 取得済みかのチェック
            string strSourceName = MediaDataTransport.GetSourceName();
            // A null name means the client has not sent its request yet; that is the ordinary
            // false result, not an error.
            if (strSourceName != null)
            {
                // 取得できているので、ソース名を記憶する
                // ひとまず既存の機能のmGetTextDataRecordFromCSVText2を利用する
                TextDataRecords TempTextDataRecords = new TextDataRecords();
                // The request is parsed as CSV text; a non-zero result means parsing failed, which
                // sets phase to Error and throws.
                if (TextDataRecordTools.mGetTextDataRecordFromCSVText2(strSourceName, TempTextDataRecords) != 0)
                {
                    Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.GetRequiredSourceName TextDataRecordTools.mGetTextDataRecordFromCSVText2 failed.");
                    phase = Phase.Error;
                    throw new InvalidOperationException("ソース名の取得が行えません");
                }

                // ソース名の用途が正しいかをチェック
                string strSourceNameUsage = TempTextDataRecords.mGetDataNode(1, 1);
                // Node (1,1) must match MediaRequest exactly under ordinal string comparison; any
                // other value sets Error and throws.
                if (strSourceNameUsage != strSOURCE_NAME_USAGE)
                {
                    Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.GetRequiredSourceName source usage error. -> " + strSourceNameUsage);
                    phase = Phase.Error;
                    throw new InvalidOperationException("ソース名の通信用途が対応していません");
                }

                // Node (2,1) becomes the requested source and is stored and returned without
                // further checks.
                string strRequiredSource = TempTextDataRecords.mGetDataNode(2, 1);

                // Storing the name makes later calls return it directly and makes IsConfirmed true
                // regardless of the transport.
                strRequiredSourceName = strRequiredSource;
                outSourceName = strRequiredSource;
                phase = Phase.SourceNameReceived;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 初期コネクションのパラメーター設定を実施する
        /// </summary>
        /// <param name="mediaNames"></param>
        /// <param name="realm"></param>
        /// <param name="authParameters"></param>
        /// <param name="bypassAuth"></param>
        public void SetInitialMediaParameters(string[] mediaNames, string realm, ExtAuthParameter[] authParameters, bool bypassAuth)
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // 初期パラメーターをすでに設定しているかのチェック
            if (phase != Phase.SourceNameReceived)
            {
                // The phase must be SourceNameReceived, so this throws both when parameters were
                // already set and when GetRequiredSourceName has not yet succeeded.
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.SetInitialMediaParameters error -> iInitial params already set");
                throw new InvalidOperationException("すでに初期パラメーターはセットされています");
            }

            // パラメーターの準備状態のチェック
            if (bypassAuth && authParameters != null)
            {
                // authParameters must be null whenever bypassAuth is true; bypassAuth false with
                // null authParameters is not rejected here.
                throw new ArgumentException("bypassAuthがtrueのときはauthParametersはnullを設定します");
            }

            // セットを行う
            try
            {
                // Transport failures are wrapped in InvalidOperationException while phase stays
                // SourceNameReceived, so the call is still allowed again.
                MediaDataTransport.SetInitialMediaParameter(realm, authParameters, bypassAuth, mediaNames);
            }
            catch(Exception ex)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.SetInitialMediaParameters " + ex.Message);
                throw new InvalidOperationException("初期パラメーターのセットを行える状態ではありません", ex);
            }

            // 処理段階を先に進める
            phase = Phase.WaitConnection;
        }

        /// <summary>
        /// 要求したソースを利用しないことをクライアントに通知する
        /// </summary>
        public void SendSourceNotAvailable()
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // Allowed only while phase is SourceNameReceived, and the phase is left unchanged
            // after sending.
            if (phase != Phase.SourceNameReceived)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.SendSourceNotAvailable error -> SendSourceNotAvailable failed");
                throw new InvalidOperationException("SourceNotAvailableはソース名取得直後のみ送信できます");
            }

            try
            {
                MediaDataTransport.SetSourceNotAvailable();
            }
            catch (Exception ex)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.SendSourceNotAvailable " + ex.Message);
                throw new InvalidOperationException("SourceNotAvailableの送信を行える状態ではありません", ex);
            }
        }

        /// <summary>
        /// 接続状態のチェックを実施する
        /// </summary>
        /// <returns></returns>
        private bool _mIsConnected()
        {
            // 記憶領域から状態が取得できるか
            if (phase == Phase.Connected)
            {
                // Once Connected is reached it is cached and the transport is not queried again,
                // even if its status later changes; IsRequiredDisconnect reads the status directly
                // instead.
                return true;
            }

            // 対象通信データを取得し、さらにその状態が接続状態かどうか
            ExtConnectionStatus connectionStatus = MediaDataTransport.GetConnectionStatus();
            // Only the two ready statuses count as connected; every other status, including Error
            // and ConnectionEnded, returns false without changing phase.
            switch (connectionStatus)
            {
                case ExtConnectionStatus.ReadyToSetSendingData:
                case ExtConnectionStatus.ReadyToSendData:
                    // 接続完了
                    phase = Phase.Connected;
                    return true;
                default:
                    // 判定不能
                    return false;
            }
        }


        /// <summary>
        /// メディア送信可能個数をチェックする
        /// </summary>
        /// <param name="mediaDataCount">送信したいメディア個数</param>
        /// <returns>送信可能のときはtrue</returns>
        private bool _mCheckMediaDataStockCount(int mediaDataCount)
        {
            // 引数チェック
            if (mediaDataCount < 0)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.CheckMediaDataStockCount mediaDataCountが不正->" + mediaDataCount.ToString());
                throw new ArgumentOutOfRangeException("mediaDataCount", "mediaDataCountは0以上に設定します->" + mediaDataCount.ToString());
            }

            // A count above the configured maximum can never fit and throws, while a count within
            // the maximum but above the free slots just returns false so the caller can retry.
            // Example with maximum 51 and 10 free: 4 gives true, 20 gives false, 52 throws.
            int iMaxMediaDataCount = MediaDataTransport.GetMaxMediaDataStockCount();
            int iFreeStockMediaDataCount = MediaDataTransport.GetFreeMediaDataStockCount();

            if (mediaDataCount > iMaxMediaDataCount)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.CheckMediaDataStockCount 設定された最大送信メディア数を超えています->" + iMaxMediaDataCount.ToString());
                throw new ArgumentOutOfRangeException("mediaDataCount", "設定された最大送信メディア数を超えています->" + iMaxMediaDataCount.ToString());
            }

            // 送信できるかをチェックする
            if (mediaDataCount > iFreeStockMediaDataCount)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// 指定したファイルが送信できるかをチェックする
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        public bool CheckMediaDataStockCount(ExtFileData fileData)
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // Not being connected yet is reported as false before fileData is checked for null.
            if (!_mIsConnected())
            {
                return false;
            }
            if (fileData == null)
            {
                throw new ArgumentNullException("fileData");
            }

            // 必要なメディア個数を取得する
            int requiredMediaCount = 0;
            ExtSendMediaData[] mediaData = fileData.GetMediaData();
            // An ExtFileData never passed through Create has no pieces and needs 0 slots.
            if (mediaData == null)
            {
                requiredMediaCount = 0;
            }
            else
            {
                requiredMediaCount = mediaData.Length;
            }

            // メディア送出要求コネクションのメディアバッファーにメディア数が入るかを検証する
            bool bAcceptable = false;
            try
            {
                bAcceptable = _mCheckMediaDataStockCount(requiredMediaCount);
            }
            catch (Exception)
            {
                throw;
            }

            return bAcceptable;
        }

        /// <summary>
        /// ファイルデータを送信する
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        /// <remarks>単にストックにメディア情報を投入していくだけのため、本クラスからReturnする時間は非常に短い</remarks>
        public bool SendFileData(ExtFileData fileData)
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // Returns false without queuing anything when not connected or when the stock lacks
            // room, so callers can retry later.
            if (!_mIsConnected())
            {
                return false;
            }
            if (fileData == null)
            {
                throw new ArgumentNullException("fileData");
            }

            ExtSendMediaData[] mediaData = fileData.GetMediaData();
            // No pieces means nothing to send, which is reported as success.
            if (mediaData == null)
            {
                return true;    // 送信するデータがないので、送出完了扱い
            }
            int iMediaDataCount = mediaData.Length;

            // メディアバッファーに受け入れ可能かをチェックする
            bool bAcceptable = false;
            try
            {
                // Room is checked for the whole file before the first piece is queued, so a file
                // is started only if all its pieces fit at this moment.
                bAcceptable = _mCheckMediaDataStockCount(iMediaDataCount);
            }
            catch (Exception)
            {
                throw;
            }

            if (!bAcceptable)
            {
                return false;
            }

            // データの送信を開始する
            try
            {
                for (int i = 0; i < iMediaDataCount; i++)
                {
                    // These are the same piece objects GetMediaData returns, so when the pool
                    // sends one ExtFileData to many connections they all share them. A false from
                    // SetMediaData surfaces as an InvalidOperationException wrapped in another
                    // InvalidOperationException.
                    if (!MediaDataTransport.SetMediaData(mediaData[i]))
                    {
                        // 送信に失敗した
                        throw new InvalidOperationException("送信の状態が異常です[空きデータストック不足]");
                    }
                }
            }
            catch(Exception ex)
            {
                throw new InvalidOperationException("送信に失敗しました", ex);
            }

            return true;
        }

        /// <summary>
        /// 接続をしているExtMediaClientが受信した追加情報を参照する
        /// </summary>
        /// <returns></returns>
        public string GetMessage()
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // null means not connected or no message data, while an empty string means data
            // arrived but held no text messages.
            if (!_mIsConnected())
            {
                return null;
            }

            ExtReceiveMessage[] receivedMessage = null;
            bool bMessageOverFlow = false;
            try
            {
                // Transport errors are only logged; receivedMessage then stays null and the method
                // returns null.
                receivedMessage = MediaDataTransport.GetMessageData(ref bMessageOverFlow);
            }
            catch(Exception ex)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.GetMessage " + ex.Message);
            }

            string strResultMessage = "";

            if (receivedMessage != null)
            {
                // Only TextMessage entries are kept, each followed by CRLF; for example the texts
                // a and b give a, CRLF, b, CRLF.
                for (int i = 0; i < receivedMessage.Length; i++)
                {
                    if (receivedMessage[i].Kind == ExtMessageKind.TextMessage)
                    {
                        // ExtMediaClientはStringメッセージしか送出しない
                        // CSVTextデータであることが望ましいが、拡張性を考慮してCSVである保証はやめる
                        strResultMessage = strResultMessage + (receivedMessage[i].Message) + "\r\n";
                    }
                }

                // The transport's overflow flag adds a marker line so the reader can tell an
                // overflow was reported.
                if (bMessageOverFlow)
                {
                    strResultMessage = strResultMessage + "***MESSAGE OVERFLOW***\r\n";
                }

                return strResultMessage;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// 切断を要求しているかをチェックする
        /// </summary>
        /// <returns></returns>
        public bool IsRequiredDisconnect()
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // データ通信クラスから切断状態かをチェックする
            ExtConnectionStatus status = MediaDataTransport.GetConnectionStatus();

            // Reads the transport status on every call instead of phase, so it works in every
            // phase, including before the handshake finishes.
            switch(status)
            {
                case ExtConnectionStatus.Error:
                    Debug.mWriteComment(Debug.enSpace.Error, "ExtMediaConnection.IsRequiredDisconnect 通信エラーにより切断要求");
                    return true;
                case ExtConnectionStatus.ConnectionEnded:
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// 切断処理を実施する
        /// </summary>
        public void Disconnect()
        {
            // Only asks the transport to end the connection; the object still needs Dispose
            // afterwards.
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // データ通信クラスに対して切断を要求する
            MediaDataTransport.EndConnect();
        }
    }
}
