// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：EXTメディアプロトコルのクライアント
// ExtServerLib.ExtMediaDataServerControl が読み書きする形式で通信する（shared/protocol.md §1-5）
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExtServerLib;
using ExtServerLib.Tools;
using Lorrabex.ExtMediaTools;
using Lorrabex.Tools;

namespace Lorrabex.ExtClient
{
    public class ExtClientControl : IDisposable
    {
        // 接続状態
        private const int iSTATUS_READY = 0;
        private const int iSTATUS_CONNECTING = 1;
        private const int iSTATUS_DISCONNECTED = 8;
        private const int iSTATUS_DISCONNECT_FOR_ENDING = 16;
        private const int iSTATUS_VERSION_MISMATCHED = 32;

        // ヘッダの固定値とバージョン
        private const int iFIXED_CLIENT = 1467504629;
        private const int iFIXED_SERVER = 1467504628;
        private const int iVERSION = 1;
        private const int iDEFAULT_PORT = 7545;
        private const int iRECEIVE_BUFFER_SIZE = 262144;

        // 応答待ち・無通信のタイムアウト(ms)と、無送信時のNoRequest送信間隔(ms)
        private const int iTIMEOUT = 5000;
        private const int iKEEP_ALIVE_INTERVAL = 1000;

        // 要求種別・メディア制御・データ種別・応答種別
        private const int iREQUEST_NO_REQUEST = 0;
        private const int iREQUEST_AUTH = 1;
        private const int iREQUEST_MEDIA_CONTROL = 2;
        private const int iREQUEST_MESSAGE = 3;
        private const int iCONTROL_GET_MEDIA_PARAMETER = 0;
        private const int iCONTROL_START = 1;
        private const int iCONTROL_SHUTDOWN = 3;
        private const int iDATA_MEDIA_PARAMETER = 1;
        private const int iDATA_MEDIA_DATA = 2;
        private const int iDATA_RESPONSE = 3;
        private const int iRESPONSE_OK = 0;
        private const int iRESPONSE_AUTH_REQUIRED = 2;
        private const int iRESPONSE_NOT_SUPPORTED = 3;

        private enum Phase
        {
            WaitFirstResponse,      // 最初のGetMediaParameterの応答待ち
            WaitAuthResponse,       // 認証の応答待ち
            WaitParameterResponse,  // 認証後のGetMediaParameterの応答待ち
            WaitMediaParameter,     // メディアパラメータ待ち
            WaitStartResponse,      // Startの応答待ち
            Ready,                  // メディア受信・メッセージ送信
            WaitShutdownResponse,   // Shutdownの応答待ち
        }

        private IExtCommLog Log;
        private int iMediaMaxSize;
        private int iMessageCharMax;
        private int iMessageNumMax;

        private string strHost;
        private int iPort;
        private string strSourceName;
        private WebCredentialInfo Credential;

        private volatile int iStatus;
        private volatile bool bRequireEnd;
        private volatile bool bForceFinishFlag;
        private Thread threadConnection;

        // 通信スレッドのみが使う
        private ExtTcpConnection Connection;
        private Phase phase;
        private int iSeqNo;
        private string strCurrentMediaName;
        private long diCurrentTimestamp;
        private byte[] CurrentMedia;
        private int iCurrentMediaFilled;
        private long diReceiveCount;

        // 通信スレッドと呼出し側で共有する
        private string[] MediaNames;
        private Queue<KeyValuePair<int, string>> SendMessages;
        private Queue<ExtMediaData> ReceivedMedia;
        private MemoryResourceManager mrLock;

        public ExtClientControl()
        {
            iStatus = iSTATUS_DISCONNECTED;
            SendMessages = new Queue<KeyValuePair<int, string>>();
            ReceivedMedia = new Queue<ExtMediaData>();
            mrLock = new MemoryResourceManager(1);
        }

        public void Dispose()
        {
            mEndConnect();
        }

        public int mPrepare(IExtCommLog InLog, int iInMediaMaxSize, int iInMessageCharMax, int iInMessageNumMax)
        {
            if (iInMediaMaxSize <= 0 || iInMessageCharMax <= 0 || iInMessageNumMax <= 0)
            {
                return 128;
            }
            Log = InLog;
            iMediaMaxSize = iInMediaMaxSize;
            iMessageCharMax = iInMessageCharMax;
            iMessageNumMax = iInMessageNumMax;
            return 0;
        }

