/*
 * Drives one accepted client connection through a short negotiation for a test server. It waits
 * for the client's source name, then either answers with realm, authentication and media names
 * when the name matches, or rejects the source. It then waits until the transport reports it is
 * ready for data. The owner calls mControlLoop repeatedly to advance the phase, and mSetMediaData
 * and mGetMessage only act once the phase is Connected. Methods report through small integer codes
 * instead of exceptions, except the constructor, which rethrows. Callers run mEnd and then Dispose
 * to close the connection and release the transport.
 */
using System;
using ExtServerLib.Log;
using ExtServerLib.Tools;

namespace ExtServerLib
{
    internal class ExtMediaTransportTest : IDisposable
    {
        /// <summary>
        /// Negotiation steps in the order mControlLoop moves through them; NothingToDo is a dead
        /// end, reached only after the source name is rejected.
        /// </summary>
        private enum Phase
        {
            WaitGetParameter = 0,
            WaitConnection,
            Connected,
            NothingToDo,
        };

        private string strSourceName;
        private string strRealm;
        private ExtAuthParameter[] AuthParameters;
        private string[] MediaNames;

        private Phase phase;

        /// <summary>
        /// Created in the constructor and cleared only by Dispose, so every other method assumes an
        /// undisposed instance.
        /// </summary>
        private ExtMediaDataServerControl MediaDataTransport;

        private IServerCommLog Log;

        private bool bDisposed;

        public ExtMediaTransportTest(
            ExtTcpConnection connection, int mediaDataStockCount, int messageCharacterCount,
            IServerCommLog log, string sourceName, string realm,
            ExtAuthParameter[] authParameters, string[] mediaNames)
        {
            Log = log;

            strSourceName = sourceName;
            strRealm = realm;
            AuthParameters = authParameters;
            MediaNames = mediaNames;

            phase = Phase.WaitGetParameter;

            try
            {
                MediaDataTransport = new ExtMediaDataServerControl(
                    connection, mediaDataStockCount, messageCharacterCount, log);
            }
            catch (Exception e)
            {
                // The failure is logged and rethrown, so the caller must release the connection
                // itself and never receives a half-built instance.
                _mSetLogMessage(LogingSpace.ERR, "ExtMediaTransportTest.ExtMediaTransportTest error -> " + e.Message);
                throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
                return;

            if ((bDisposing) && (MediaDataTransport != null))
            {
                // Dispose does not end the connection, which is why callers run mEnd first.
                MediaDataTransport.Dispose();
                MediaDataTransport = null;
            }

            bDisposed = true;
        }

        /// <summary>
        /// Adds a fixed prefix to each message and drops it silently when no log was supplied; the
        /// result is always 0.
        /// </summary>
        private int _mSetLogMessage(LogingSpace Space, string strMessage)
        {
            if (Log != null)
            {
                Log.mOutputLog(Space, "テスト送受信：" + strMessage);
            }
            return (0);
        }

        /// <summary>
        /// Returns 0 when the transport accepted the data, 1 when it refused it or threw, and 2
        /// before negotiation reaches Connected.
        /// </summary>
        public int mSetMediaData(ExtSendMediaData mediaData)
        {
            if (phase != Phase.Connected)
            {
                return (2);
            }

            bool ret = false;
            try
            {
                ret = MediaDataTransport.SetMediaData(mediaData);
            }
            catch (Exception e)
            {
                _mSetLogMessage(LogingSpace.WARN, "ExtMediaTransportTest.mSetMediaData " + e.Message);
            }
            if (ret)
            {
                return (0);
            }
            return (1);
        }

        /// <summary>
        /// Appends to the caller's string rather than replacing it, one line per message such as
        /// "[0:Kind]=text" numbered from 0, plus a marker line on overflow. Returns 0 whenever an
        /// array came back, even an empty one, 1 after clearing the string when none did or the
        /// call threw, and 2 before Connected.
        /// </summary>
        public int mGetMessage(ref string messages)
        {
            if (phase != Phase.Connected)
            {
                return (2);
            }

            ExtReceiveMessage[] mReceivedMessage = null;
            bool bMessageOverflow = false;
            try
            {
                mReceivedMessage = MediaDataTransport.GetMessageData(ref bMessageOverflow);
            }
            catch (Exception e)
            {
                _mSetLogMessage(LogingSpace.WARN, "ExtMediaTransportTest.mGetMessage " + e.Message);
            }
            if (mReceivedMessage != null)
            {
                for (int cnt = 0; cnt < mReceivedMessage.Length; cnt++)
                {
                    messages = messages + "[" + cnt + ":" + mReceivedMessage[cnt].Kind + "]=" + mReceivedMessage[cnt].Message + "\r\n";
                }
                if (bMessageOverflow)
                {
                    messages = messages + "***MESSAGE OVERFLOW***\r\n";
                }
                return (0);
            }
            messages = "";
            return (1);
        }

        /// <summary>
        /// Returns 1 when the connection failed or ended or a negotiation step threw, meaning the
        /// caller should end and drop this instance; 0 once Connected; 4 after the source was
        /// rejected; 2 while still waiting.
        /// </summary>
        public int mControlLoop()
        {
            // ****************************
            // 切断が必用かどうか；「要求」か「エラーによる切断」
            // ****************************
            ExtConnectionStatus eStatus = MediaDataTransport.GetConnectionStatus();
            // Status checks run before the phase switch, so a broken or finished connection yields
            // 1 in every phase, NothingToDo included.
            if (eStatus == ExtConnectionStatus.Error)
            {
                _mSetLogMessage(LogingSpace.WARN, "ExtMediaTransportTest.mControlLoop 通信エラーにより切断要求");
                return (1);
            }
            if (eStatus == ExtConnectionStatus.ConnectionEnded)
            {
                return (1);
            }

            // ****************************
            // 各ネゴシエーションフェーズでのステータスチェック
            // ****************************
            switch (phase)
            {
                case Phase.WaitGetParameter:
                    if (eStatus == ExtConnectionStatus.SourceNameReceived)
                    {
                        if (strSourceName == MediaDataTransport.GetSourceName())
                        {
                            // 認証情報を設定する必用があるか
                            bool bNeedNotSetToAuthParameter = false;
                            // A null parameter array tells the transport that no authentication is
                            // to be set.
                            if (AuthParameters == null)
                            {
                                bNeedNotSetToAuthParameter = true;
                            }

                            try
                            {
                                MediaDataTransport.SetInitialMediaParameter(strRealm, AuthParameters, bNeedNotSetToAuthParameter, MediaNames);
                            }
                            catch (Exception e)
                            {
                                _mSetLogMessage(LogingSpace.WARN, "ExtMediaTransportTest.mControlLoop " + e.Message);
                                return (1);
                            }

                            phase = Phase.WaitConnection;
                        }
                        else
                        {
                            _mSetLogMessage(LogingSpace.WARN, "ExtMediaTransportTest.mControlLoop SourceName is wrong. ->" + MediaDataTransport.GetSourceName());
                            try
                            {
                                MediaDataTransport.SetSourceNotAvailable();
                            }
                            catch (Exception e)
                            {
                                _mSetLogMessage(LogingSpace.WARN, "ExtMediaTransportTest.mControlLoop " + e.Message);
                                return (1);
                            }

                            // The instance is not ended here; the caller keeps getting 4 until the
                            // status turns to error or ended.
                            phase = Phase.NothingToDo;
                        }
                    }
                    break;

                case Phase.WaitConnection:
                    if (eStatus == ExtConnectionStatus.ReadyToSendData)
                    {
                        phase = Phase.Connected;
                    }
                    break;

                case Phase.Connected:
                    return (0);

                case Phase.NothingToDo:
                    return (4);

                default:
                    return (1);
            }

            // Reached after either waiting step whether or not the phase advanced, so the
            // Connected code 0 first appears on the following call.
            return (2);
        }

        /// <summary>
        /// Must run before Dispose, because Dispose clears the transport used here.
        /// </summary>
        public int mEnd()
        {
            MediaDataTransport.EndConnect();
            return (0);
        }
    }
}