        // 接続を開始する（接続はスレッドで行い、すぐに戻る）
        public int mStartConnect(string strServer, string strEncodedSourceName, WebCredentialInfo InCredential)
        {
            if (threadConnection != null || String.IsNullOrEmpty(strServer) || String.IsNullOrEmpty(strEncodedSourceName))
            {
                return 128;
            }
            int iColon = strServer.LastIndexOf(':');
            strHost = strServer;
            iPort = iDEFAULT_PORT;
            if (iColon >= 0)
            {
                strHost = strServer.Substring(0, iColon);
                if (int.TryParse(strServer.Substring(iColon + 1), out iPort) == false)
                {
                    return 128;
                }
            }
            strSourceName = strEncodedSourceName;
            Credential = (InCredential == null) ? null : new WebCredentialInfo(InCredential);
            iStatus = iSTATUS_CONNECTING;
            bRequireEnd = false;
            bForceFinishFlag = false;
            threadConnection = new Thread(_mThread_Connection);
            threadConnection.Name = "Ext Client Connection Thread";
            threadConnection.Start();
            return 0;
        }

        public int mGetConnectionStatus()
        {
            return iStatus;
        }

        public int mGetMediaParams(ref string[] strarrOutMediaNames)
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (MediaNames == null)
                {
                    return 1;
                }
                strarrOutMediaNames = (string[])MediaNames.Clone();
            }
            return 0;
        }

        // メッセージの送信を依頼する（接続済みのときのみ）
        public int mSetMessageData(int iKind, string strMessage)
        {
            if (iStatus != iSTATUS_READY)
            {
                return 1;
            }
            if (strMessage == null || strMessage.Length > iMessageCharMax)
            {
                return 2;
            }
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (SendMessages.Count >= iMessageNumMax)
                {
                    return 2;
                }
                SendMessages.Enqueue(new KeyValuePair<int, string>(iKind, strMessage));
            }
            return 0;
        }

        // 受信したメディアを1つ取得する（0:取得 1:まだ無い その他:切断）
        public int mGetMediaData(ref ExtMediaData OutMediaData)
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (ReceivedMedia.Count > 0)
                {
                    OutMediaData = ReceivedMedia.Dequeue();
                    return 0;
                }
            }
            return (iStatus == iSTATUS_READY) ? 1 : 2;
        }

        public int mReleaseMediaData(ExtMediaData MediaData)
        {
            return 0;
        }

        // 終了を要求する（接続済みならShutdownを送り、応答で16になる）
        public int mRequireEndConnect()
        {
            bRequireEnd = true;
            if (iStatus == iSTATUS_READY)
            {
                iStatus = iSTATUS_DISCONNECTED;
            }
            return 0;
        }

        // 切断する（何度呼んでもよい）
        public int mEndConnect()
        {
            bForceFinishFlag = true;
            Thread Temp = threadConnection;
            if (Temp != null)
            {
                Temp.Join();
            }
            if (iStatus == iSTATUS_READY || iStatus == iSTATUS_CONNECTING)
            {
                iStatus = iSTATUS_DISCONNECTED;
            }
            return 0;
        }

        private void _mOutputLog(LogingSpace Space, string strText)
        {
            if (Log != null)
            {
                Log.mOutputLog(Space, strText);
            }
        }

        // 通信スレッド
        private void _mThread_Connection()
        {
            TcpClient Client = new TcpClient();
            try
            {
                IAsyncResult Result = Client.BeginConnect(strHost, iPort, null, null);
                if (Result.AsyncWaitHandle.WaitOne(iTIMEOUT) == false)
                {
                    throw new TimeoutException("接続がタイムアウトしました");
                }
                Client.EndConnect(Result);
            }
            catch (Exception ex)
            {
                Client.Close();
                _mOutputLog(LogingSpace.enLocalError, "サーバーに接続できませんでした。" + ex.Message);
                iStatus = iSTATUS_DISCONNECTED;
                return;
            }

            Connection = new ExtTcpConnection();
            Connection.mPrepare("Ext Client", null);
            try
            {
                if (Connection.mSetConnection(Client) == 0)
                {
                    iSeqNo = 0;
                    phase = Phase.WaitFirstResponse;
                    _mSendPacket(iREQUEST_MEDIA_CONTROL, WebBitConvert.mGetBytes(iCONTROL_GET_MEDIA_PARAMETER));
                    _mCommunicationLoop();
                }
            }
            catch (Exception ex)
            {
                _mOutputLog(LogingSpace.enLocalError, "通信が切断されました。" + ex.Message);
            }
            if (iStatus != iSTATUS_DISCONNECT_FOR_ENDING && iStatus != iSTATUS_VERSION_MISMATCHED)
            {
                iStatus = iSTATUS_DISCONNECTED;
            }
            Connection.Dispose();
            Connection = null;
        }

        // パケットの送受信を行う（終了・切断で戻る、異常は例外）
        private void _mCommunicationLoop()
        {
            byte[] Buffer = new byte[iRECEIVE_BUFFER_SIZE];
            StopWatchN swReceive = new StopWatchN();
            StopWatchN swKeepAlive = new StopWatchN();
            swReceive.mStart();
            swKeepAlive.mStart();
            while (bForceFinishFlag == false)
            {
                if (phase == Phase.Ready)
                {
                    if (bRequireEnd)
                    {
                        _mSendPacket(iREQUEST_MEDIA_CONTROL, WebBitConvert.mGetBytes(iCONTROL_SHUTDOWN));
                        phase = Phase.WaitShutdownResponse;
                    }
                    else
                    {
                        if (_mSendMessages())
                        {
                            swKeepAlive.mStart();
                        }
                        if (swKeepAlive.mGetTime() > iKEEP_ALIVE_INTERVAL)
                        {
                            _mSendPacket(iREQUEST_NO_REQUEST, new byte[0]);
                            swKeepAlive.mStart();
                        }
                    }
                }
                else if (bRequireEnd && phase != Phase.WaitShutdownResponse)
                {
                    // 接続前に終了を要求された
                    iStatus = iSTATUS_DISCONNECT_FOR_ENDING;
                    return;
                }

                int iSize = 0;
                Connection.mGetReceivedData(Buffer, ref iSize);
                if (iSize >= 8)
                {
                    int iPacketSize = WebBitConvert.mToInt32(Buffer, 4);
                    if (WebBitConvert.mToInt32(Buffer, 0) != iFIXED_SERVER || iPacketSize < 24 || iPacketSize > Buffer.Length)
                    {
                        throw new InvalidOperationException("受信データの形式が正しくありません");
                    }
                    if (iSize >= iPacketSize)
                    {
                        bool bContinue = _mProcessPacket(Buffer, iPacketSize);
                        Connection.mAcceptGetReceivedData(iPacketSize);
                        swReceive.mStart();
                        if (bContinue == false)
                        {
                            return;
                        }
                        continue;
                    }
                }
                if (swReceive.mGetTime() > iTIMEOUT)
                {
                    throw new TimeoutException("サーバーからの受信がタイムアウトしました");
                }
                Thread.Sleep(1);
            }
        }

        // 依頼されたメッセージを送る（送った場合true）
        private bool _mSendMessages()
        {
            bool bSent = false;
            while (true)
            {
                KeyValuePair<int, string> Message;
                using (new MemoryResourceAutoLock(mrLock))
                {
                    if (SendMessages.Count == 0)
                    {
                        return bSent;
                    }
                    Message = SendMessages.Dequeue();
                }
                byte[] Text = Encoding.UTF8.GetBytes(Message.Value);
                var Body = new List<byte>();
                Body.AddRange(WebBitConvert.mGetBytes(Message.Key));
                Body.AddRange(WebBitConvert.mGetBytes(Text.Length));
                Body.AddRange(Text);
                _mSendPacket(iREQUEST_MESSAGE, Body.ToArray());
                bSent = true;
            }
        }

        // ヘッダを付けて送信する
        private void _mSendPacket(int iRequestKind, byte[] Body)
        {
            iSeqNo = (iSeqNo >= 10000) ? 1 : iSeqNo + 1;
            byte[] Source = Encoding.UTF8.GetBytes(strSourceName);
            var Packet = new List<byte>();
            Packet.AddRange(WebBitConvert.mGetBytes(iFIXED_CLIENT));
            Packet.AddRange(WebBitConvert.mGetBytes(24 + Source.Length + Body.Length));
            Packet.AddRange(WebBitConvert.mGetBytes(iVERSION));
            Packet.AddRange(WebBitConvert.mGetBytes(iSeqNo));
            Packet.AddRange(WebBitConvert.mGetBytes(Source.Length));
            Packet.AddRange(Source);
            Packet.AddRange(WebBitConvert.mGetBytes(iRequestKind));
            Packet.AddRange(Body);
            byte[] Data = Packet.ToArray();
            if (Connection.mSendData(Data, 0, Data.Length) != 0)
            {
                throw new InvalidOperationException("送信できませんでした");
            }
        }

        // 受信したパケットを1つ処理する（通信を続ける場合true）
        private bool _mProcessPacket(byte[] Packet, int iPacketSize)
        {
            if (WebBitConvert.mToInt32(Packet, 8) != iVERSION)
            {
                _mOutputLog(LogingSpace.enLocalError, "サーバーのバージョンが異なります");
                iStatus = iSTATUS_VERSION_MISMATCHED;
                return false;
            }
            int iSourceLength = WebBitConvert.mToInt32(Packet, 16);
            if (iSourceLength < 0 || 24 + iSourceLength > iPacketSize)
            {
                throw new InvalidOperationException("受信データの形式が正しくありません");
            }
            int iIndex = 24 + iSourceLength;
            switch (WebBitConvert.mToInt32(Packet, 20 + iSourceLength))
            {
                case iDATA_RESPONSE:
                    return _mProcessResponse(Packet, iIndex, iPacketSize);
                case iDATA_MEDIA_PARAMETER:
                    _mProcessMediaParameter(Packet, iIndex, iPacketSize);
                    return true;
                case iDATA_MEDIA_DATA:
                    _mProcessMediaData(Packet, iIndex, iPacketSize);
                    return true;
                default:
                    return true;
            }
        }

        private static int _mReadInt32(byte[] Packet, ref int iIndex, int iEnd)
        {
            if (iIndex + 4 > iEnd)
            {
                throw new InvalidOperationException("受信データの形式が正しくありません");
            }
            int iValue = WebBitConvert.mToInt32(Packet, iIndex);
            iIndex += 4;
            return iValue;
        }

        private static string _mReadString(byte[] Packet, ref int iIndex, int iEnd)
        {
            int iLength = _mReadInt32(Packet, ref iIndex, iEnd);
            if (iLength < 0 || iIndex + iLength > iEnd)
            {
                throw new InvalidOperationException("受信データの形式が正しくありません");
            }
            string strValue = Encoding.UTF8.GetString(Packet, iIndex, iLength);
            iIndex += iLength;
            return strValue;
        }

        private bool _mProcessResponse(byte[] Packet, int iIndex, int iEnd)
        {
            int iResponseKind = _mReadInt32(Packet, ref iIndex, iEnd);
            _mReadInt32(Packet, ref iIndex, iEnd);
            if (iResponseKind == iRESPONSE_NOT_SUPPORTED)
            {
                _mOutputLog(LogingSpace.enLocalError, "サーバーがこのバージョンに対応していません");
                iStatus = iSTATUS_VERSION_MISMATCHED;
                return false;
            }
            if (iResponseKind == iRESPONSE_AUTH_REQUIRED && phase == Phase.WaitFirstResponse)
            {
                string strNonce = _mReadString(Packet, ref iIndex, iEnd);
                string strRealm = _mReadString(Packet, ref iIndex, iEnd);
                if (Credential == null)
                {
                    throw new InvalidOperationException("認証情報がありません");
                }
                _mSendAuth(strNonce, strRealm);
                phase = Phase.WaitAuthResponse;
                return true;
            }
            if (iResponseKind != iRESPONSE_OK)
            {
                string strMessage = (iIndex < iEnd) ? _mReadString(Packet, ref iIndex, iEnd) : "";
                throw new InvalidOperationException("サーバーが要求を受け付けませんでした。" + strMessage);
            }
            switch (phase)
            {
                case Phase.WaitFirstResponse:
                case Phase.WaitParameterResponse:
                    phase = Phase.WaitMediaParameter;
                    break;
                case Phase.WaitAuthResponse:
                    _mSendPacket(iREQUEST_MEDIA_CONTROL, WebBitConvert.mGetBytes(iCONTROL_GET_MEDIA_PARAMETER));
                    phase = Phase.WaitParameterResponse;
                    break;
                case Phase.WaitStartResponse:
                    phase = Phase.Ready;
                    iStatus = bRequireEnd ? iSTATUS_DISCONNECTED : iSTATUS_READY;
                    break;
                case Phase.WaitShutdownResponse:
                    iStatus = iSTATUS_DISCONNECT_FOR_ENDING;
                    return false;
            }
            return true;
        }

        // 認証：response = H(H(user:realm:secret):nonce:cnonce:H(source name))
        private void _mSendAuth(string strNonce, string strRealm)
        {
            string strA1 = _mGetHash(Credential.strCredUserName + ":" + strRealm + ":" + Credential.strCredSecret);
            string strA2 = _mGetHash(strSourceName);
            string strCnonce = MP.mGetRandomStringForCrypto("", 16);
            string strResponse = _mGetHash(strA1 + ":" + strNonce + ":" + strCnonce + ":" + strA2);
            byte[] Cnonce = Encoding.UTF8.GetBytes(strCnonce);
            byte[] Response = Encoding.UTF8.GetBytes(strResponse);
            var Body = new List<byte>();
            Body.AddRange(WebBitConvert.mGetBytes(Cnonce.Length));
            Body.AddRange(Cnonce);
            Body.AddRange(WebBitConvert.mGetBytes(Response.Length));
            Body.AddRange(Response);
            _mSendPacket(iREQUEST_AUTH, Body.ToArray());
        }

        private static string _mGetHash(string strText)
        {
            return MP.mGetDataHashMD5HexString(Encoding.UTF8.GetBytes(strText));
        }

        private void _mProcessMediaParameter(byte[] Packet, int iIndex, int iEnd)
        {
            if (phase != Phase.WaitMediaParameter)
            {
                throw new InvalidOperationException("メディアパラメータを受信できる状態ではありません");
            }
            string[] Names = new string[Math.Max(0, _mReadInt32(Packet, ref iIndex, iEnd))];
            for (int i = 0; i < Names.Length; i++)
            {
                Names[i] = _mReadString(Packet, ref iIndex, iEnd);
            }
            using (new MemoryResourceAutoLock(mrLock))
            {
                MediaNames = Names;
            }
            _mSendPacket(iREQUEST_MEDIA_CONTROL, WebBitConvert.mGetBytes(iCONTROL_START));
            phase = Phase.WaitStartResponse;
        }

        // メディアの断片：名前, 全体サイズ, タイムスタンプ(int64), 断片長, 断片
        private void _mProcessMediaData(byte[] Packet, int iIndex, int iEnd)
        {
            string strName = _mReadString(Packet, ref iIndex, iEnd);
            int iTotalSize = _mReadInt32(Packet, ref iIndex, iEnd);
            if (iIndex + 8 > iEnd)
            {
                throw new InvalidOperationException("受信データの形式が正しくありません");
            }
            long diTimestamp = WebBitConvert.mToInt64(Packet, iIndex);
            iIndex += 8;
            int iFragmentSize = _mReadInt32(Packet, ref iIndex, iEnd);
            if (iTotalSize < 0 || iTotalSize > iMediaMaxSize || iFragmentSize < 0 || iIndex + iFragmentSize > iEnd)
            {
                throw new InvalidOperationException("メディアのサイズが正しくありません");
            }
            if (CurrentMedia == null)
            {
                strCurrentMediaName = strName;
                diCurrentTimestamp = diTimestamp;
                CurrentMedia = new byte[iTotalSize];
                iCurrentMediaFilled = 0;
            }
            else if (strName != strCurrentMediaName || diTimestamp != diCurrentTimestamp || iTotalSize != CurrentMedia.Length)
            {
                throw new InvalidOperationException("メディアの断片の順序が正しくありません");
            }
            if (iCurrentMediaFilled + iFragmentSize > CurrentMedia.Length)
            {
                throw new InvalidOperationException("メディアのサイズが正しくありません");
            }
            Array.Copy(Packet, iIndex, CurrentMedia, iCurrentMediaFilled, iFragmentSize);
            iCurrentMediaFilled += iFragmentSize;
            if (iCurrentMediaFilled == CurrentMedia.Length)
            {
                diReceiveCount++;
                using (new MemoryResourceAutoLock(mrLock))
                {
                    ReceivedMedia.Enqueue(new ExtMediaData(strCurrentMediaName, diCurrentTimestamp, CurrentMedia, diReceiveCount));
                }
                CurrentMedia = null;
            }
        }
    }
}
