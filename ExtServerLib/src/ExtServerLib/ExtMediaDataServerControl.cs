using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using ExtServerLib.Log;
using ExtServerLib.Tools;


namespace ExtServerLib
{
	/// <summary>
	/// EXTメディアデータサーバー制御クラスの実装クラスです。
	/// </summary>
	public class ExtMediaDataServerControl : IDisposable
	{
		//
		// Types
		//

		/// <summary>
		/// 通信リクエスト種類です。
		/// </summary>
		private enum CommunicationRequest
		{
			/// <summary>
			/// なし
			/// </summary>
			NoRequest = 0,
			/// <summary>
			/// 認証
			/// </summary>
			Auth = 1,
			/// <summary>
			/// 処理制御
			/// </summary>
			MediaControl = 2,
			/// <summary>
			/// メッセージ
			/// </summary>
			Messsage = 3,
		};

		/// <summary>
		/// 通信レスポンス種類です。
		/// </summary>
		private enum CommunicationResponse
		{
			/// <summary>
			/// OK
			/// </summary>
			OK = 0,
			/// <summary>
			/// Failure
			/// </summary>
			Failure = 1,
			/// <summary>
			/// 認証要求
			/// </summary>
			AuthRequired = 2,
			/// <summary>
			/// 非対応リクエスト
			/// </summary>
			NotSupported = 3,
		};

		/// <summary>
		/// 通信メディアコントロール種類です。
		/// </summary>
		private enum CommunicationMediaControl
		{
			/// <summary>
			/// メディアパラメータを取得です。
			/// </summary>
			GetMediaParameter = 0,
			/// <summary>
			/// 開始を通知です。
			/// </summary>
			Start = 1,
			/// <summary>
			/// 終了を通知です。
			/// </summary>
			Shutdown = 3
		};

		/// <summary>
		/// 通信データ種類です。
		/// </summary>
		private enum CommunicationDataKind
		{
			/// <summary>
			/// Nothing
			/// </summary>
			Nothing = 0,
			/// <summary>
			/// MediaParameter
			/// </summary>
			MediaParameter = 1,
			/// <summary>
			/// MediaData
			/// </summary>
			MediaData = 2,
			/// <summary>
			/// Response
			/// </summary>
			Response = 3
		}


		/// <summary>
		/// 送信コマンド状態種類です。
		/// </summary>
		private enum SendCommState
		{
			/// <summary>
			/// GetMediaParameter を受信？
			/// </summary>
			Wait_GetMediaParameter_First,
			/// <summary>
			/// ソース名取得済み，初期メディアパラメータ設定待ち。
			/// </summary>
			SourceWait_SettingInitialMediaParam,
			/// <summary>
			/// MediaParameter を作成
			/// </summary>
			CreateMediaParameter,
			/// <summary>
			/// MediaParameter を送信
			/// </summary>
			SendMediaParameter,
			/// <summary>
			/// GetMediaParameter を受信?
			/// </summary>
			Wait_GetMediaParameter_Second,
			/// <summary>
			/// Start を受信？
			/// </summary>
			Wait_Start,
			/// <summary>
			/// SendMediaData への移行の初期化
			/// </summary>
			StartSendMediaData,
			/// <summary>
			/// メディアデータ送信中
			/// </summary>
			SendMediaData,
			/// <summary>
			/// データを待っているという意味のNothingを送信
			/// </summary>
			SendNothing,
			/// <summary>
			/// クライアントからシャットダウン命令があったか，こちらから制御でクライアントにシャットダウン命令をだして終了するなど
			/// </summary>
			Shutdowned,
			/// <summary>
			/// エラーが発生したため終了します
			/// </summary>
			Error,
			/// <summary>
			/// エラーは発生していないが，全ての処理が終了したか，クライアントとの接続が切れた
			/// </summary>
			End,
			/// <summary>
			/// エラー発生で終了
			/// </summary>
			FatalError,
			/// <summary>
			/// 認証を待っている。
			/// </summary>
			Wait_Auth,
			/// <summary>
			/// クライアントのリクエストに対するレスポンスの送信
			/// </summary>
			SendResponse,
		}



		//
		// Constants
		//

		/// <summary>
		/// 対応通信リクエストバージョン
		/// </summary>
		const int iDEFINED_REQUEST_VERSION = 1;

		/// <summary>
		/// GetMediaParameter受信待ちのタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_WAIT_RECEIVE_GETMEDIAPARAMETER = 5000;
		/// <summary>
		/// Auth受信待ちのタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_WAIT_RECEIVE_GETAUTH = 5000;
		/// <summary>
		/// MediaParameter送信のタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_WAIT_RECEIVE_SENDMEDIAPARAMETER = 5000;
		/// <summary>
		/// Start受信待ちのタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_WAIT_RECEIVE_GETSTART = 5000;
		/// <summary>
		/// メディアデータ送信中の受信待ちタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_WAIT_RECEIVE_SENDMEDIADATA = 5000;
		/// <summary>
		/// 送信データがない状態が続いた時にNothingを送信するまでの時間（ミリ秒）です。
		/// </summary>
		const int iNO_SEND_TIMEOUT = 1000;
		/// <summary>
		/// 送信バッファが空になるのを待つタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_WAIT_FLUSH_SENDBUFFER = 5000;
		/// <summary>
		/// エラー時に残りのデータを送信するタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_ERROR_WAIT_SEND_REMAINING_DATA = 5000;
		/// <summary>
		/// レスポンス送信のタイムアウト（ミリ秒）です。
		/// </summary>
		const int iTIMEOUT_SEND_RESPONSE_DATA = 5000;


		/// <summary>
		/// 変数が格納できる通信データの最大サイズです。
		/// WARRING:この値が変更された時は，mSetInitialMediaParameterメソッドにコールする箇所があるので，その実装を確認してください。
		/// </summary>
		static class CommServerDataSizes
		{
			/// <summary>
			/// 変数が格納できる通信データの最大サイズです。
			/// WARRING:この値が変更された時は，mSetInitialMediaParameterメソッドにコールする箇所があるので，その実装を確認してください。
			/// </summary>
			public const int iMAX_SIZE_OF_ALL = 1024 * 128;

			/// <summary>
			/// ソース名の最大サイズです。
			/// </summary>
			public const int iSOURCENAME_MAX_SIZE = 1024 * 2;
			/// <summary>
			/// メディア名の最大数です。
			/// </summary>
			public const int iMAX_MEDIANAME_NUM = 16;
			/// <summary>
			/// メディア名の最大サイズです。
			/// </summary>
			public const int iMAX_MEDIANAME_SIZE = 1024;


			/// <summary>
			/// メディアデータの最大サイズです。
			/// WARRING:この値が変更された時は，mSetInitialMediaParameterメソッドにコールする箇所があるので，その実装を確認してください。
			/// </summary>
			public const int iMAX_MEDIA_SIZE = 1024 * 1024 * 200;
			/// <summary>
			/// メディアデータフラグメントの最大サイズです。
			/// </summary>
			public const int iMAX_MEDIA_FRAGMENT_SIZE = 1024 * 64;


			/// <summary>
			/// メッセージテキストの最大サイズです。
			/// </summary>
			public const int iRESPONSE_MESSAGE_MAX_SIZE = 1024 * 8;
			/// <summary>
			/// サポートバージョンの最大サイズです。
			/// </summary>
			public const int iRESPONSE_SUPPORTEDVERSION_MAX_SIZE = 1024 * 8;

		
			/// <summary>
			/// nonceの最大サイズです。
			/// </summary>
			public const int iAUTH_NONCE_MAX_SIZE = 512;
			/// <summary>
			/// realmの最大サイズです。
			/// </summary>
			public const int iAUTH_REALM_MAX_SIZE = 1024 * 8;
		}

		/// <summary>
		/// クライアント側の通信データサイズ制限
		/// WARRING: 不等式（CommServerDataSizes.iMAX_SIZE_OF_ALL >= CommClientDataSizes.iALLOFSIZE_MAX_SIZE）を保ってください。
		/// </summary>
		static class CommClientDataSizes
		{
			/// <summary>
			/// データ全体の最大サイズです。
			/// </summary>
			public const int iALLOFSIZE_MAX_SIZE = 1024 * 16;

			/// <summary>
			/// ソース名の最大サイズです。
			/// </summary>
			public const int iSOURCENAME_MAX_SIZE = 1024 * 2;

			/// <summary>
			/// メッセージテキストの最大サイズです。
			/// </summary>
			public const int iMESSAGE_TEXT_MAX_SIZE = 1024 * 8;

			/// <summary>
			/// 認証クライアントnonceの最大サイズです。
			/// </summary>
			public const int iAUTH_CNONCE_MAX_SIZE = 512;

			/// <summary>
			/// 認証レスポンスの最大サイズです。
			/// </summary>
			public const int iAUTH_RESPONSE_MAX_SIZE = 512;
		}


		//
		// Members
		//

		/// <summary>
		/// サーバー一通信データです。
		/// </summary>
		ExtTcpConnection Connection;

		/// <summary>
		/// ログです。
		/// </summary>
		IServerCommLog Log;




		/// <summary>
		/// ソース名取得完了フラグです。
		/// </summary>
		bool bSourceNameAcquired;
		/// <summary>
		/// 取得したソース名です。
		/// </summary>
		string strAcquiredSourceName;

		/// <summary>
		/// 認証管理クラスです。
		/// </summary>
		AuthManager amAuthMan;


		/// <summary>
		/// 受け付けるメディア名です。configで設定されたものです。nullならどのメディアでも受け付ける。
		/// </summary>
		string[] MediaNames;
		/// <summary>
		/// ソースが利用できないフラグです。
		/// </summary>
		bool bIsSourceNotAvailable;
		/// <summary>
		/// 初期化済みフラグです。
		/// </summary>
		bool bSetInitialMediaParams;
		/// <summary>
		/// SetMediaDataを呼んで送信データをセットする準備が完了したかのフラグです。
		/// </summary>
		bool bReadyToSetSendingData;
		/// <summary>
		/// 送信準備完了フラグです。
		/// </summary>
		bool bReadyToSendData;
		/// <summary>
		/// エラー発生フラグです。
		/// </summary>
		bool bError;
		/// <summary>
		/// 受信終了フラグです。
		/// </summary>
		bool bConnectionEnded;

		/// <summary>
		/// 送信メディアデータリストの実装です。
		/// </summary>
		SendingMediaDataList SMediaData;

		/// <summary>
		/// 受信メッセージリストの実装です。
		/// </summary>
		ReceivedMessageList RMessageData;

		/// <summary>
		/// データロックです。
		/// </summary>
		MemoryResourceManager mrDataLock;

		/// <summary>
		/// 通信制御スレッドです。
		/// </summary>
		Thread threadConnectionControl;
		/// <summary>
		/// 参照カウント制限越え対策の強制終了フラグ。
		/// </summary>
		bool bForceFinishFlag;

		/// <summary>
		/// Disposedフラグです。
		/// </summary>
		private bool bDisposed;



		/// <summary>
		/// 制限値定数：メディアフラグメント最大サイズ
		/// </summary>
		int iMAX_MEDIADATA_FRAGMENT_SIZE = 1024 * 64;
		/// <summary>
		/// 制限値定数：メディア格納数最大値
		/// </summary>
		int iMAX_MEDIADATA_STOCK_COUNT = 100;
		/// <summary>
		/// 制限値定数：メッセージ文字数最大値
		/// </summary>
		int iMAX_MESSAGE_CHARACTER_COUNT = 100000;


		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="connection">TCP通信接続</param>
		/// <param name="mediaDataStockCount">メディアデータストック数の最大値</param>
		/// <param name="messageCharacterCount">メッセージキューで格納できる最大文字数</param>
		/// <param name="log">ログクラスのインスタンス</param>
		public ExtMediaDataServerControl(ExtTcpConnection connection, int mediaDataStockCount, int messageCharacterCount, IServerCommLog log)
		{
			// Every argument is validated before any field is set or the thread is started, so a
			// constructor that throws never leaves a running session thread behind. The stock
			// count must lie in 1..100 and the message character budget in 1..100000. For example,
			// mediaDataStockCount 0 or 101 throws ArgumentOutOfRangeException.
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (mediaDataStockCount < 1 || iMAX_MEDIADATA_STOCK_COUNT < mediaDataStockCount)
			{
				throw new ArgumentOutOfRangeException("mediaDataStockCount", "範囲は1から" + iMAX_MEDIADATA_STOCK_COUNT.ToString() + "までの範囲です");
			}
			if (messageCharacterCount < 1 || iMAX_MESSAGE_CHARACTER_COUNT < messageCharacterCount)
			{
				throw new ArgumentOutOfRangeException("messageCharacterCount", "範囲は1から" + iMAX_MESSAGE_CHARACTER_COUNT.ToString() + "までの範囲です");
			}




			// The connection is used for all I/O and for logging. _mSetLogMessage writes through
			// Connection.mSetLogMessage and skips logging once Dispose has cleared this field.
			this.Connection = connection;
			this.Log = log;


			// The source name stays empty until the first accepted GetMediaParameter. Until then
			// GetSourceName returns null, and log lines carry no source suffix.
			bSourceNameAcquired = false;
			strAcquiredSourceName = "";


			// The auth manager is created only by SetInitialMediaParameter. That method throws if
			// one already exists, so it is built at most once per session.
			amAuthMan = null;

			// These flags are written by the session thread or by the host's setup calls, and
			// GetConnectionStatus reads them in a fixed priority order to report progress.
			MediaNames = null;
			bIsSourceNotAvailable = false;
			bSetInitialMediaParams = false;
			bReadyToSetSendingData = false;
			bReadyToSendData = false;
			bError = false;
			bConnectionEnded = false; 



			// The outgoing media queue holds at most mediaDataStockCount entries. Each entry is
			// cut into fragments of at most 64 KiB (iMAX_MEDIADATA_FRAGMENT_SIZE).
			SMediaData = new SendingMediaDataList();
			SMediaData.mPrepare(mediaDataStockCount, this.iMAX_MEDIADATA_FRAGMENT_SIZE);


			// Client messages are admitted only while their total UTF-16 character count stays
			// within messageCharacterCount. Messages beyond that budget are dropped and flagged as
			// an overflow.
			RMessageData = new ReceivedMessageList();
			RMessageData.mPrepare(messageCharacterCount);



			mrDataLock = new MemoryResourceManager(1);

			// The thread is started last so that every field it reads already holds its initial
			// value. bForceFinishFlag is the loop's exit condition and is set by EndConnect.
			bForceFinishFlag = false;
			this.threadConnectionControl = new Thread(this._mConnectionControlLoop);
			this.threadConnectionControl.Name = "EXT Media Data Server Control Thread";
			this.threadConnectionControl.Start();
		}


		/// <summary>
		/// Disposeメソッドです。
		/// </summary>
		public void Dispose()
		{
			// Dispose(true) joins the session thread through EndConnect and releases the queues.
			// It is safe to call more than once.
			Dispose(true);
		}

		/// <summary>
		/// Disposeメソッドの実体です。
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			// The early return is needed because EndConnect throws ObjectDisposedException once
			// bDisposed is set. A second Dispose must therefore stop here.
			if (bDisposed)
			{
				return;
			}
			if (bDisposing)
			{
				// The session thread must be stopped and joined before the queues it uses are
				// disposed. Otherwise the thread could touch a disposed list.
				EndConnect();

				// The queues are released only after the join, when no other thread can reach
				// them.
				RMessageData.Dispose();
				RMessageData = null;
				SMediaData.Dispose();
				SMediaData = null;
				if (amAuthMan != null)
				{
					amAuthMan.Dispose();
					amAuthMan = null;
				}
				MediaNames = null;
				mrDataLock = null;
				this.Log = null;
				this.Connection = null;
			}

			// Once this flag is set, every public method throws ObjectDisposedException.
			bDisposed = true;
		}


		/// <summary>
		/// 通信エラーにします。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mSetCommunicationError()
		{
			// bError has the highest priority in GetConnectionStatus, so the host sees Error even
			// if bConnectionEnded is also set.
			bError = true;

			return 0;
		}

		/// <summary>
		/// ログ出力です。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mSetLogMessage(LogingSpace Space, string strMessage)
		{
			// Connection is null after Dispose, so logging silently does nothing then. Once a
			// source name is known it is appended, e.g. "…(ソース名:cam1)" for a source named cam1.
			if (Connection != null)
			{
				string strDummy = strMessage;
				if (strAcquiredSourceName != "")
				{
					strDummy = strMessage + "(ソース名:" + strAcquiredSourceName + ")";
				}

				Connection.mSetLogMessage(Space, strDummy);
			}

			return 0;
		}

		/// <summary>
		/// 正常系レスポンスの作成をするヘルパーメソッドです。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mCreateData_Response_OK(byte[] SendingTempData, DataCreator DataCre, string strMessage, Int32 iResponseSeqNo, ref Int32 iSendingDataLength)
		{
			// A response is built in two steps. First the payload is made: a 4-byte length
			// followed by the UTF-8 message. Then mCreateResponseData wraps it in a header with
			// response kind OK and the echoed client sequence number. The out length changes only
			// on success.
			byte[] ResponseMessageData = null;
			if (DataCreator.mCreateResponse_OkOrFailureMessage(strMessage, ref ResponseMessageData) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_OK mCreateResponse_OkOrFailureMessage error.");
				return 1;
			}


			Int32 iLength = 0;
			if (DataCre.mCreateResponseData(SendingTempData, CommunicationResponse.OK, iResponseSeqNo, ResponseMessageData, ref iLength) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_OK DataCre.mCreateResponseData error.");
				return 1;
			}

			iSendingDataLength = iLength;


			return 0;
		}

		/// <summary>
		/// 異常系レスポンスの作成をするヘルパーメソッドです。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mCreateData_Response_Fairure(byte[] SendingTempData, DataCreator DataCre, string strMessage, Int32 iResponseSeqNo, ref Int32 iSendingDataLength)
		{
			// Same two-step build as the OK helper, but the response kind is Failure. The caller's
			// message text travels to the client inside the payload.
			byte[] ResponseMessageData = null;
			if (DataCreator.mCreateResponse_OkOrFailureMessage(strMessage, ref ResponseMessageData) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_Fairure mCreateResponse_OkOrFailureMessage error.");
				return 1;
			}


			Int32 iLength = 0;
			if (DataCre.mCreateResponseData(SendingTempData, CommunicationResponse.Failure, iResponseSeqNo, ResponseMessageData, ref iLength) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_Fairure DataCre.mCreateResponseData error.");
				return 1;
			}

			iSendingDataLength = iLength;



			return 0;
		}

		/// <summary>
		/// 認証要求レスポンスの作成をするヘルパーメソッドです。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mCreateData_Response_AuthRequired(byte[] SendingTempData, DataCreator DataCre, Int32 iResponseSeqNo, ref Int32 iSendingDataLength)
		{
			// The payload comes from the auth manager as the nonce and the realm. Calling it
			// generates a fresh nonce that replaces the stored one, so only the latest challenge
			// can be answered. The manager exists here because SourceWait reaches this path only
			// after SetInitialMediaParameter.
			byte[] ResponseMessageData = null;
			if (this.amAuthMan.mGetAuthRequireDataByte(ref ResponseMessageData) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_AuthRequired mGetAuthRequireDataByte error.");
				return 1;
			}


			Int32 iLength = 0;
			if (DataCre.mCreateResponseData(SendingTempData, CommunicationResponse.AuthRequired, iResponseSeqNo, ResponseMessageData, ref iLength) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_NotSupported DataCre.mCreateResponseData error.");
				return 1;
			}

			iSendingDataLength = iLength;


			return 0;
		}

		/// <summary>
		/// 非対応リクエストレスポンスの作成をするヘルパーメソッドです。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mCreateData_Response_NotSupported(byte[] SendingTempData, DataCreator DataCre, Int32 iResponseSeqNo, ref Int32 iSendingDataLength)
		{
			// The NotSupported payload carries this server's supported request version as a
			// length-prefixed string ("1"), so the client can see which version to use.
			byte[] ResponseMessageData = null;
			if (DataCreator.mCreateResponse_NotSupported(Convert.ToString(ExtMediaDataServerControl.iDEFINED_REQUEST_VERSION), ref ResponseMessageData) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_NotSupported mCreateResponse_NotSupported error.");
				return 1;
			}


			Int32 iLength = 0;
			if (DataCre.mCreateResponseData(SendingTempData, CommunicationResponse.NotSupported, iResponseSeqNo, ResponseMessageData, ref iLength) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mCreateData_Response_NotSupported DataCre.mCreateResponseData error.");
				return 1;
			}

			iSendingDataLength = iLength;



			return 0;
		}

		/// <summary>
		/// 受信データが通信標準を満たしているかのチェックを行います。
		/// </summary>
		/// <returns>問題なければ0，それ以外0以外</returns>
		private Int32 _mCheckReceivedBaseInfo(Int32 iRequestVersion, Int32 iLastReceivedSeqNo, Int32 iReceivedSeqNo)
		{
			//バージョン確認
			if (iRequestVersion != iDEFINED_REQUEST_VERSION)
			{
				// Only request version 1 is accepted. Code 1 lets callers tell a version mismatch
				// apart from a bad sequence (code 2).
				Debug.mWriteComment(Debug.enSpace.COMM, "ExtMediaDataServerControl._mCheckReceivedBaseInfo iRequestVersion error.");
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（バージョン）");
				return 1;
			}

			//通信データのシーケンス確認
			//受信データの前後順が入れ替わることは，このアプリケーションが動くプラットフォームの通信経路の特性上ないと考える。


			//10000の丸め込みを考慮した異常条件
			if (iLastReceivedSeqNo >= iReceivedSeqNo && (iLastReceivedSeqNo - iReceivedSeqNo) <= 100)
			{
				// A sequence number is rejected when it equals the last one or lies at most 100
				// below it, which is taken as a repeat or a step back. A larger drop counts as a
				// wrap: last 9998 and new 3 differ by 9995 and pass. Any increase passes too. With
				// last 50, both 50 and 0 are rejected.
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（シーケンス）");
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// クライアントから受信した，メディアコントロールの要求データの受信処理を実行します。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mGetMediaControl(byte[] ReceivedTempData, ref CommunicationMediaControl OutControl, ref string strOutSourceName, ref Int32 iCurrentLastReceivedSeqNo)
		{
			// Result codes: 0 means a valid MediaControl was read. 1 means the frame is
			// incomplete; the caller polls again. 2 means the frame is malformed. 4 means the
			// version is unsupported. 128 means an unexpected parser result. The last sequence
			// number is updated and the frame consumed as soon as the header parses, even if later
			// checks reject it.
			Int32 iLastReceivedSeqNo = iCurrentLastReceivedSeqNo;

			byte[] ReceivedData = ReceivedTempData;

			Int32 iReceivedDataLength = 0;
			// The buffer passed in is the 16 KiB receive buffer. Bytes are consumed from the
			// connection only through mAcceptGetReceivedData, after a full header has parsed.
			Connection.mGetReceivedData(ReceivedData, ref iReceivedDataLength);

			Int32 iSizeOfAll = 0;
			Int32 iReceivedRequestVersion = 0;
			Int32 iReceivedSeqNo = 0;
			string strReceivedSourceName = "";
			Int32 iRequestKind = 0;
			Int32 iContainDataBeginIndex = 0;
			Int32 iNextDataSize = 0;
			Int32 iErrCode = DataParserTools.mParseExtHeaderParams(ReceivedData, 0, iReceivedDataLength, ref iSizeOfAll, ref iReceivedRequestVersion, ref iReceivedSeqNo, ref strReceivedSourceName, ref iRequestKind, ref iContainDataBeginIndex, ref iNextDataSize);
			if (iErrCode == 0)
			{
				iCurrentLastReceivedSeqNo = iReceivedSeqNo;
				// The declared total size is handed back, so exactly this frame is consumed and
				// any following frame stays buffered for the next poll.
				Connection.mAcceptGetReceivedData(iSizeOfAll);
			}
			else if (iErrCode == 1)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールデータ）");
				return 2;
			}
			else if (iErrCode == 2)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールデータ範囲）");
				return 2;
			}
			else if (iErrCode == 4)
			{
				// Parser code 4 means fewer than 8 bytes have arrived, and code 8 means the
				// declared size exceeds what has arrived. In both cases nothing is consumed and
				// the state machine retries on its next pass.
				return 1;
			}
			else if (iErrCode == 8)//データ個数問題ではなく，内部処理エラー扱い。
			{
				return 1;
			}
			else
			{
				Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl._mGetMediaControl fatal error.");
				return 128;
			}


			// The source name is returned before the version and kind checks. That way a
			// NotSupported or Failure reply can still address the client by the name it sent.
			strOutSourceName = strReceivedSourceName;
				
			iErrCode = this._mCheckReceivedBaseInfo(iReceivedRequestVersion, iLastReceivedSeqNo, iReceivedSeqNo);
			if (iErrCode != 0)
			{
				if (iErrCode == 1)
				{
					this._mSetLogMessage(LogingSpace.WARN, "対応していない通信バージョンです（バージョン" + iReceivedRequestVersion.ToString() + "）");
					// Code 4 leads the first handshake state to send a NotSupported response
					// instead of a plain Failure.
					return 4;
				}
				else
				{
					this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です");
					return 2;

				}
			}
				

			//MediaControl以外は受け付けない
			if (iRequestKind != (Int32)CommunicationRequest.MediaControl)
			{
				// A frame of any other request kind is still consumed, because the header parsed,
				// and is reported as malformed.
				Debug.mWriteComment(Debug.enSpace.COMM, "ExtMediaDataServerControl._mGetMediaControl not response data.");
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールでない）");
				return 2;
			}



			// The parser accepts any 32-bit value here. Callers compare the result against
			// specific members such as GetMediaParameter or Start.
			CommunicationMediaControl Control = CommunicationMediaControl.GetMediaParameter;
			iErrCode = DataParserTools.mParseData_MediaControl(ReceivedData, iContainDataBeginIndex, iNextDataSize, ref Control);
			if (iErrCode != 0)
			{
				if (iErrCode == 1)
				{
					this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールデータ内）");
					return 2;
				}
				else if (iErrCode == 2)
				{
					this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールデータ種類）");
					return 2;
				}

				Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl._mGetMediaControl fatal error. (2)");
				return 128;
			}

			OutControl = Control;

			return 0;
		}

		/// <summary>
		/// クライアントから受信した，認証データの受信処理を実行します。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mGetAuthAndCheck(byte[] ReceivedTempData, ref Int32 iCurrentLastReceivedSeqNo)
		{
			// Result codes match _mGetMediaControl, plus 8 for a well-formed Auth frame whose
			// digest matched no configured user. Here the source name is checked before the
			// version, so a different source name is reported as malformed even when the version
			// is also wrong.
			Int32 iLastReceivedSeqNo = iCurrentLastReceivedSeqNo;

			byte[] ReceivedData = ReceivedTempData;

			Int32 iReceivedDataLength = 0;
			Connection.mGetReceivedData(ReceivedData, ref iReceivedDataLength);


			Int32 iSizeOfAll = 0;
			Int32 iReceivedRequestVersion = 0;
			Int32 iReceivedSeqNo = 0;
			string strReceivedSourceName = "";
			Int32 iRequestKind = 0;
			Int32 iContainDataBeginIndex = 0;
			Int32 iNextDataSize = 0;
			Int32 iErrCode = DataParserTools.mParseExtHeaderParams(ReceivedData, 0, iReceivedDataLength, ref iSizeOfAll, ref iReceivedRequestVersion, ref iReceivedSeqNo, ref strReceivedSourceName, ref iRequestKind, ref iContainDataBeginIndex, ref iNextDataSize);
			if (iErrCode == 0)
			{
				iCurrentLastReceivedSeqNo = iReceivedSeqNo;
				Connection.mAcceptGetReceivedData(iSizeOfAll);
			}
			else if (iErrCode == 1)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（認証データ）");
				return 2;
			}
			else if (iErrCode == 2)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（認証データ範囲）");
				return 2;
			}
			else if (iErrCode == 4)
			{
				return 1;
			}
			else if (iErrCode == 8)//データ個数問題ではなく，内部処理エラー扱い。
			{
				return 1;
			}
			else
			{
				Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl._mGetAuth fatal error.");
				return 128;
			}



			//ソース名の確認
			if (strReceivedSourceName != strAcquiredSourceName)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データ[ソース名]が異常です（認証データ）");
				return 2;
			}




			iErrCode = this._mCheckReceivedBaseInfo(iReceivedRequestVersion, iLastReceivedSeqNo, iReceivedSeqNo);
			if (iErrCode != 0)
			{
				if (iErrCode == 1)
				{
					this._mSetLogMessage(LogingSpace.WARN, "対応していない通信バージョンです（バージョン" + iReceivedRequestVersion.ToString() + "）");
					return 4;
				}
				else
				{
					this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です");
					return 2;

				}
			}

			//Auth以外は受け付けない
			if (iRequestKind != (Int32)CommunicationRequest.Auth)
			{
				Debug.mWriteComment(Debug.enSpace.COMM, "ExtMediaDataServerControl._mGetAuth not auth data.");
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（認証データでない）");
				return 2;
			}


			//認証チェック
			string Username = "";
			// mCheckAuthData returns 0 on a match (with the user name), 1 when no configured user
			// matches, and 2 or 4 for a malformed payload. Both malformed codes map to 2 here.
			iErrCode = this.amAuthMan.mCheckAuthData(strReceivedSourceName, ReceivedData, iContainDataBeginIndex, iNextDataSize, ref Username);
			if (iErrCode == 0)
			{
				this._mSetLogMessage(LogingSpace.COMM, "認証に成功しました（ユーザー: " + Username + "）");
				return 0;
			}
			else if (iErrCode == 1)
			{
				this._mSetLogMessage(LogingSpace.WARN, "認証に失敗しました");
				return 8;
			}
			else
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（認証データ異常）");
				return 2;
			}
		}


		/// <summary>
		/// クライアントから受信した，Messageの受信処理を実行します。
		/// またMessage受信時，ついでにNoRequestも受信可能にしておきます。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mGetMessageAndNoRequestAndShutdown(byte[] ReceivedTempData, ref Int32 iCurrentLastReceivedSeqNo)
		{
			//正常受信でこの値に上書きする。受信時の基準を保持するため。
			Int32 iLastReceivedSeqNo = iCurrentLastReceivedSeqNo;


			// This is the read side of the streaming state. It accepts Message frames, which are
			// queued, NoRequest frames as empty keepalives, and a MediaControl of Shutdown, which
			// returns 8. Any other frame returns 2. The caller's last sequence number advances as
			// soon as the header parses.
			byte[] ReceivedData = ReceivedTempData;

			Int32 iReceivedDataLength = 0;
			Connection.mGetReceivedData(ReceivedData, ref iReceivedDataLength);


			Int32 iSizeOfAll = 0;
			Int32 iReceivedRequestVersion = 0;
			Int32 iReceivedSeqNo = 0;
			string strReceivedSourceName = "";
			Int32 iRequestKind = 0;
			Int32 iContainDataBeginIndex = 0;
			Int32 iNextDataSize = 0;
			Int32 iErrCode = DataParserTools.mParseExtHeaderParams(ReceivedData, 0, iReceivedDataLength, ref iSizeOfAll, ref iReceivedRequestVersion, ref iReceivedSeqNo, ref strReceivedSourceName, ref iRequestKind, ref iContainDataBeginIndex, ref iNextDataSize);
			if (iErrCode == 0)
			{
				iCurrentLastReceivedSeqNo = iReceivedSeqNo;
				Connection.mAcceptGetReceivedData(iSizeOfAll);
			}
			else if (iErrCode == 1)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（制御データ）");
				return 2;
			}
			else if (iErrCode == 2)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（制御データ範囲）");
				return 2;
			}
			else if (iErrCode == 4)
			{
				return 1;
			}
			else if (iErrCode == 8)//データ個数問題ではなく，内部処理エラー扱い。
			{
				return 1;
			}
			else
			{
				Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl._mGetMessageAndNoRequestAndShutdown fatal error.");
				return 128;
			}



			//ソース名の確認
			if (strReceivedSourceName != strAcquiredSourceName)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信データ[ソース名]が異常です（制御データ）");
				return 2;
			}


			iErrCode = this._mCheckReceivedBaseInfo(iReceivedRequestVersion, iLastReceivedSeqNo, iReceivedSeqNo);
			if (iErrCode != 0)
			{
				if (iErrCode == 1)
				{
					this._mSetLogMessage(LogingSpace.WARN, "対応していない通信バージョンです（バージョン" + iReceivedRequestVersion.ToString() + "）");
					return 4;
				}
				else
				{
					this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です");
					return 2;

				}
			}


			//処理
			if (iRequestKind == (Int32)CommunicationRequest.Messsage)
			{
				// Queue result 4 means the character budget was exceeded. The message is dropped
				// but the overflow flag is set, so the frame still counts as valid and the
				// keepalive timer is reset.
				iErrCode = this.RMessageData.mQueureMessage(ReceivedData, iContainDataBeginIndex, iNextDataSize);
				if (iErrCode == 0 || iErrCode == 4)
				{
					return 0;
				}
				else
				{
					this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（Messageデータ異常）");
					return 2;
				}
			}
			else if (iRequestKind == (Int32)CommunicationRequest.NoRequest)
			{
				// A NoRequest must carry no payload. A declared size smaller than the header makes
				// the payload size negative, and that is rejected here as well.
				if (iNextDataSize != 0)
				{
					this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（NoRequestデータ異常）");
					return 2;
				}
				return 0;
			}
			else if (iRequestKind == (Int32)CommunicationRequest.MediaControl)
			{
				CommunicationMediaControl Control = CommunicationMediaControl.GetMediaParameter;
				iErrCode = DataParserTools.mParseData_MediaControl(ReceivedData, iContainDataBeginIndex, iNextDataSize, ref Control);
				if (iErrCode != 0)
				{
					if (iErrCode == 1)
					{
						this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールデータ内[制御データ]）");
						return 2;
					}
					else if (iErrCode == 2)
					{
						this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールデータ種類[制御データ]）");
						return 2;
					}
					
					Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl._mGetMessageAndNoRequestAndShutdown fatal error. (2)");
					return 128;
				}

				// Shutdown is the only media control allowed while streaming. Returning 8 lets the
				// caller send an OK response and drain.
				if (Control == CommunicationMediaControl.Shutdown)
				{
					return 8;
				}

				// Any other media control, such as Start or GetMediaParameter, is treated as
				// malformed during streaming.
				this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（メディアコントロールデータ異常[制御データ]）");
				return 2;
			}

			Debug.mWriteComment(Debug.enSpace.COMM, "ExtMediaDataServerControl._mGetMessageAndNoRequestAndShutdown not supported request data.");
			this._mSetLogMessage(LogingSpace.WARN, "受信データが異常です（対応リクエストデータでない）");
			return 2;
		}


		//実装ヘルパー
		private void _mHelper_SetSendResponseState_OK(SendCommState scsReturnStateFromSendResponse, string strMessage, ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, DataCreator DataCre, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			// Builds an OK response that echoes the client's last sequence number and restarts the
			// timeout for the send. It records the state to enter once the response has been fully
			// handed to the connection.
			if (this._mCreateData_Response_OK(SendingTempData, DataCre, strMessage, iLastReceivedSeqNo, ref iSendingDataLength) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mSetSendResponseState_OK _mCreateData_Response_Fairure error.");
				scsState = SendCommState.FatalError;
			}
			swTimeoutTimer.mStart();
			ResponseSend = new ResponseSendArgs(scsReturnStateFromSendResponse);
			scsState = SendCommState.SendResponse;
		}
		private void _mHelper_SetSendResponseState_Failure(string strErrorMessage, bool bSetLogMessageToLog, ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, DataCreator DataCre, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			// Logging is optional because some callers have already logged the cause. After the
			// Failure response is sent, the session always goes to Error, which drains the send
			// buffer and ends.
			if (bSetLogMessageToLog)
			{
				this._mSetLogMessage(LogingSpace.WARN, strErrorMessage);
			}

			if (this._mCreateData_Response_Fairure(SendingTempData, DataCre, strErrorMessage, iLastReceivedSeqNo, ref iSendingDataLength) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mSetSendResponseState _mCreateData_Response_Fairure error.");
				scsState = SendCommState.FatalError;
			}
			swTimeoutTimer.mStart();
			ResponseSend = new ResponseSendArgs(SendCommState.Error);
			scsState = SendCommState.SendResponse;
		}



		/// <summary>
		/// [Wait_GetMediaParameter_First]
		/// クライアントからのリクエストを受け取り，リクエストの種類が対応しているかどうかを判定し状態を変化させます。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_Wait_GetMediaParameter_First(ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, byte[] ReceivedTempData, DataCreator DataCre, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			// The timer was started when the loop began, so the client has 5000 ms from thread
			// start to deliver a valid first request.
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_RECEIVE_GETMEDIAPARAMETER)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信できませんでした（タイムアウト[MediaParameter]）");
				scsState = SendCommState.FatalError;
				return 0;
			}

			CommunicationMediaControl mcControl = CommunicationMediaControl.GetMediaParameter;
			string strSourceName = "";
			Int32 iFunctionResult = this._mGetMediaControl(ReceivedTempData, ref mcControl, ref strSourceName, ref iLastReceivedSeqNo);
			// Result 0 means a well-formed GetMediaParameter or another media control. Only
			// GetMediaParameter advances; any other control gets a Failure response.
			if (iFunctionResult == 0)
			{
				//GetMediaParameter以外は受け付けない
				if ((Int32)mcControl != (Int32)CommunicationMediaControl.GetMediaParameter)
				{
					this._mHelper_SetSendResponseState_Failure("MediaControl[GetMediaParameter]を取得できません", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
					return 0;
				}
				

				// The DataCreator stamps this name into every later outgoing header, so it must be
				// set before any response is built.
				DataCre.mSetSourceName(strSourceName);


				//最初のソース名を取得
				strAcquiredSourceName = strSourceName;
				// This flag moves GetConnectionStatus to SourceNameReceived and lets the host call
				// SetInitialMediaParameter or SetSourceNotAvailable.
				bSourceNameAcquired = true;



				// The session now waits, with no timeout of its own, for the host to supply the
				// initial parameters.
				scsState = SendCommState.SourceWait_SettingInitialMediaParam;
			}
			else if (iFunctionResult == 1)
			{
				//NOP
			}
			else if (iFunctionResult == 2)
			{
				// Even a rejected request has its name recorded, so the Failure response carries
				// it. If the header itself failed to parse, the name is empty.
				DataCre.mSetSourceName(strSourceName);
				strAcquiredSourceName = strSourceName;

				this._mHelper_SetSendResponseState_Failure("MediaControlを受信できません", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}
			else if (iFunctionResult == 4)
			{
				DataCre.mSetSourceName(strSourceName);
				strAcquiredSourceName = strSourceName;

				// A version mismatch gets a NotSupported response listing version 1, then moves to
				// Error, which flushes and ends the session.
				if (this._mCreateData_Response_NotSupported(SendingTempData, DataCre, iLastReceivedSeqNo, ref iSendingDataLength) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mExe_Wait_GetMediaParameter_First _mCreateData_Response_NotSupported error.");
					scsState = SendCommState.FatalError;
				}
				swTimeoutTimer.mStart();
				ResponseSend = new ResponseSendArgs(SendCommState.Error);
				scsState = SendCommState.SendResponse;

			}
			else
			{
				//NOP
			}


			return 0;
		}

		/// <summary>
		/// [SourceWait_SettingInitialMediaParam]
		/// ソース名取得完了，初期化待ち
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_SourceWait_SettingInitialMediaParam(ref SendCommState scsState, Int32 iLastReceivedSeqNo,byte[] SendingTempData, ref Int32 iSendingDataLength, DataCreator DataCre, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			//ソース名からソース情報を引き当てた設定の読み込みが終わってから　SetInitialMediaParameter　が呼ばれる。
			if (bSetInitialMediaParams)
			{
				// bSetInitialMediaParams is set by the host thread. Until it is true this state
				// does nothing and checks no timer. When the host has declared the source
				// unavailable, a Failure response is sent instead.
				if (bIsSourceNotAvailable)
				{
					this._mHelper_SetSendResponseState_Failure("対応していないソース名が指定されました -> " + this.strAcquiredSourceName, true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
					return 0;
				}

				//認証によるレスポンス
				if (amAuthMan.mIsBypassAuthMode())
				{
					// In bypass mode the OK response leads straight to CreateMediaParameter.
					// Wait_Auth and the second GetMediaParameter are skipped, so the client
					// receives the media list right after this OK.
					if (this._mCreateData_Response_OK(SendingTempData, DataCre, "", iLastReceivedSeqNo, ref iSendingDataLength) != 0)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mExe_SourceWait_SettingInitialMediaParam _mCreateData_Response_OK error.");
						scsState = SendCommState.FatalError;
					}
					swTimeoutTimer.mStart();
					ResponseSend = new ResponseSendArgs(SendCommState.CreateMediaParameter);
					scsState = SendCommState.SendResponse;
				}
				else//非バイパスの時（認証が必要な時）
				{
					// Otherwise the client receives the nonce and realm and must answer with an
					// Auth frame. That is followed by a second GetMediaParameter before the media
					// list is sent.
					if (this._mCreateData_Response_AuthRequired(SendingTempData, DataCre, iLastReceivedSeqNo, ref iSendingDataLength) != 0)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl._mExe_SourceWait_SettingInitialMediaParam _mCreateData_Response_AuthRequired error.");
						scsState = SendCommState.FatalError;
					}
					swTimeoutTimer.mStart();
					ResponseSend = new ResponseSendArgs(SendCommState.Wait_Auth);
					scsState = SendCommState.SendResponse;
				}

			}

			return 0;
		}

		/// <summary>
		/// [Wait_Auth]
		/// クライアントからのリクエストを受け取り，リクエストの種類が対応しているかどうかを判定し状態を変化させます。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_Wait_Auth(ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, byte[] ReceivedTempData, DataCreator DataCre, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			// The timer was restarted when the AuthRequired response was sent, so the 5000 ms run
			// from that moment.
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_RECEIVE_GETAUTH)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信できませんでした（タイムアウト[Auth]）");
				scsState = SendCommState.FatalError;
				return 0;
			}

			Int32 iFunctionResult = this._mGetAuthAndCheck(ReceivedTempData, ref iLastReceivedSeqNo);
			if (iFunctionResult == 0)
			{
				// After a successful auth, an OK response is sent and the session waits for the
				// second GetMediaParameter.
				this._mHelper_SetSendResponseState_OK(SendCommState.Wait_GetMediaParameter_Second, "認証に成功しました", ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}
			else if (iFunctionResult == 1)
			{
				//NOP
			}
			else if (iFunctionResult == 8)
			{
				// The cause was already logged by _mGetAuthAndCheck, so the helper is told not to
				// log it again.
				this._mHelper_SetSendResponseState_Failure("認証に失敗しました", false, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}
			else
			{
				this._mHelper_SetSendResponseState_Failure("Authを受信できません", false, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}


			return 0;
		}

		/// <summary>
		/// [Wait_GetMediaParameter_Second]
		/// クライアントからのリクエストを受け取り，リクエストの種類が対応しているかどうかを判定し状態を変化させます。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_Wait_GetMediaParameter_Second(ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, byte[] ReceivedTempData, DataCreator DataCre, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_RECEIVE_GETMEDIAPARAMETER)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信できませんでした（タイムアウト[MediaParameter]）");
				scsState = SendCommState.FatalError;
				return 0;
			}

			CommunicationMediaControl mcControl = CommunicationMediaControl.GetMediaParameter;
			string strSourceName = "";
			Int32 iFunctionResult = this._mGetMediaControl(ReceivedTempData, ref mcControl, ref strSourceName, ref iLastReceivedSeqNo);
			if (iFunctionResult == 0)
			{
                // The second request must come from the same source as the first, compared
                // exactly.
                if (strSourceName != strAcquiredSourceName)
                {
                    this._mHelper_SetSendResponseState_Failure("受信できませんでした（ソース名が異なります）", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
                    return 0;
                }


				//GetMediaParameter以外は受け付けない
				if ((Int32)mcControl != (Int32)CommunicationMediaControl.GetMediaParameter)
				{
					this._mHelper_SetSendResponseState_Failure("MediaControl[GetMediaParameter]を受信できません", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
					return 0;
				}

				// The OK response is sent first, then the media list is built and sent in the
				// following states.
				this._mHelper_SetSendResponseState_OK(SendCommState.CreateMediaParameter, "メディアコントロール[GetMediaParameter]", ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}
			else if (iFunctionResult != 1)
			{
				// Result 1 (incomplete frame) is ignored so the state polls again. Every other
				// failure code gets a Failure response.
				this._mHelper_SetSendResponseState_Failure("MediaControlを受信できません", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}


			return 0;
		}

		/// <summary>
		/// [CreateMediaParameter]
		/// メディアの情報 パラメータを作成します。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_CreateMediaParameter(ref SendCommState scsState, byte[] SendingTempData, ref Int32 iSendingDataLength, DataCreator DataCre, StopWatchN swTimeoutTimer)
		{
			// The media list overwrites SendingTempData. This is only safe because SendResponse
			// moves to the next state only after mSendData has taken the previous response. A null
			// MediaNames list is sent as a count of 0.
			if (DataCre.mCreateMediaParametertData(SendingTempData, MediaNames, ref iSendingDataLength) != 0)
			{
				this._mSetLogMessage(LogingSpace.WARN, "MediaParameter の生成エラー");
				scsState = SendCommState.FatalError;
				return 0;
			}
			swTimeoutTimer.mStart();
			scsState = SendCommState.SendMediaParameter;

			return 0;
		}

		/// <summary>
		/// [SendMediaParameter]
		/// メディア パラメータを送信します。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_SendMediaParameter(ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, DataCreator DataCre, StopWatchN swTimeoutTimer)
		{
			// The timer was started in CreateMediaParameter, so the connection must accept the
			// media list within 5000 ms.
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_RECEIVE_SENDMEDIAPARAMETER)
			{
				this._mSetLogMessage(LogingSpace.WARN, "送信できませんでした（タイムアウト[MediaParameter]）");
				scsState = SendCommState.FatalError;
				return 0;
			}

			// Send result 1 leaves the state unchanged, so the same bytes are offered again on the
			// next pass. Any other non-zero result is fatal.
			Int32 iFunctionResult = Connection.mSendData(SendingTempData, 0, iSendingDataLength);
			if (iFunctionResult == 0)
			{
				// The Start wait gets its own 5000 ms, counted from the moment the list was handed
				// over.
				swTimeoutTimer.mStart();
				scsState = SendCommState.Wait_Start;
			}
			else if (iFunctionResult == 1)
			{
				//NOP
			}
			else
			{
				this._mSetLogMessage(LogingSpace.WARN, "データを送信できませんでした（送信エラー[MediaParameter]）");
				scsState = SendCommState.FatalError;
			}


			return 0;
		}

		/// <summary>
		/// [Wait_Start]
		/// クライアントからのリクエストを受け取り，リクエストの種類が対応しているかどうかを判定し状態を変化させます。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_Wait_Start(ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, byte[] ReceivedTempData, DataCreator DataCre, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_RECEIVE_GETSTART)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信できませんでした（タイムアウト[Start]）");
				scsState = SendCommState.FatalError;
				return 0;
			}

			// The initial value does not matter; on success it is overwritten with the parsed
			// control.
			CommunicationMediaControl mcControl = CommunicationMediaControl.Start;
			string strSourceName = "";
			Int32 iFunctionResult = this._mGetMediaControl(ReceivedTempData, ref mcControl, ref strSourceName, ref iLastReceivedSeqNo);
			if (iFunctionResult == 0)
			{
				if (strSourceName != strAcquiredSourceName)
				{
					this._mHelper_SetSendResponseState_Failure("受信できませんでした（ソース名が異なります）", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
					return 0;
				}


				//Start以外は受け付けない
				if (mcControl != CommunicationMediaControl.Start)
				{
					this._mHelper_SetSendResponseState_Failure("MediaControl[Start]を受信できません", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
					return 0;
				}

				// After the OK response for Start, the session enters StartSendMediaData and
				// begins streaming.
				this._mHelper_SetSendResponseState_OK(SendCommState.StartSendMediaData, "メディアコントロール[Start]", ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}
			else if (iFunctionResult == 1)
			{
				//NOP
			}
			else
			{
				this._mHelper_SetSendResponseState_Failure("MediaControlを受信できません", true, ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
			}

			return 0;
		}

		/// <summary>
		/// [StartSendMediaData]
		/// メディアデータの送信開始準備をします。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_StartSendMediaData(ref SendCommState scsState, SendMediaDataArgs smSendMEdiaDataArgs)
		{
			// The idle timer starts here, so the first Nothing frame can come at most about a
			// second after streaming begins if no media is queued.
			smSendMEdiaDataArgs.mGetNoSendDataTimeoutTimerHdr().mStart();
			// This switches GetConnectionStatus to ReadyToSendData, unless an error or end flag
			// takes priority.
			bReadyToSendData = true;
			scsState = SendCommState.SendMediaData;
			return 0;
		}

		/// <summary>
		/// [SendMediaData]
		/// メディアデータを送信します。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_SendMediaData(ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, byte[] ReceivedTempData, DataCreator DataCre, ref ResponseSendArgs ResponseSend, SendMediaDataArgs smSendMediaDataArgs, StopWatchN swTimeoutTimer, ref bool bBusyWorking)
		{


			// swTimeoutTimer is restarted only when a valid client frame arrives. The client must
			// therefore send a Message or NoRequest at least every 5000 ms, or the session fails.
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_RECEIVE_SENDMEDIADATA)
			{
				this._mSetLogMessage(LogingSpace.WARN, "接続の維持ができません（タイムアウト）");
				scsState = SendCommState.FatalError;
				return 0;
			}

			// Client input is handled before any media is sent on each pass. A Shutdown therefore
			// takes effect before another fragment goes out.
			Int32 iFunctionResult = this._mGetMessageAndNoRequestAndShutdown(ReceivedTempData, ref iLastReceivedSeqNo);
			if (iFunctionResult == 0)
			{
				swTimeoutTimer.mStart();
			}
			else if (iFunctionResult == 8)//Shutdown
			{
				// Shutdown gets an OK response, then moves to Shutdowned, which waits for the send
				// buffer to empty before ending.
				this._mHelper_SetSendResponseState_OK(SendCommState.Shutdowned, "メディアコントロール[Shutdown]", ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
				return 0;
			}
			else if (iFunctionResult == 1)
			{

				//NOP
			}
			else
			{
				// During streaming, a malformed frame or unsupported version ends the session at
				// once, with no Failure response.
				scsState = SendCommState.FatalError;
				return 0;
			}



			bool bIsTryingSending = false;
			bool bIsSending = false;
			// A send is attempted only when the connection has room for a whole 128 KiB buffer,
			// the largest frame this class can build.
			if (Connection.mGetSendBufferFreeSize() >= SendingTempData.Length)
			{
				bIsTryingSending = true;
			}

			if (bIsTryingSending)
			{
				Int32 iTempIndex = 0;
				// The header is written before it is known whether any fragment is queued. As a
				// result, the sequence counter in DataCre advances on each such pass even when
				// nothing is sent.
				if (DataCre.mSetHeaderDataToBuffer(SendingTempData, CommunicationDataKind.MediaData, ref iTempIndex) != 0)
				{
					this._mSetLogMessage(LogingSpace.WARN, "メディアデータのヘッダー作成に失敗");
					scsState = SendCommState.FatalError;
					return 0;
				}


				Int32 iDataLength = 0;
				// The fragment is written right after the header. iDataLength comes back as the
				// absolute end index, so it is already the full frame length passed to
				// mSetDataSizeToBuffer and mSendData.
				iFunctionResult = SMediaData.mGetFragmentMediaData(SendingTempData, iTempIndex, ref iDataLength);
				if (iFunctionResult == 0)
				{

					if (DataCre.mSetDataSizeToBuffer(SendingTempData, iDataLength) != 0)
					{
						this._mSetLogMessage(LogingSpace.WARN, "メディアデータのヘッダー作成に失敗");
						scsState = SendCommState.FatalError;
						return 0;
					}


					// Any non-zero send result here is fatal, even though the free-space check
					// above passed.
					if (Connection.mSendData(SendingTempData, 0, iDataLength) != 0)
					{
						this._mSetLogMessage(LogingSpace.WARN, "メディアデータの送信に失敗");
						scsState = SendCommState.FatalError;
						return 0;

					}

					// This tells the loop to skip its 5 ms sleep, so queued media drains as fast
					// as the connection accepts it.
					bBusyWorking = true;

					bIsSending = true;
				}
				else if (iFunctionResult == 1)
				{
					//NOP
				}
				else
				{
					this._mSetLogMessage(LogingSpace.WARN, "メディアデータの取得に失敗");
					scsState = SendCommState.FatalError;
					return 0;
				}

			}



			// The idle timer restarts whenever a fragment was sent or bytes are still waiting in
			// the connection's send buffer. Idle time therefore counts only while nothing is being
			// transmitted.
			bool bIsResetNoSendDataTimeoutTimer = false;
			if (bIsSending)
			{
				bIsResetNoSendDataTimeoutTimer = true;
			}
			else if (!Connection.mIsSendBufferEmpty())
			{
				bIsResetNoSendDataTimeoutTimer = true;
			}
			if (bIsResetNoSendDataTimeoutTimer)
			{
				smSendMediaDataArgs.mGetNoSendDataTimeoutTimerHdr().mStart();
			}



			// After more than 1000 ms of idle output, one Nothing frame is sent to show the server
			// is alive.
			if (smSendMediaDataArgs.mGetNoSendDataTimeoutTimerHdr().mGetTime() > iNO_SEND_TIMEOUT)
			{
				scsState = SendCommState.SendNothing;
				return 0;
			}


			return 0;
		}

		/// <summary>
		/// [SendNothing]
		/// Nothingデータを送信します。
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_SendNothing(ref SendCommState scsState, byte[] SendingTempData, DataCreator DataCre, SendMediaDataArgs smSendMediaDataArgs)
		{
			// A Nothing frame is just the header. With 4-byte integer fields it is 24 bytes plus
			// the UTF-8 source name, e.g. 28 bytes for a 4-byte name.
			Int32 iTempIndex = 0;
			if (DataCre.mSetHeaderDataToBuffer(SendingTempData, CommunicationDataKind.Nothing, ref iTempIndex) != 0)
			{
				this._mSetLogMessage(LogingSpace.WARN, "Nothingデータの生成に失敗");
				scsState = SendCommState.FatalError;
				return 0;
			}
			Int32 iDataLength = iTempIndex;

			if (DataCre.mSetDataSizeToBuffer(SendingTempData, iDataLength) != 0)
			{
				this._mSetLogMessage(LogingSpace.WARN, "Nothingデータの生成に失敗");
				scsState = SendCommState.FatalError;
				return 0;
			}


			// Unlike the media-list and response states, any non-zero send result here is fatal.
			// There is no retry on result 1.
			if (Connection.mSendData(SendingTempData, 0, iDataLength) != 0)
			{
				this._mSetLogMessage(LogingSpace.WARN, "Nothingデータの送信に失敗");
				scsState = SendCommState.FatalError;
				return 0;

			}

			// After the keepalive the idle timer restarts, and the session returns to streaming.
			smSendMediaDataArgs.mGetNoSendDataTimeoutTimerHdr().mStart();
			scsState = SendCommState.SendMediaData;

			return 0;
		}

		/// <summary>
		/// [Shutdowned]
		/// シャットダウンしました
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_Shutdowned(ref SendCommState scsState, StopWatchN swTimeoutTimer)
		{
			// The timer was restarted when the Shutdown OK response was sent. The connection has
			// 5000 ms from then to flush its buffer.
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_WAIT_FLUSH_SENDBUFFER)
			{
				this._mSetLogMessage(LogingSpace.WARN, "受信できませんでした（タイムアウト[Shutdown]）");
				scsState = SendCommState.FatalError;
				return 0;
			}


			//送信バッファが空になったら終了
			if (Connection.mIsSendBufferEmpty())
			{
				// Once everything has been flushed, the session ends normally, and the loop sets
				// bConnectionEnded.
				scsState = SendCommState.End;
			}
			return 0;
		}

		/// <summary>
		/// [Error]
		/// エラー発生
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_Error(ref SendCommState scsState, StopWatchN swTimeoutTimer)
		{
			// This state follows a Failure or NotSupported response. It gives the connection 5000
			// ms to deliver that response before the session ends.
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_ERROR_WAIT_SEND_REMAINING_DATA)
			{
				this._mSetLogMessage(LogingSpace.WARN, "残りのデータを送信できませんでした（タイムアウト）");
				scsState = SendCommState.FatalError;
				return 0;
			}


			//送信バッファが空になったら終了
			if (Connection.mIsSendBufferEmpty())
			{
				// An Error state that drains in time ends as End, not FatalError. bError is
				// therefore not set, and the host sees ConnectionEnded.
				scsState = SendCommState.End;
			}
			return 0;
		}

		/// <summary>
		/// [SendResponse]
		/// クライアントのリクエストに対するレスポンスの送信
		/// </summary>
		/// <returns>成功なら0，失敗なら0以外</returns>
		private Int32 _mExe_SendResponse(ref SendCommState scsState, byte[] SendingTempData, ref Int32 iSendingDataLength, ref ResponseSendArgs ResponseSend, StopWatchN swTimeoutTimer)
		{
			// ResponseSend holds the state to continue with; every helper that enters SendResponse
			// creates it.
			if (ResponseSend == null)
			{
				Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl._mExe_SendResponse ResponseSend is null.");
				return 128;
			}
			if (swTimeoutTimer.mGetTime() > iTIMEOUT_SEND_RESPONSE_DATA)
			{
				this._mSetLogMessage(LogingSpace.WARN, "残りのデータを送信できませんでした（タイムアウト）");
				scsState = SendCommState.FatalError;
				return 0;
			}


			// Send result 1 keeps the same response for the next pass. On success the timer
			// restarts, so the next state's timeout counts from this send.
			Int32 iFunctionResult = Connection.mSendData(SendingTempData, 0, iSendingDataLength);
			if (iFunctionResult == 0)
			{
				swTimeoutTimer.mStart();
				// The stored return state is entered, and the argument object is cleared so a
				// stale one cannot be reused.
				scsState = ResponseSend.scsReturnState;
				ResponseSend = null;
			}
			else if (iFunctionResult == 1)
			{
				//NOP
			}
			else
			{
				this._mSetLogMessage(LogingSpace.WARN, "データを送信できませんでした（送信エラー）");
				scsState = SendCommState.FatalError;
			}

			return 0;
		}


		/// <summary>
		/// 現在の状態に応じた通信処理を実行します。
		/// </summary>
		/// <returns>継続なら0，正常終了なら1，エラー終了なら2</returns>
		private Int32 _mConnectionControl(ref SendCommState scsState, ref Int32 iLastReceivedSeqNo, byte[] SendingTempData, ref Int32 iSendingDataLength, byte[] ReceivedTempData, DataCreator DataCre, ref ResponseSendArgs ResponseSend, SendMediaDataArgs smSendMEdiaDataArgs, StopWatchN swTimeoutTimer, ref bool bBusyWorking)
		{
			// Each call runs one step for the current state; the step methods report only by
			// changing scsState. End returns 1 and FatalError returns 2, which the loop turns into
			// bConnectionEnded and bError. Every other state returns 0.
			switch (scsState)
			{
				case SendCommState.Wait_GetMediaParameter_First:
					this._mExe_Wait_GetMediaParameter_First(ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, ReceivedTempData, DataCre, ref ResponseSend, swTimeoutTimer);
					break;
				case SendCommState.SourceWait_SettingInitialMediaParam:
					this._mExe_SourceWait_SettingInitialMediaParam(ref scsState, iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, ref ResponseSend, swTimeoutTimer);
					break;
				case SendCommState.Wait_Auth:
					this._mExe_Wait_Auth(ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, ReceivedTempData, DataCre, ref ResponseSend, swTimeoutTimer);
					break;
				case SendCommState.Wait_GetMediaParameter_Second:
					this._mExe_Wait_GetMediaParameter_Second(ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, ReceivedTempData, DataCre, ref ResponseSend, swTimeoutTimer);
					break;
				case SendCommState.CreateMediaParameter:
					this._mExe_CreateMediaParameter(ref scsState, SendingTempData, ref iSendingDataLength, DataCre, swTimeoutTimer);
					break;
				case SendCommState.SendMediaParameter:
					this._mExe_SendMediaParameter(ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, DataCre, swTimeoutTimer);
					break;
				case SendCommState.Wait_Start:
					this._mExe_Wait_Start(ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, ReceivedTempData, DataCre, ref ResponseSend, swTimeoutTimer);
					break;
				case SendCommState.StartSendMediaData:
					this._mExe_StartSendMediaData(ref scsState, smSendMEdiaDataArgs);
					break;
				case SendCommState.SendMediaData:
					this._mExe_SendMediaData(ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, ReceivedTempData, DataCre, ref ResponseSend, smSendMEdiaDataArgs, swTimeoutTimer, ref bBusyWorking);
					break;
				case SendCommState.SendNothing:
					this._mExe_SendNothing(ref scsState, SendingTempData, DataCre, smSendMEdiaDataArgs);
					break;
				case SendCommState.Shutdowned:
					this._mExe_Shutdowned(ref scsState, swTimeoutTimer);
					break;
				case SendCommState.Error:
					this._mExe_Error(ref scsState, swTimeoutTimer);
					break;
				case SendCommState.End:
					return 1;
				case SendCommState.FatalError:
					return 2;
				case SendCommState.SendResponse:
					this._mExe_SendResponse(ref scsState, SendingTempData, ref iSendingDataLength, ref ResponseSend, swTimeoutTimer);
					break;
				default:
					Debug.mWriteComment(Debug.enSpace.ERR, "ExtClientControl._mConnectionControl fatal error.");
					break;
			}

			return 0;
		}


		/// <summary>
		/// 返答ステータスデータです。
		/// </summary>
		class ResponseSendArgs
		{
			//
			// Const
			//

			//
			// Delegates
			//

			//
			// Prorerty
			//
			public SendCommState scsReturnState { get; set; }


			//
			// Methods
			//

			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public ResponseSendArgs(SendCommState ReturnState)
			{
				// This holds the state the session enters once a queued response has been fully
				// handed to the connection.
				scsReturnState = ReturnState;
			}
		}

		/// <summary>
		/// 受信メッセージリスト状態実装です。
		/// </summary>
		class ReceivedMessageList : IDisposable
		{
			//
			// Type
			//

			//
			// Const
			//

			/// <summary>
			/// メッセージ最大サイズです。
			/// </summary>
			const int iMESSAGE_MAX_SIZE = 1024 * 8;


			//
			// Delegates
			//

			//
			// Prorerty
			//


			//
			// Methods
			//

			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public ReceivedMessageList()
			{
				// The list has its own lock because mQueureMessage runs on the session thread
				// while mDequeueMessages runs on the host thread. The character budget stays 0
				// until mPrepare.
				dtMessageList = new DataStructure();
				iMaxMessageCharNum = 0;
				iCurrentMessageCharNum = 0;
				iCurrentMessageCount = 0;
				bMessageOverflow = false;
				mrDataLock = new MemoryResourceManager(1);
			}


			/// <summary>
			/// データリストです。
			/// </summary>
			DataStructure dtMessageList;

			/// <summary>
			/// 受信メッセージの文字数最大値です。
			/// </summary>
			int iMaxMessageCharNum;
			/// <summary>
			/// 受信メッセージの現在文字数です。
			/// </summary>
			int iCurrentMessageCharNum;
			/// <summary>
			/// 現在のMessageCount
			/// </summary>
			int iCurrentMessageCount;


			/// <summary>
			/// メッセージのキューあふれフラグです。
			/// </summary>
			bool bMessageOverflow;


			/// <summary>
			/// データロックです。
			/// </summary>
			MemoryResourceManager mrDataLock;


			/// <summary>
			/// Disposedフラグです。
			/// </summary>
			private bool bDisposed;


			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			public void Dispose()
			{
				// This releases the underlying list. The lock object is only dropped; nothing else
				// is closed.
				Dispose(true);
			}

			/// <summary>
			/// Disposeメソッドの実体です。
			/// </summary>
			protected virtual void Dispose(bool bDisposing)
			{
				// A second call returns at once. The list is disposed only on the explicit path.
				if (bDisposed)
				{
					return;
				}
				if (bDisposing)
				{
					dtMessageList.Dispose();
					dtMessageList = null;
					mrDataLock = null;
				}

				bDisposed = true;
			}


			/// <summary>
			/// パラメータを初期化します。
			/// </summary>
			public int mPrepare(int iInMaxMessageCharNum)
			{
				// Only negative limits are rejected here. The owner's constructor already limits
				// the value to 1..100000.
				if (iInMaxMessageCharNum < 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mPrepare iInMaxMessageCharNum is error. ->" + iInMaxMessageCharNum.ToString());
					return 1;
				}

				iMaxMessageCharNum = iInMaxMessageCharNum;


				return 0;
			}


			/// <summary>
			/// メッセージをキューに追加します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mQueureMessage(byte[] byteInData, Int32 iBeginIndex, Int32 iDataCount)
			{
				// Payload layout: a 4-byte message kind, a 4-byte text length, then that many
				// UTF-8 bytes, which must fill iDataCount exactly. Returns 1 for a bounds error, 2
				// for bad content, and 4 for a budget overflow. Example: kind 1 with the text
				// "hello" needs iDataCount = 4 + 4 + 5 = 13.
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					//
					// 引数チェック
					//
					#region 引数チェック

					if (byteInData == null)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage byteInData is error.");
						return 1;
					}
					if (iBeginIndex < 0)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage iBeginIndex is error.");
						return 1;
					}
					if (iDataCount < 0)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage iDataCount is error.");
						return 1;
					}

					if (byteInData.Length < iBeginIndex + iDataCount)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage iDataCount or iBeginIndex is error.");
						return 1;
					}
					#endregion

					int iStartIndex = iBeginIndex;
					int iMaxIndex = 0;


					//メッセージ種類
					iMaxIndex += 4;
					// iMaxIndex tracks the bytes the fields so far require. Each field is checked
					// against iDataCount before it is read.
					if (iMaxIndex > iDataCount)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage iDataCount is error. (1)");
						return 1;
					}
					int iMessageKind = 0;
					try
					{
						iMessageKind = WebBitConvert.mToInt32(byteInData, iStartIndex);
					}
					catch (Exception)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage RequestKind is error.");
						return 2;
					}
					iStartIndex += 4;


					//メッセージ
					iMaxIndex += 4;
					if (iMaxIndex > iDataCount)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage iDataCount is error. (2)");
						return 1;
					}
					Int32 iListTextLength = WebBitConvert.mToInt32(byteInData, iStartIndex);
					iStartIndex += 4;
					// Texts over 8192 bytes are rejected. A negative length makes
					// Encoding.GetString throw below, which also returns 2.
					if (iListTextLength > iMESSAGE_MAX_SIZE)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage MessageSize is error.");
						return 2;
					}

					iMaxIndex += iListTextLength;
					if (iMaxIndex > iDataCount)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage iDataCount is error. (3)");
						return 1;
					}
					string strListText = "";
					try
					{
						strListText = Encoding.UTF8.GetString(byteInData, iStartIndex, iListTextLength);
					}
					catch (Exception e)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage message is error.　->" + e.Message);
						return 2;
					}
					iStartIndex += iListTextLength;

					// Trailing bytes after the text make the frame invalid, so the payload must
					// match its declared parts exactly.
					if (iMaxIndex != iDataCount)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.ReceivedMessageList.mQueureMessage iDataCount is error. (4)");
						return 1;
					}

					// An empty text is valid but is not queued and uses no budget.
					if (!string.IsNullOrEmpty(strListText))
					{


						// The budget counts UTF-16 characters, not bytes. With a limit of 100 and
						// 95 already queued, a 10-character message overflows. It is dropped, and
						// the flag stays set until the next dequeue.
						if (iMaxMessageCharNum < (iCurrentMessageCharNum + strListText.Length))
						{
							bMessageOverflow = true;
							return 4;
						}

						iCurrentMessageCharNum += strListText.Length;
						iCurrentMessageCount++;

						// The serial number wraps to 1 before reaching Int32.MaxValue. It is the
						// key that mCompareIndex uses to identify entries in the list.
						if (Int32.MaxValue == iCurrentMessageCount)
						{
							iCurrentMessageCount = 1;
						}
						ReceiviedMessage TempM = new ReceiviedMessage(iCurrentMessageCount);
						TempM.mSetMessage(iMessageKind, strListText);
						dtMessageList.mAddDataToTail(TempM);
						TempM.Dispose();
						TempM = null;
					}
				}

				return 0;
			}


			/// <summary>
			/// メッセージデータの取得と，メッセージデータのキューイングの削除を行います。
			/// 取得するメッセージが無い時は，Messagesの参照にnullを返します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mDequeueMessages(ref ExtReceiveMessage[] Messages)
			{
				//スレッド間のデータ参照競合を防ぐためにロックをかけます。
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					//
					// 引数チェック
					//
					#region 引数チェック
					if (Messages != null)
					{
						// The caller must pass a null reference. A non-null one is refused with
						// 128 rather than overwritten.
						Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl.ReceivedMessageList.Messages is not null.");
						return 128;
					}
					#endregion


					// The overflow flag is read and cleared on every call. An overflow is
					// therefore reported at most once per occurrence.
					bool bTempOverflow = this.bMessageOverflow;
					this.bMessageOverflow = false;


					// An empty queue returns 1 with a null result, which GetMessageData passes on
					// as null.
					if (dtMessageList.mGetDataNum() <= 0)
					{
						Messages = null;
						return 1;
					}
					Int32 NumOfMessage = dtMessageList.mGetDataNum();
					ExtReceiveMessage[] TempList = new ExtReceiveMessage[NumOfMessage];

					Int32 i = 0;
					// Entries are taken from the head until none remain. Each removal gives its
					// characters back to the budget. The index check keeps the array bounds if the
					// list ever holds more than it reported.
					while (true)
					{
						//歩の中をループしていますが，前提条件としてキュー最大数より大きくなることはありません。

						DataIndex TempHdr = null;
						dtMessageList.mGetListHeadHdr(ref TempHdr);
						if (TempHdr == null)
						{
							break;
						}
						if (i >= NumOfMessage)
						{
							Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl.ReceivedMessageList.mDequeueMessages fatal error occured.");
							break;
						}

						ReceiviedMessage TempM = new ReceiviedMessage((ReceiviedMessage)TempHdr.Data);
						TempList[i] = TempM.mGetMessage();
						iCurrentMessageCharNum -= TempM.mGetMessageCharLength();
						// The copy is used as a key; the list matches it by serial number through
						// mCompareIndex.
						dtMessageList.mDeleteData(TempM);
						TempM.Dispose();
						TempM = null;
						i++;
					}
					Messages = TempList;


					// Result 2 still returns the messages; it only tells GetMessageData to set its
					// overflowed flag.
					if (bTempOverflow)
					{
						return 2;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// 受信したメッセージの実装です。
		/// </summary>
		class ReceiviedMessage : IDisposable, IDataNode
		{
			//
			// Type
			//

			//
			// Const
			//

			//
			// Delegates
			//

			//
			// Prorerty
			//


			//
			// Methods
			//

			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public ReceiviedMessage()
			{
				// A serial number of -1 marks an instance that was not created through the
				// numbering constructor.
				mInitialize();
			}

			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public ReceiviedMessage(int iInMessageCount)
				: this()
			{
				iMessageCount = iInMessageCount;
			}


			/// <summary>
			/// メッセージの通し番号です。
			/// </summary>
			int iMessageCount;
			/// <summary>
			/// メッセージ種類です。
			/// </summary>
			int iMessageKind;
			/// <summary>
			/// メッセージ本文です。
			/// </summary>
			string strMeassage;


			/// <summary>
			/// Disposedフラグです。
			/// </summary>
			private bool bDisposed;


			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// Disposeメソッドの実体です。
			/// </summary>
			protected virtual void Dispose(bool bDisposing)
			{
				// There is nothing to release; only the flag is set.
				if (bDisposed)
				{
					return;
				}

				bDisposed = true;
			}


			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public ReceiviedMessage(ReceiviedMessage Object)
			{
				// Copies serial number, kind and text, the same fields mCopy takes. The list
				// relies on this to create and duplicate nodes.
				mCopy(Object);
			}


			/// <summary>
			/// メンバの実質的に評価できる情報を複製します
			/// </summary>
			/// <param name="Object">複製元オブジェクト</param>
			public void mCopy(ReceiviedMessage Object)
			{
				// This is a plain field copy. The text is shared, which is harmless because
				// strings are immutable.
				iMessageCount = Object.iMessageCount;
				iMessageKind = Object.iMessageKind;
				strMeassage = Object.strMeassage;
			}
			/// <summary>
			/// メンバを初期化します
			/// </summary>
			public void mInitialize()
			{
				iMessageCount = -1;
				iMessageKind = 0;
				strMeassage = "";
			}


			/// <summary>
			/// インデックスの比較を行います。
			/// </summary>
			/// <param name="CompareTo">比較するオブジェクト</param>
			/// <returns>右辺が大きい（{ -1 < 0 < 1 }）の戻り値で数値が返される。</returns>
			public int mCompareIndex(IDataNode CompareTo)
			{
				// Messages are ordered and matched only by serial number. Kind and text play no
				// part.
				ReceiviedMessage TempCom = (ReceiviedMessage)CompareTo;

				//
				// 比較
				//

				if (this.iMessageCount < TempCom.iMessageCount)
				{
					return -1;
				}
				else if (this.iMessageCount > TempCom.iMessageCount)
				{
					return 1;
				}

				return 0;
			}


			/// <summary>
			/// データを複製します。
			/// </summary>
			/// <param name="Original">複製元オブジェクト</param>
			public void mCopyData(IDataNode Original)
			{
				mCopy((ReceiviedMessage)Original);
			}


			/// <summary>
			/// データを初期して：生成します
			/// </summary>
			/// <returns>生成したオブジェクト（アップキャスト済み）</returns>
			public object mCreateNewInstance()
			{
				return new ReceiviedMessage();
			}


			/// <summary>
			/// データを複製して：複製したオブジェクト
			/// </summary>
			/// <returns>複製したオブジェクト（アップキャスト済み）</returns>
			public object mCopyInstance()
			{
				return new ReceiviedMessage(this);
			}
			/// <summary>
			/// 受信したメッセージをセットします。
			/// </summary>
			public int mSetMessage(int iInMessageKind, string strInMessageText)
			{
				iMessageKind = iInMessageKind;
				strMeassage = strInMessageText;
				return 0;
			}


			/// <summary>
			/// メッセージを返します
			/// </summary>
			/// <returns>受信メッセージ</returns>
			public ExtReceiveMessage mGetMessage()
			{
				ExtMessageKind MesKind = ExtMessageKind.Unknown;
				try
				{
					MesKind = (ExtMessageKind)iMessageKind;
				}
				catch (Exception)
				{
					MesKind = ExtMessageKind.Unknown;
				}
				return new ExtReceiveMessage(MesKind, strMeassage);
			}


			/// <summary>
			/// メッセージの文字数を返します。
			/// </summary>
			public int mGetMessageCharLength()
			{
				// This is UTF-16 length, the same unit mQueureMessage uses to charge the budget.
				return strMeassage.Length;
			}
		}

		/// <summary>
		/// 送信メディアデータリスト状態実装です。
		/// </summary>
		class SendingMediaDataList : IDisposable
		{
			//
			// Type
			//

			//
			// Const
			//

			//
			// Delegates
			//

			//
			// Prorerty
			//


			//
			// Methods
			//

			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public SendingMediaDataList()
			{
				// Limits stay 0 until mPrepare. The list has its own lock because SetMediaData
				// runs on the host thread while fragments are taken on the session thread.
				iMediaDataStockMaxNum = 0;
				iMediaFragmentDataMaxSize = 0;
				dtSendingMediaData = new DataStructure();
				mrDataLock = new MemoryResourceManager(1);
			}


			/// <summary>
			/// データリストです。
			/// </summary>
			DataStructure dtSendingMediaData;

			/// <summary>
			/// 送信メディアデータストック数の最大値です。
			/// </summary>
			int iMediaDataStockMaxNum;

			/// <summary>
			/// メディアデータフラグメント最大長です。
			/// </summary>
			int iMediaFragmentDataMaxSize;

			/// <summary>
			/// データロックです。
			/// </summary>
			MemoryResourceManager mrDataLock;



			/// <summary>
			/// Disposedフラグです。
			/// </summary>
			private bool bDisposed;


			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// Disposeメソッドの実体です。
			/// </summary>
			protected virtual void Dispose(bool bDisposing)
			{
				if (bDisposed)
				{
					return;
				}
				if (bDisposing)
				{
					mDeleteAllMediaData();
					dtSendingMediaData.Dispose();
					dtSendingMediaData = null;
					mrDataLock = null;
				}

				bDisposed = true;
			}





			/// <summary>
			/// パラメータを初期化します。
			/// </summary>
			public Int32 mPrepare(Int32 iInMediaDataStockMaxNum, Int32 iInMediaFragmentDataMaxSize)
			{
				// There is no validation here. The owner passes a stock count in 1..100 and a 64
				// KiB fragment size.
				this.iMediaDataStockMaxNum = iInMediaDataStockMaxNum;
				this.iMediaFragmentDataMaxSize = iInMediaFragmentDataMaxSize;


				return 0;
			}


			/// <summary>
			/// ストック可能な上限数を返します。
			/// </summary>
			/// <returns>ストック可能な上限数</returns>
			public int mGetMaxStockNum()
			{
				return iMediaDataStockMaxNum;
			}


			/// <summary>
			/// キュー内に空きがあるストック数を返します。
			/// </summary>
			public int mGetFreeStockNum()
			{
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					// For example, with 5 slots and 3 queued entries the result is 2. The count is
					// read under the lock.
					return iMediaDataStockMaxNum - dtSendingMediaData.mGetDataNum();
				}
			}


			/// <summary>
			/// 送信メディアデータをキューに追加します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mSetSendingMediaData(ExtSendMediaData InMediaData)
			{
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					// A full queue returns 1, which SetMediaData reports as false. No entry is
					// replaced.
					if (iMediaDataStockMaxNum - dtSendingMediaData.mGetDataNum() <= 0)
					{
						return 1;
					}
					SendingMediaData ThisObject = new SendingMediaData();
					ThisObject.mSetSendingMediaData(InMediaData);
					// Entries are inserted in the order mCompareIndex defines: by timestamp, then
					// by media name. The head is always the entry compared lowest, not the one
					// queued first.
					dtSendingMediaData.mAddDataWithSort(ThisObject);
					ThisObject.Dispose();
				}
				return 0;
			}

			/// <summary>
			/// メディアデータフラグメントデータの取得と，その能ディアデータフラグメントの現在の断片情報を更新します。
			/// </summary>
			/// <returns>成功なら0 送信データなしなら1 それ以外 0以外</returns>
			public Int32 mGetFragmentMediaData(byte[] SendDataBytes, Int32 iStartIndex, ref Int32 iOutDataLength)
			{
				// Each call writes the next fragment of the head entry and returns 0 while
				// anything was written, 1 when the queue is empty, or 2 on error. When a fragment
				// completes its entry, the media buffer is released and the entry is removed. That
				// last fragment is still returned and sent.
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					if (dtSendingMediaData.mGetDataNum() <= 0)
					{
						iOutDataLength = 0;
						return 1;
					}
					DataIndex TempHdr = null;
					dtSendingMediaData.mGetListHeadHdr(ref TempHdr);
					SendingMediaData ThisObject = (SendingMediaData)TempHdr.Data;

					// Example: a 150000-byte medium with 65536-byte fragments gives 65536, 65536
					// and then 18928 bytes. The third call reports completion.
					Int32 iFunctionResult = ThisObject.mGetMediaFragmentDataArray(iMediaFragmentDataMaxSize, SendDataBytes, iStartIndex, ref iOutDataLength);
					if (iFunctionResult != 0)
					{
						//送信完了
						if (iFunctionResult == 1)
						{
							ThisObject.mReleaseSendingMediaData();
							// The removal key is a copy with the same timestamp and media name,
							// since mDeleteData matches through mCompareIndex.
							SendingMediaData ThisObject2 = new SendingMediaData((SendingMediaData)TempHdr.Data);
							dtSendingMediaData.mDeleteData(ThisObject2);
							ThisObject2.Dispose();
							ThisObject2 = null;
						}
						else
						{
							// A fragment that cannot be built returns 2. The caller treats this as
							// fatal and leaves the entry in the queue.
							Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.SendingMediaDataList.mGetFragmentMediaData SendDataBytesHdr.Length is less.");
							return 2;
						}
					}
				}
				return 0;
			}



			/// <summary>
			/// 全てのメディアデータと，各メディアデータ実装をDeleteし，初期化します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mDeleteAllMediaData()
			{
				// Each entry's byte reference is handed back through ReleaseMediaDataHdr before
				// the list is cleared. EndConnect and Dispose both call this, so queued media is
				// released on shutdown.
				using (new MemoryResourceAutoLock(mrDataLock))
				{
					//全てのデータの参照設定を解除
					DataIndex hdrMediaData = null;
					dtSendingMediaData.mGetListHeadHdr(ref hdrMediaData);
					while (hdrMediaData != null)
					{
						((SendingMediaData)hdrMediaData.Data).mReleaseSendingMediaData();
						hdrMediaData.mGetNext(ref hdrMediaData);
					}

					//リスト自体のアイテム削除
					dtSendingMediaData.mDeleteAllData();
				}
				return 0;
			}

		}

		/// <summary>
		/// 送信したメディアデータの実装です。
		/// </summary>
		class SendingMediaData : IDisposable, IDataNode
		{
			//
			// Type
			//

			//
			// Const
			//

			/// <summary>
			/// メディア名の最大サイズです。
			/// </summary>
			const int iMAX_MEDIANAME_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iMAX_MEDIANAME_SIZE;
			/// <summary>
			/// メディアデータの最大サイズです。
			/// WARRING:この値が変更された時は，mSetInitialMediaParameterメソッドにコールする箇所があるので，その実装を確認してください。
			/// </summary>
			const int iMAX_MEDIA_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iMAX_MEDIA_SIZE;

			/// <summary>
			/// フラグメント送信時に1回で送信可能な最大Byte数です。
			/// </summary>
			const int iMAX_MEDIA_FRAGMENT_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iMAX_MEDIA_FRAGMENT_SIZE;



			//
			// Delegates
			//

			//
			// Prorerty
			//


			//
			// Methods
			//

			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public SendingMediaData()
			{
				// Fields start empty until mSetSendingMediaData fills them from an
				// ExtSendMediaData.
				mInitialize();
			}


			/// <summary>
			/// メディアのタイムスタンプです。
			/// </summary>
			long diMediaTimestamp;
			/// <summary>
			/// メディア名です。
			/// </summary>
			string strMediaName;
			/// <summary>
			/// メディアデータの全体サイズです。
			/// </summary>
			int iMediaDataTotalSize;
			/// <summary>
			/// 送信済みのサイズです。
			/// </summary>
			int iMediaDataSentSize;
			/// <summary>
			/// 送信メディアデータです。
			/// </summary>
			ExtSendMediaData MediaData;
			/// <summary>
			/// 送信メディアデータのバイト配列です。
			/// </summary>
			byte[] MediaDataBytes;



			/// <summary>
			/// Disposedフラグです。
			/// </summary>
			private bool bDisposed;


			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// Disposeメソッドの実体です。
			/// </summary>
			protected virtual void Dispose(bool bDisposing)
			{
				// There is nothing to release here; the media reference is returned only through
				// mReleaseSendingMediaData.
				if (bDisposed)
				{
					return;
				}

				bDisposed = true;
			}



			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public SendingMediaData(SendingMediaData Object)
			{
				// This copy constructor is used to build removal keys and node duplicates. The
				// copy shares the source's media object and byte array.
				mCopy(Object);
			}



			/// <summary>
			/// メンバの実質的に評価できる情報を複製します
			/// </summary>
			/// <param name="Object">複製元オブジェクト</param>
			public void mCopy(SendingMediaData Object)
			{
				// The progress counter is copied as well, so a copy used as a removal key matches
				// the live entry field for field.
				diMediaTimestamp = Object.diMediaTimestamp;
				strMediaName = Object.strMediaName;
				iMediaDataTotalSize = Object.iMediaDataTotalSize;
				iMediaDataSentSize = Object.iMediaDataSentSize;
				MediaData = Object.MediaData;
				MediaDataBytes = Object.MediaDataBytes;

			}
			/// <summary>
			/// メンバを初期化します
			/// </summary>
			public void mInitialize()
			{
				diMediaTimestamp = 0;
				strMediaName = "";
				iMediaDataTotalSize = 0;
				iMediaDataSentSize = 0;
				MediaData = null;
				MediaDataBytes = null;
			}


			/// <summary>
			/// インデックスの比較を行います。
			/// </summary>
			/// <param name="CompareTo">比較するオブジェクト</param>
			/// <returns>右辺が大きい（{ -1 < 0 < 1 }）の戻り値で数値が返される。</returns>
			public int mCompareIndex(IDataNode CompareTo)
			{
				// Ordering is by timestamp, then by ordinal media-name comparison through
				// MP.mCompareString_Ordinal. Two entries with the same timestamp and name compare
				// equal.
				SendingMediaData TempCom = (SendingMediaData)CompareTo;

				//
				// 比較
				//

				if (this.diMediaTimestamp < TempCom.diMediaTimestamp)
				{
					return -1;
				}
				else if (this.diMediaTimestamp > TempCom.diMediaTimestamp)
				{
					return 1;
				}

				int iTempResult = MP.mCompareString_Ordinal(this.strMediaName, TempCom.strMediaName);
				if (iTempResult != 0)
				{
					return iTempResult;
				}

				return 0;
			}


			/// <summary>
			/// データを複製します。
			/// </summary>
			/// <param name="Original">複製元オブジェクト</param>
			public void mCopyData(IDataNode Original)
			{
				mCopy((SendingMediaData)Original);
			}


			/// <summary>
			/// データを初期して：生成します
			/// </summary>
			/// <returns>生成したオブジェクト（アップキャスト済み）</returns>
			public object mCreateNewInstance()
			{
				return new SendingMediaData();
			}


			/// <summary>
			/// データを複製して：複製したオブジェクト
			/// </summary>
			/// <returns>複製したオブジェクト（アップキャスト済み）</returns>
			public object mCopyInstance()
			{
				return new SendingMediaData(this);
			}





			/// <summary>
			/// 送信メディアデータのセットをします。
			/// 保持用のデータは，このデータを使用し続けている間，null参照が設定されないため，ガベージコレクションを阻害します。
			/// このメソッドで，送信用MediaDataのデータの諸元をセットします。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public int mSetSendingMediaData(ExtSendMediaData InSendingMediaData)
			{
				// Timestamp, name, length and the byte array are read once here. The entry keeps
				// the ExtSendMediaData and its bytes referenced until released, and sending starts
				// from offset 0.
				if (InSendingMediaData == null)
				{
					Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl.SendingMediaData.mSetSendingMediaData fatal error occured.");
					return 128;
				}

				this.diMediaTimestamp = InSendingMediaData.GetTimeStamp();
				this.strMediaName = InSendingMediaData.GetMediaName();
				this.iMediaDataTotalSize = InSendingMediaData.GetMediaDataLength();
				this.MediaData = InSendingMediaData;
				this.MediaDataBytes = InSendingMediaData.GetMediaDataHdr();
				this.iMediaDataSentSize = 0;

				return 0;
			}



			/// <summary>
			/// データ保持用コレクションのメディアデータ保持の参照設定を解除します。
			/// ロック処理は，呼び元で行ってください。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public int mReleaseSendingMediaData()
			{
				// The caller must hold the list lock. The byte reference is handed back to the
				// media object through a ref parameter.
				MediaData.ReleaseMediaDataHdr(ref MediaDataBytes);
				return 0;
			}


			/// <summary>
			/// メディアデータフラグメントを配列で取得し，各インスタンスフィールドの値を更新します。
			/// </summary>
			/// <returns>続きのデータがある 0, 終端 1, それ以外 0以外</returns>
			public int mGetMediaFragmentDataArray(int iInMaxFragmentSize, byte[] SendDataBytesHdr, int iStartIndex, ref int iOutDataLength)
			{
				// Fragment layout after the header: a name-length int, the UTF-8 name, the total
				// size, the timestamp, the fragment size, and then the data. The fragment holds
				// the remaining bytes, capped at iInMaxFragmentSize. The result is 0 while more
				// remains, 1 when this fragment completes the medium, and 2 or 128 on error.
				if (SendDataBytesHdr == null)
				{
					Debug.mWriteComment(Debug.enSpace.ERR, "ExtMediaDataServerControl.SendingMediaData.mGetMediaFragmentDataArray SendDataBytesHdr is null.");
					return 128;
				}

				int iFragmentDataSize = 0;
				if (iInMaxFragmentSize <= (this.iMediaDataTotalSize - this.iMediaDataSentSize))
				{
					iFragmentDataSize = iInMaxFragmentSize;
				}
				else
				{
					iFragmentDataSize = (this.iMediaDataTotalSize - this.iMediaDataSentSize);
				}


				// Media over 200 MiB, fragments over 64 KiB and names over 1024 UTF-8 bytes are
				// refused, which keeps each frame within the 128 KiB send buffer.
				if (this.iMediaDataTotalSize > iMAX_MEDIA_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.SendingMediaData.mGetMediaFragmentDataArray iMediaDataTotalSize. is over");
					return 2;
				}
				if (iFragmentDataSize > iMAX_MEDIA_FRAGMENT_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.SendingMediaData.mGetMediaFragmentDataArray iFragmentDataSize. is over");
					return 2;
				}

				byte[] MedNameBytes = System.Text.Encoding.UTF8.GetBytes(this.strMediaName);
				if (MedNameBytes.Length > iMAX_MEDIANAME_SIZE)
				{
					return 2;
				}

				byte[] MedNameSizeBytes = WebBitConvert.mGetBytes(MedNameBytes.Length);
				byte[] MedTotalDataSizeBytes = WebBitConvert.mGetBytes(this.iMediaDataTotalSize);
				byte[] MedTimeSpanBytes = WebBitConvert.mGetBytes(this.diMediaTimestamp);
				byte[] FragmentMedSizeBytes = WebBitConvert.mGetBytes(iFragmentDataSize);


				int iTotalByteSize = MedNameSizeBytes.Length + MedNameBytes.Length + MedTotalDataSizeBytes.Length + MedTimeSpanBytes.Length + FragmentMedSizeBytes.Length + iFragmentDataSize;

				// The space check is relative to iStartIndex, because the header already occupies
				// the front of the buffer.
				if (SendDataBytesHdr.Length - iStartIndex < iTotalByteSize)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.SendingMediaData.mGetMediaFragmentDataArray SendDataBytesHdr.Length is less.");
					return 2;
				}
				int StartIndex = iStartIndex;
				for (int i = 0; i < MedNameSizeBytes.Length; i++)
				{
					SendDataBytesHdr[StartIndex] = MedNameSizeBytes[i];
					StartIndex++;
				}

				for (int i = 0; i < MedNameBytes.Length; i++)
				{
					SendDataBytesHdr[StartIndex] = MedNameBytes[i];
					StartIndex++;
				}

				for (int i = 0; i < MedTotalDataSizeBytes.Length; i++)
				{
					SendDataBytesHdr[StartIndex] = MedTotalDataSizeBytes[i];
					StartIndex++;
				}

				for (int i = 0; i < MedTimeSpanBytes.Length; i++)
				{
					SendDataBytesHdr[StartIndex] = MedTimeSpanBytes[i];
					StartIndex++;
				}

				for (int i = 0; i < FragmentMedSizeBytes.Length; i++)
				{
					SendDataBytesHdr[StartIndex] = FragmentMedSizeBytes[i];
					StartIndex++;
				}


				try
				{
					// The data is copied from the current offset, so successive calls walk through
					// the byte array without overlap.
					Array.Copy(this.MediaDataBytes, this.iMediaDataSentSize, SendDataBytesHdr, StartIndex, iFragmentDataSize);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.SendingMediaData.mGetMediaFragmentDataArray SendDataBytesHdr is not created. ->" + e.Message);
					return 2;
				}
				StartIndex += iFragmentDataSize;

				// The absolute end index is returned, not the fragment length. The caller uses it
				// directly as the frame length.
				iOutDataLength = StartIndex;


				//送信完了を比較で調べて終了フラグを入れる。
				this.iMediaDataSentSize += iFragmentDataSize;
				if (this.iMediaDataSentSize >= this.iMediaDataTotalSize)
				{
					return 1;
				}


				return 0;
			}
		}


		/// <summary>
		/// [SendMediaData]状態時の実行情報です。
		/// </summary>
		class SendMediaDataArgs : IDisposable
		{
			//
			// Const
			//







			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public SendMediaDataArgs()
			{
				// The stopwatch measures how long the session has sent nothing while streaming. It
				// decides when to send a Nothing frame.
				swNoSendDataTimeoutTimer = new StopWatchN();
			}


			/// <summary>
			/// Disposedフラグです。
			/// </summary>
			private bool bDisposed;


			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// Disposeメソッドの実体です。
			/// </summary>
			protected virtual void Dispose(bool bDisposing)
			{
				// The timer is dropped only on the explicit path. After that,
				// mGetNoSendDataTimeoutTimerHdr throws.
				if (bDisposed)
				{
					return;
				}
				if (bDisposing)
				{
					swNoSendDataTimeoutTimer = null;
				}

				bDisposed = true;
			}


			/// <summary>
			/// Restarted by StartSendMediaData, by each sent fragment, while the connection still
			/// has unsent bytes, and after each Nothing frame.
			/// </summary>
			StopWatchN swNoSendDataTimeoutTimer;

			/// <summary>
			/// The loop disposes these arguments only after its last state step, so this check
			/// guards against use after the loop ends.
			/// </summary>
			public StopWatchN mGetNoSendDataTimeoutTimerHdr()
			{
				if (bDisposed)
				{
					throw new ObjectDisposedException(this.GetType().FullName);
				}

				return this.swNoSendDataTimeoutTimer;
			}
		}



		/// <summary>
		/// 通信データヘッダの作成のためのクラスです。
		/// </summary>
		class DataCreator : IDisposable
		{
			//
			// Const
			//

			/// <summary>
			/// 送信用一時データ保持クラスのTempの最大サイズです。Nothingのみの送信データは16バイトです。
			/// WARRING:変更時は，通信クライアント側の値と，その他変更箇所があるので，慎重に修正してください。
			/// </summary>
			const int iMAX_BUFFER_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iMAX_MEDIA_FRAGMENT_SIZE * 2;
			/// <summary>
			/// iMAX_BUFFER_SIZEと同じです。
			/// </summary>
			const int iMAX_SIZE_OF_ALL = ExtMediaDataServerControl.CommServerDataSizes.iMAX_MEDIA_FRAGMENT_SIZE * 2;

			/// <summary>
			/// バイトデータに記入する固定値です。
			/// </summary>
			const int iFIXED_VALUE_SERVER_SEND = 1467504628;
			/// <summary>
			/// バイトデータに記入するデータベージョンです。
			/// </summary>
			const int iPROPERTY_VERSION = 1;

			/// <summary>
			/// ソース名の最大サイズです。
			/// </summary>
			const int iSOURCENAME_MAX_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iSOURCENAME_MAX_SIZE;
			/// <summary>
			/// メディア名の最大数です。
			/// </summary>
			const int iMAX_MEDIANAME_NUM = ExtMediaDataServerControl.CommServerDataSizes.iMAX_MEDIANAME_NUM;
			/// <summary>
			/// メディア名の最大サイズです。
			/// </summary>
			const int iMAX_MEDIANAME_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iMAX_MEDIANAME_SIZE;
			/// <summary>
			/// メッセージテキストの最大サイズです。
			/// </summary>
			const int iRESPONSE_MESSAGE_MAX_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iRESPONSE_MESSAGE_MAX_SIZE;
			/// <summary>
			/// サポートバージョンの最大サイズです。
			/// </summary>
			const int iRESPONSE_SUPPORTEDVERSION_MAX_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iRESPONSE_SUPPORTEDVERSION_MAX_SIZE;


			//
			// Property
			//




			/// <summary>
			/// ソース名です。
			/// </summary>
			string strSourceName;


			/// <summary>
			/// 送信データのシーケンス番号です。
			/// </summary>
			int iCurrentSeqNo;


			/// <summary>
			/// コンストラクタです。
			/// </summary>
			public DataCreator()
			{
				// Outgoing sequence numbers start at 1 and are taken one per header written.
				this.iCurrentSeqNo = 1;
				this.strSourceName = "";
			}



			/// <summary>
			/// Disposedフラグです。
			/// </summary>
			private bool bDisposed;


			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// Disposeメソッドの実体です。
			/// </summary>
			protected virtual void Dispose(bool bDisposing)
			{
				if (bDisposed)
				{
					return;
				}


				// There are no resources; only the flag is set.
				bDisposed = true;
			}






			/// <summary>
			/// 送信ソース名を変更します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mSetSourceName(string strInSourceName)
			{
				// Every header built after this call carries the new name. The session sets it
				// once per client, when the first request is read.
				this.strSourceName = strInSourceName;

				return 0;
			}

			/// <summary>
			/// テンポラリバッファを作成します。
			/// </summary>
			/// <returns>テンポラリバッファのbyte配列</returns>
			public static byte[] CreateBufferByte()
			{
				// The buffer holds 131072 bytes, twice the maximum fragment. Every builder method
				// here refuses a buffer of any other length.
				return new byte[iMAX_BUFFER_SIZE];
			}


			/// <summary>
			/// Headerデータをバッファに書き込みます。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mSetHeaderDataToBuffer(byte[] Buffer, CommunicationDataKind dkDataKind, ref Int32 iOutContentStartIndex)
			{
				// Header layout: fixed value, a 4-byte total-size placeholder, version, sequence
				// number, name length, UTF-8 source name, and data kind. The index just past the
				// header is returned for the payload. The total size must be filled in afterwards
				// by mSetDataSizeToBuffer.
				if (Buffer == null)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mSetHeaderDataToBuffer Buffer is not null.");
					return 1;
				}
				if (Buffer.Length != iMAX_BUFFER_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mSetHeaderDataToBuffer Buffer size is wrong.");
					return 1;
				}


				byte[] FixedValueBytes = WebBitConvert.mGetBytes(iFIXED_VALUE_SERVER_SEND);
				byte[] VerType = WebBitConvert.mGetBytes(iPROPERTY_VERSION);
				byte[] SeqNoType = WebBitConvert.mGetBytes(this.iCurrentSeqNo);

				byte[] SourceNameBytes = System.Text.Encoding.UTF8.GetBytes(this.strSourceName);
				// Source names over 2048 UTF-8 bytes cannot be sent, and no sequence number is
				// used up in that case.
				if(SourceNameBytes.Length > iSOURCENAME_MAX_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mSetHeaderDataToBuffer SourceName is too large.");
					return 1;
				}

				byte[] SoureceNameLengthBytesType = WebBitConvert.mGetBytes(SourceNameBytes.Length);

				Int32 iContentTypeByte = (Int32)dkDataKind;
				byte[] ContentTypeBytes = WebBitConvert.mGetBytes(iContentTypeByte);


				// The literal 4 stands for the size placeholder, which has no byte array of its
				// own.
				if (FixedValueBytes.Length + 4 + VerType.Length + SeqNoType.Length
					+ SoureceNameLengthBytesType.Length + SourceNameBytes.Length
					+ ContentTypeBytes.Length
					> Buffer.Length)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mSetHeaderDataToBuffer Buffer size is too small.");
					return 1;
				}



				//抽象したバイト配列に格納
				Int32 ByteArrayIndex = 0;

				for (int i = 0; i < FixedValueBytes.Length; i++)
				{
					Buffer[ByteArrayIndex] = FixedValueBytes[i];
					ByteArrayIndex++;
				}

				//全体サイズフィールドを後ほど格納するために，あえてスキップしています。
				for (int i = 0; i < 4; i++)
				{
					// These bytes stay zero until mSetDataSizeToBuffer overwrites offsets 4–7 with
					// the final frame length.
					Buffer[ByteArrayIndex] = 0;
					ByteArrayIndex++;
				}

				for (int i = 0; i < VerType.Length; i++)
				{
					Buffer[ByteArrayIndex] = VerType[i];
					ByteArrayIndex++;
				}

				for (int i = 0; i < SeqNoType.Length; i++)
				{
					Buffer[ByteArrayIndex] = SeqNoType[i];
					ByteArrayIndex++;
				}

				for (int i = 0; i < SoureceNameLengthBytesType.Length; i++)
				{
					Buffer[ByteArrayIndex] = SoureceNameLengthBytesType[i];
					ByteArrayIndex++;
				}
				for (int i = 0; i < SourceNameBytes.Length; i++)
				{
					Buffer[ByteArrayIndex] = SourceNameBytes[i];
					ByteArrayIndex++;
				}

				for (int i = 0; i < ContentTypeBytes.Length; i++)
				{
					Buffer[ByteArrayIndex] = ContentTypeBytes[i];
					ByteArrayIndex++;
				}

				iOutContentStartIndex = ByteArrayIndex;


				//シーケンス番号の更新
				this.iCurrentSeqNo++;
				if (this.iCurrentSeqNo > 10000)
				{
					this.iCurrentSeqNo = 1;
				}

				return 0;
			}

			/// <summary>
			/// バッファに全体サイズを設定します。
			/// </summary>
			/// <returns>成功なら0</returns>
			public Int32 mSetDataSizeToBuffer(byte[] Buffer, Int32 iDataLength)
			{
				// This must be called after mSetHeaderDataToBuffer, because it overwrites only
				// bytes 4–7. The value is the whole frame length, header included, and may not
				// exceed 131072.
				if (Buffer == null)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mSetDataSizeToBuffer Buffer is not null.");
					return 1;
				}
				if (Buffer.Length != iMAX_BUFFER_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mSetDataSizeToBuffer Buffer size is wrong.");
					return 1;
				}
				if (iDataLength > iMAX_BUFFER_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mSetDataSizeToBuffer iDataLength is over.");
					return 1;
				}

				byte[] DataSizeBytes = WebBitConvert.mGetBytes(iDataLength);

				int BufferIndex = 4;//4バイト目から上書きしていく。
				for (int i = 0; i < DataSizeBytes.Length; i++)
				{
					Buffer[BufferIndex] = DataSizeBytes[i];
					BufferIndex++;
				}

				return 0;
			}


			/// <summary>
			/// MediaParameterデータをセットします。
			/// </summary>
			/// <param name="Buffer"> sizeはiMAX_BUFFER_SIZE 固定。</param>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mCreateMediaParametertData(byte[] Buffer, string[] MediaNames, ref Int32 iOutDataLength)
			{
				// Payload layout: a name count, then for each name its length and UTF-8 bytes. A
				// null list sends count 0, and null entries are sent as empty names. Example:
				// ["a", "bc"] gives 4 + (4+1) + (4+2) = 15 payload bytes.
				if (Buffer == null)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateMediaParametertData Buffer is not null.");
					return 1;
				}
				if (Buffer.Length != iMAX_BUFFER_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateMediaParametertData Buffer size is wrong.");
					return 1;
				}
				// At most 16 names are allowed, each at most 1024 bytes, so the payload stays well
				// inside the buffer.
				if (MediaNames != null && MediaNames.Length > iMAX_MEDIANAME_NUM)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateMediaParametertData MediaNames count is wrong.");
					return 1;
				}




				int iTempArrayNum = 0;
				int iNumOfList = 0;
				if (MediaNames != null)
				{
					iNumOfList = MediaNames.Length;
				}
				byte[] NumOfListBytes = WebBitConvert.mGetBytes(iNumOfList);
				iTempArrayNum += 4;


				//ストリーム名の配列を用意
				byte[][] MediaNamelistListBytes = new byte[iNumOfList][];
				byte[][] MediaNamelistListLengthBytes = new byte[iNumOfList][];

				for (int i = 0; i < iNumOfList; i++)
				{
					if (MediaNames[i] == null)
					{
						MediaNamelistListBytes[i] = System.Text.Encoding.UTF8.GetBytes("");
					}
					else
					{
						MediaNamelistListBytes[i] = System.Text.Encoding.UTF8.GetBytes(MediaNames[i]);
					}

					iTempArrayNum += MediaNamelistListBytes[i].Length;
					if (MediaNamelistListBytes[i].Length > iMAX_MEDIANAME_SIZE)
					{
						Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateMediaParametertData MediaName length is wrong.");
						return 1;
					}

					MediaNamelistListLengthBytes[i] = WebBitConvert.mGetBytes(MediaNamelistListBytes[i].Length);
					iTempArrayNum += 4;
				}


				//用意完了
				byte[] MediaParameterData = new byte[iTempArrayNum];
				int StartIndex = 0;

				for (int i = 0; i < NumOfListBytes.Length; i++)
				{
					MediaParameterData[StartIndex] = NumOfListBytes[i];
					StartIndex++;
				}
				for (int i = 0; i < iNumOfList; i++)
				{
					for (int j = 0; j < MediaNamelistListLengthBytes[i].Length; j++)
					{
						MediaParameterData[StartIndex] = MediaNamelistListLengthBytes[i][j];
						StartIndex++;
					}
					for (int j = 0; j < MediaNamelistListBytes[i].Length; j++)
					{
						MediaParameterData[StartIndex] = MediaNamelistListBytes[i][j];
						StartIndex++;
					}
				}



				//ヘッダー作成
				Int32 iTempIndex = 0;
				// The header is written only after the payload was built, so a rejected name list
				// uses up no sequence number.
				if (this.mSetHeaderDataToBuffer(Buffer, CommunicationDataKind.MediaParameter, ref iTempIndex) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateMediaParametertData mSetHeaderDataToBuffer error.");
					return 1;
				}



				try
				{
					Array.Copy(MediaParameterData, 0, Buffer, iTempIndex, MediaParameterData.Length);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateMediaParametertData Array.Copy error. ->" + e.Message);
					return 1;
				}


				// The frame length is the header plus the payload. That figure is stored at offset
				// 4 and handed back for sending.
				Int32 iContentLength = iTempIndex + MediaParameterData.Length;

				if (this.mSetDataSizeToBuffer(Buffer, iContentLength) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateMediaParametertData mSetDataSizeToBuffer error.");
					return 1;
				}

				iOutDataLength = iContentLength;
				return 0;
			}


			/// <summary>
			/// 応答データをセットします。
			/// </summary>
			/// <param name="Buffer"> sizeはiMAX_BUFFER_SIZE 固定。</param>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public Int32 mCreateResponseData(byte[] Buffer, CommunicationResponse crResponse, Int32 iResponseSeqNo, byte[] ResponseData, ref Int32 iOutDataLength)
			{
				// Response payload: the response kind, the client sequence number being answered,
				// and then the optional kind-specific data. A null ResponseData sends only the
				// first two fields.
				if (Buffer == null)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateResponseData Buffer is not null.");
					return 1;
				}
				if (Buffer.Length != iMAX_BUFFER_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateResponseData Buffer size is wrong.");
					return 1;
				}



				byte[] ResponseKindBytes = WebBitConvert.mGetBytes((Int32)crResponse);
				byte[] ResponseSeqNoBytes = WebBitConvert.mGetBytes(iResponseSeqNo);
				Int32 iResponseDataSize = 0;
				if (ResponseData != null)
				{
					iResponseDataSize = ResponseData.Length;
				}

				byte[] MediaParameterData = new byte[ResponseKindBytes.Length + ResponseSeqNoBytes.Length + iResponseDataSize];
				int StartIndex = 0;
				for (int i = 0; i < ResponseKindBytes.Length; i++)
				{
					MediaParameterData[StartIndex] = ResponseKindBytes[i];
					StartIndex++;
				}
				for (int i = 0; i < ResponseSeqNoBytes.Length; i++)
				{
					MediaParameterData[StartIndex] = ResponseSeqNoBytes[i];
					StartIndex++;
				}
				if (ResponseData != null)
				{
					for (int i = 0; i < ResponseData.Length; i++)
					{
						MediaParameterData[StartIndex] = ResponseData[i];
						StartIndex++;
					}
				}



				//ヘッダー作成
				Int32 iTempIndex = 0;
				if (this.mSetHeaderDataToBuffer(Buffer, CommunicationDataKind.Response, ref iTempIndex) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateResponseData mSetHeaderDataToBuffer error.");
					return 1;
				}



				try
				{
					Array.Copy(MediaParameterData, 0, Buffer, iTempIndex, MediaParameterData.Length);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateResponseData Array.Copy error. ->" + e.Message);
					return 1;
				}


				Int32 iContentLength = iTempIndex + MediaParameterData.Length;

				if (this.mSetDataSizeToBuffer(Buffer, iContentLength) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateResponseData mSetDataSizeToBuffer error.");
					return 1;
				}

				iOutDataLength = iContentLength;


				return 0;
			}


			/// <summary>
			/// OrFailure　レスポンスを作成します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public static Int32 mCreateResponse_OkOrFailureMessage(string strMessage, ref byte[] OutMessageResponse)
			{
				// Builds the kind-specific data for OK and Failure responses. It is a
				// length-prefixed UTF-8 text, with null treated as empty and a limit of 8192
				// bytes. Example: "OK" becomes a length of 2 followed by 'O' and 'K'.
				byte[] byteMessage = null;
				if (strMessage == null)
				{
					byteMessage = System.Text.Encoding.UTF8.GetBytes("");
				}
				else
				{
					byteMessage = System.Text.Encoding.UTF8.GetBytes(strMessage);
				}
				if (byteMessage.Length > iRESPONSE_MESSAGE_MAX_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateResponse_OkOrFailureMessage byteMessage length error.");
					return 1;
				}
				byte[] byteMessageLength = WebBitConvert.mGetBytes(byteMessage.Length);

				byte[] MediaParameterData = new byte[byteMessageLength.Length + byteMessage.Length];
				Int32 StartIndex = 0;
				for (int i = 0; i < byteMessageLength.Length; i++)
				{
					MediaParameterData[StartIndex] = byteMessageLength[i];
					StartIndex++;
				}
				for (int i = 0; i < byteMessage.Length; i++)
				{
					MediaParameterData[StartIndex] = byteMessage[i];
					StartIndex++;
				}

				OutMessageResponse = MediaParameterData;

				return 0;
			}


			/// <summary>
			/// NotSupported　レスポンスを作成します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public static Int32 mCreateResponse_NotSupported(string strSupportVersion, ref byte[] OutSuppertedVersionResponse)
			{
				// The same length-prefixed shape as the OK/Failure message, here carrying the
				// supported version text with an 8192-byte limit.
				byte[] byteSupportVersion = null;
				if (strSupportVersion == null)
				{
					byteSupportVersion = System.Text.Encoding.UTF8.GetBytes("");
				}
				else
				{
					byteSupportVersion = System.Text.Encoding.UTF8.GetBytes(strSupportVersion);
				}
				if (byteSupportVersion.Length > iRESPONSE_SUPPORTEDVERSION_MAX_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.ExtMediaDataServerControl.mCreateResponse_NotSupported byteSupportVersion length error.");
					return 1;
				}
				byte[] byteSupportVersionLength = WebBitConvert.mGetBytes(byteSupportVersion.Length);

				byte[] MediaParameterData = new byte[byteSupportVersionLength.Length + byteSupportVersion.Length];
				Int32 StartIndex = 0;
				for (int i = 0; i < byteSupportVersionLength.Length; i++)
				{
					MediaParameterData[StartIndex] = byteSupportVersionLength[i];
					StartIndex++;
				}
				for (int i = 0; i < byteSupportVersion.Length; i++)
				{
					MediaParameterData[StartIndex] = byteSupportVersion[i];
					StartIndex++;
				}

				OutSuppertedVersionResponse = MediaParameterData;

				return 0;
			}
		}



		/// <summary>
		/// 受信データを解析します。
		/// </summary>
		static class DataParserTools
		{
			//
			// 定数
			//
			/// <summary>
			/// 受信データの先頭に記入される固定値です。
			/// </summary>
			private const Int32 iFIXED_VALUE = 1467504629;

			/// <summary>
			/// 通信データの最大サイズです。
			/// </summary>
			public const int iMAX_SIZE_OF_ALL = ExtMediaDataServerControl.CommClientDataSizes.iALLOFSIZE_MAX_SIZE;

			/// <summary>
			/// ソース名の最大サイズです。
			/// </summary>
			const int iSOURCENAME_MAX_SIZE = ExtMediaDataServerControl.CommClientDataSizes.iSOURCENAME_MAX_SIZE;





			/// <summary>
			/// データの配列に関する引数のチェックを行います。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			private static Int32 mCheckDataArgs(byte[] Bytes, Int32 iBeginIndex, Int32 iDataCount)
			{
				// Checks that the range [iBeginIndex, iBeginIndex + iDataCount) lies inside Bytes.
				// A negative count is rejected, which also catches payload sizes derived from a
				// too-small declared total.
				if (Bytes == null)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mCheckDataArgs Bytes is null.");
					return 1;
				}
				if (iBeginIndex < 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mCheckDataArgs iBeginIndex is error.");
					return 1;
				}
				if (iDataCount < 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mCheckDataArgs iDataCount is error.");
					return 1;
				}

				if (Bytes.Length < iBeginIndex + iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mCheckDataArgs iDataCount or iBeginIndex is error.");
					return 1;
				}


				return 0;
			}



			/// <summary>
			/// 受信データ内の各ヘッダーデータを解析します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public static int mParseExtHeaderParams(
				byte[] Bytes, Int32 iBeginIndex, Int32 iDataCount
				, ref Int32 iOutSizeOfAll
				, ref Int32 iOutRequestVersion
				, ref Int32 iOutSeqNo
				, ref string strOutSourceName
				, ref Int32 iOutRequestKind
				, ref Int32 iOutContainDataBeginIndex
				, ref Int32 iOutNextDataSize)
			{
				// Parses the client header: fixed value, total size, version, sequence number,
				// source-name length and name, and request kind. Returns 0 on success, 1 for bad
				// arguments or a truncated header, 2 for a wrong fixed value, an oversize total or
				// a bad name, 4 when fewer than 8 bytes are present, and 8 when the declared frame
				// has not fully arrived.
				if (DataParserTools.mCheckDataArgs(Bytes, iBeginIndex, iDataCount) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams Bytes is error.");
					return 1;
				}


				int iStartIndex = iBeginIndex;
				int iMaxIndex = 0;

				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					// -1 marks that no total size could be read yet; callers wait and poll again.
					iOutSizeOfAll = -1;
					return 4;
				}

				Int32 iFixedValue = WebBitConvert.mToInt32(Bytes, iStartIndex);
				iStartIndex += 4;
				// The first four bytes must match this class's fixed value for client frames.
				// Anything else is treated as corrupt, not incomplete.
				if (iFixedValue != iFIXED_VALUE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams FixedValue is error.");
					return 2;
				}


				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					iOutSizeOfAll = -1;
					return 4;
				}

				Int32 iSizeOfAll = WebBitConvert.mToInt32(Bytes, iStartIndex);
				iStartIndex += 4;
				// A declared size above 16384 bytes (the client limit) is rejected outright. Such
				// a frame could never fit the receive buffer.
				if (iSizeOfAll > iMAX_SIZE_OF_ALL)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams NonceSize is error.");
					return 2;
				}

				//ユーザー側で判定
				iOutSizeOfAll = iSizeOfAll;
				// Example: a frame declares 40 bytes but only 30 have arrived, so the result is 8
				// and the caller waits for more.
				if (iSizeOfAll > iDataCount)
				{
					return 8;
				}


				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams iDataCount is error. (1)");
					return 1;
				}

				Int32 iVersion = WebBitConvert.mToInt32(Bytes, iStartIndex);
				iStartIndex += 4;


				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams iDataCount is error. (2)");
					return 1;
				}
				Int32 iSeqNo = WebBitConvert.mToInt32(Bytes, iStartIndex);
				iStartIndex += 4;


				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams iDataCount is error. (3)");
					return 1;
				}
				Int32 iSourceNameLength = WebBitConvert.mToInt32(Bytes, iStartIndex);
				iStartIndex += 4;
				// Names over 2048 bytes are rejected. A negative length makes Encoding.GetString
				// throw, which is also reported as 2.
				if (iSourceNameLength > iSOURCENAME_MAX_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams SourceNameSize is error.");
					return 2;
				}


				iMaxIndex += iSourceNameLength;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams iDataCount is error. (4)");
					return 1;
				}
				string strSourceName = "";
				try
				{
					strSourceName = Encoding.UTF8.GetString(Bytes, iStartIndex, iSourceNameLength);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams SourceName is error.　->" + e.Message);
					return 2;
				}
				iStartIndex += iSourceNameLength;


				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseExtHeaderParams iDataCount is error. (5)");
					return 1;
				}
				Int32 iRequestKind = WebBitConvert.mToInt32(Bytes, iStartIndex);
				iStartIndex += 4;



				iOutRequestVersion = iVersion;
				iOutSeqNo = iSeqNo;
				strOutSourceName = strSourceName;
				iOutRequestKind = iRequestKind;

				// Example: a source name of "cam" gives a 27-byte header (6 ints plus 3 bytes). A
				// declared total of 31 then means the payload starts at 27 and is 4 bytes long.
				iOutContainDataBeginIndex = iStartIndex;
				// If the declared total is smaller than the parsed header, this size is negative.
				// Every payload reader rejects that through its own argument checks.
				iOutNextDataSize = (iSizeOfAll - iMaxIndex);

				return 0;
			}


			/// <summary>
			/// メディアコントロールデータを解析します。
			/// </summary>
			/// <returns>成功なら0，失敗なら0以外</returns>
			public static int mParseData_MediaControl(byte[] Bytes, Int32 iBeginIndex, Int32 iDataCount
				, ref CommunicationMediaControl OutMediaControl)
			{
				// Only the first 4 bytes of the payload are read. Any further bytes within
				// iDataCount are not examined.
				if (DataParserTools.mCheckDataArgs(Bytes, iBeginIndex, iDataCount) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseData_MediaControl Bytes is error.");
					return 1;
				}


				int iStartIndex = iBeginIndex;
				int iMaxIndex = 0;

				if ((iMaxIndex += 4) > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseData_MediaControl iDataCount is error. (1)");
					return 1;
				}
				CommunicationMediaControl iMediaControl = CommunicationMediaControl.GetMediaParameter;
				try
				{
					iMediaControl = (CommunicationMediaControl)WebBitConvert.mToInt32(Bytes, iStartIndex);
				}
				catch (Exception)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtServerLib.DataParserTools.mParseData_MediaControl MediaControl is error.");
					return 2;
				}
				iStartIndex += 4;



				OutMediaControl = iMediaControl;


				return 0;
			}
		}


		/// <summary>
		/// 認証関連のクラスです。
		/// </summary>
		class AuthData
		{
			//
			// メンバー
			//

			private string strUsername;
			/// <summary>
			/// The user's precomputed A1 hash from ExtAuthParameter. This class holds only the user
			/// name and this hash.
			/// </summary>
			private string strA1Hash;





			public AuthData(string strInUsername, string strInA1Hash)
			{
				this.strUsername = strInUsername;
				this.strA1Hash = strInA1Hash;
			}


			/// <summary>
			/// The expected response is MD5 hex over "A1:nonce:cnonce:A2", where A2 is MD5 hex of
			/// the UTF-8 source name. The comparison is exact, so the client must produce the same
			/// hex letter case as MP.mGetDataHashMD5HexString.
			/// </summary>
			public bool mGetIsMatchResponse(string strReceivedResponse, string strNonce, string strCnonce, string strSourceName)
			{
				string strResponseA1Hash = this.strA1Hash;

				string strResponseURI = strSourceName;

				string strResponseA2Value = MP.mGetDataHashMD5HexString(System.Text.Encoding.UTF8.GetBytes(strResponseURI));

				string strTemp2 = strResponseA1Hash + ":" + strNonce + ":" + strCnonce + ":" + strResponseA2Value;
				string iNewRandomResponse = MP.mGetDataHashMD5HexString(System.Text.Encoding.UTF8.GetBytes(strTemp2));

				if (_mFixedTimeEquals(strReceivedResponse, iNewRandomResponse))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			/// <summary>
			/// Null or different lengths fail at once. Otherwise every character pair is XORed into
			/// an accumulator, so run time does not depend on where the first difference lies.
			/// Example: "ab" vs "ac" gives 'b' ^ 'c' = 1, so the result is false.
			/// </summary>
			private static bool _mFixedTimeEquals(string strLeft, string strRight)
			{
				if (strLeft == null || strRight == null)
				{
					return false;
				}
				if (strLeft.Length != strRight.Length)
				{
					return false;
				}
				int iDiff = 0;
				for (int i = 0; i < strLeft.Length; i++)
				{
					iDiff |= strLeft[i] ^ strRight[i];
				}
				return iDiff == 0;
			}
			public string mGetUsername()
			{
				return this.strUsername;
			}
		}

		/// <summary>
		/// 認証関連のクラスです。
		/// </summary>
		class AuthManager : IDisposable
		{
			//
			// 定数
			//

			const int iAUTH_REALM_MAX_SIZE = ExtMediaDataServerControl.CommServerDataSizes.iAUTH_REALM_MAX_SIZE;
			/// <summary>
			/// These client-side limits cap the cnonce and response fields of an Auth payload at
			/// 512 bytes each.
			/// </summary>
			const int iAUTH_CNONCE_MAX_SIZE = ExtMediaDataServerControl.CommClientDataSizes.iAUTH_CNONCE_MAX_SIZE;
			const int iAUTH_RESPONSE_MAX_SIZE = ExtMediaDataServerControl.CommClientDataSizes.iAUTH_RESPONSE_MAX_SIZE;




			//
			// メンバー
			//

			private bool bBypassAuthMode;
			/// <summary>
			/// This nonce is replaced on each mGetAuthRequireDataByte call, and mCheckAuthData
			/// verifies against it. Only an answer to the latest challenge can match.
			/// </summary>
			private string strCurrentNonce;

			/// <summary>
			/// Realm sent with the challenge and used to filter the configured users in mPrepare.
			/// </summary>
			private string strRealm;
			/// <summary>
			/// This list is aligned by index with the ExtAuthParameter array passed to mPrepare.
			/// Entries for other realms are null, and the whole list stays null when no parameters
			/// were given.
			/// </summary>
			private ExtMediaDataServerControl.AuthData[] adAuthDataList;

			/// <summary>
			/// The defaults require auth with no users configured, until mPrepare sets the real
			/// values.
			/// </summary>
			public AuthManager()
			{
				this.bBypassAuthMode = false;

				this.strCurrentNonce = "";
				this.strRealm = "";
				this.adAuthDataList = null;
			}



			//
			// インターフェース
			//

			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
			}
			/// <summary>
			/// Disposeメソッドです。
			/// </summary>
			protected virtual void Dispose(bool bDisposing)
			{
				// Only the user list is dropped. There is no disposed flag, so calling this more
				// than once is harmless.
				if (bDisposing)
				{
					this.adAuthDataList = null;
				}
			}



			/// <summary>
			/// Rejects bypass combined with user parameters, and an empty realm. Users are kept
			/// only when their Realm equals this realm exactly; the rest become null slots. If
			/// building an entry throws, that slot is left null and the remaining users are still
			/// loaded.
			/// </summary>
			public int mPrepare(string strInRealm, ExtAuthParameter[] AuthParams, bool bIsBypassAuth)
			{
				if (bIsBypassAuth && AuthParams != null)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mPrepare bIsBypassAuth is true, however AuthParams is not null.");
					return 1;
				}
				if (string.IsNullOrEmpty(strInRealm))
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mPrepare strInRealm is empty.");
					return 1;
				}

				this.bBypassAuthMode = bIsBypassAuth;
				this.strRealm = strInRealm;
				if (AuthParams != null)
				{
					this.adAuthDataList = new AuthData[AuthParams.Length];
					for (int i = 0; i < AuthParams.Length; i++)
					{
						if (AuthParams[i].Realm == this.strRealm)
						{
							try
							{
								this.adAuthDataList[i] = new AuthData(AuthParams[i].Username, AuthParams[i].A1Hash);
							}
							catch (Exception e)
							{
								Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mPrepare A1Hash error. -> " + e.Message);
								this.adAuthDataList[i] = null;
							}
						}
						else
						{
							this.adAuthDataList[i] = null;
						}
					}
				}



				return 0;
			}

			/// <summary>
			/// When true, the session answers the first GetMediaParameter with OK instead of a
			/// challenge.
			/// </summary>
			public bool mIsBypassAuthMode()
			{
				return this.bBypassAuthMode;
			}

			/// <summary>
			/// A new 20-character random nonce is stored before the payload is built, so the stored
			/// nonce changes even if the realm check below fails. Payload layout: nonce length,
			/// nonce, realm length, realm, with the realm limited to 8192 bytes.
			/// </summary>
			public int mGetAuthRequireDataByte(ref byte[] byteOutData)
			{
				string strNonce = MP.mGetRandomStringForCrypto("", 20);
				this.strCurrentNonce = strNonce;

				byte[] byteNonce = System.Text.Encoding.UTF8.GetBytes(strNonce);
				byte[] byteNonceLengthHdr = WebBitConvert.mGetBytes(byteNonce.Length);


				byte[] byteRealm = System.Text.Encoding.UTF8.GetBytes(this.strRealm);
				if (byteRealm.Length > iAUTH_REALM_MAX_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mGetAuthRequireDataByte byteRealm length error");
					return 1;
				}
				byte[] byteRealmLengthHdr = WebBitConvert.mGetBytes(byteRealm.Length);


				byte[] byteOutArray = new byte[byteNonceLengthHdr.Length + byteNonce.Length + byteRealmLengthHdr.Length + byteRealm.Length];

				Int32 StartIndex = 0;
				for (Int32 i = 0; i < byteNonceLengthHdr.Length; i++)
				{
					byteOutArray[StartIndex] = byteNonceLengthHdr[i];
					StartIndex++;
				}
				for (Int32 i = 0; i < byteNonce.Length; i++)
				{
					byteOutArray[StartIndex] = byteNonce[i];
					StartIndex++;
				}

				for (Int32 i = 0; i < byteRealmLengthHdr.Length; i++)
				{
					byteOutArray[StartIndex] = byteRealmLengthHdr[i];
					StartIndex++;
				}
				for (Int32 i = 0; i < byteRealm.Length; i++)
				{
					byteOutArray[StartIndex] = byteRealm[i];
					StartIndex++;
				}

				byteOutData = byteOutArray;

				return 0;
			}

			/// <summary>
			/// Payload layout: cnonce length, cnonce, response length and response, filling
			/// iDataCount exactly. Returns 2 for bounds errors, 4 for oversize or undecodable
			/// fields, 1 when no configured user matches or none are configured, and 0 on a match,
			/// with the user name set.
			/// </summary>
			public int mCheckAuthData(string strInSourceName, byte[] byteInAuthData, Int32 iBeginIndex, Int32 iDataCount, ref string strOutUsername)
			{

				if (byteInAuthData == null)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData byteInAuthData is error.");
					return 2;
				}

				if (iBeginIndex < 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iBeginIndex is error.");
					return 2;
				}

				if (iDataCount < 0)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iDataCount is error.");
					return 2;
				}

				if (byteInAuthData.Length < iBeginIndex + iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iDataCount or iBeginIndex is error.");
					return 2;
				}



				int iStartIndex = iBeginIndex;
				int iMaxIndex = 0;

				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iDataCount is error. (1)");
					return 2;
				}

				Int32 iCnonceSize = WebBitConvert.mToInt32(byteInAuthData, iStartIndex);
				iStartIndex += 4;
				// Lengths over 512 bytes return 4. A negative length makes GetString throw, which
				// also returns 4.
				if (iCnonceSize > iAUTH_CNONCE_MAX_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData CnonceSize is error.");
					return 4;
				}

				iMaxIndex += iCnonceSize;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iDataCount is error. (2)");
					return 2;
				}
				string strRecivedClientNonce = "";
				try
				{
					strRecivedClientNonce = System.Text.Encoding.UTF8.GetString(byteInAuthData, iStartIndex, iCnonceSize);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData nonce is error.　->" + e.Message);
					return 4;
				}
				iStartIndex += iCnonceSize;



				iMaxIndex += 4;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iDataCount is error. (3)");
					return 2;
				}
				Int32 iResponseSize = WebBitConvert.mToInt32(byteInAuthData, iStartIndex);
				iStartIndex += 4;
				if (iResponseSize > iAUTH_RESPONSE_MAX_SIZE)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iResponseSize is error.");
					return 4;
				}

				iMaxIndex += iResponseSize;
				if (iMaxIndex > iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iDataCount is error. (4)");
					return 2;
				}
				string strRecivedResponse = "";
				try
				{
					strRecivedResponse = System.Text.Encoding.UTF8.GetString(byteInAuthData, iStartIndex, iResponseSize);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData response is error.　->" + e.Message);
					return 4;
				}
				iStartIndex += iResponseSize;


				// Trailing bytes after the response make the payload invalid, just as in message
				// parsing.
				if (iMaxIndex != iDataCount)
				{
					Debug.mWriteComment(Debug.enSpace.WARN, "ExtMediaDataServerControl.AuthManager.mCheckAuthData iDataCount is error. (5)");
					return 2;
				}



				// With no user list, which includes bypass mode and realms with no users given,
				// every Auth frame fails as a mismatch.
				if (this.adAuthDataList == null)
				{
					Debug.mWriteComment(Debug.enSpace.COMM, "ExtMediaDataServerControl.AuthManager.mCheckAuthData Auth list not exist.");
					return 1;
				}

				bool bTempFindFlag = false;
				string strUsername = "";
				// The first configured user whose digest matches wins, and its name is reported
				// for the log.
				for (int i = 0; i < this.adAuthDataList.Length; i++)
				{
					if (this.adAuthDataList[i] != null)
					{
						if (this.adAuthDataList[i].mGetIsMatchResponse(strRecivedResponse, this.strCurrentNonce, strRecivedClientNonce, strInSourceName))
						{
							strUsername = this.adAuthDataList[i].mGetUsername();
							bTempFindFlag = true;
							break;
						}
					}
				}
				if (bTempFindFlag)
				{
					strOutUsername = strUsername;
					return 0;
				}

				return 1;
			}
		}




		/// <summary>
		/// クライアントからのコマンドを実行する，通信スレッドのエントリポイントです。
		/// </summary>
		private void _mConnectionControlLoop()
		{
			// The state machine, the last client sequence number, the DataCreator and both buffers
			// exist only on this thread. The host reaches the session only through the flags and
			// the two locked queues.
			Int32 iFunctionResult = 0;
			SendCommState scsState = SendCommState.Wait_GetMediaParameter_First;



			// This starts at 0. By the rule in _mCheckReceivedBaseInfo, a first client sequence
			// number from -100 to 0 would be rejected, so the client must start with a positive
			// number.
			Int32 iLastReceivedSeqNo = 0;
			// One DataCreator per session keeps a single outgoing sequence counter and the source
			// name for every frame this thread sends.
			DataCreator DataCre = new DataCreator();
			StopWatchN swTimeoutTimer = null;

			SendMediaDataArgs smSendMEdiaDataArgs = new SendMediaDataArgs();


			byte[] SendingTempData = null;
			try
			{
				// The 128 KiB send buffer is reused for every outgoing frame. If it cannot be
				// allocated, the thread logs the problem and returns before the session starts.
				SendingTempData = DataCreator.CreateBufferByte();
			}
			catch (Exception)
			{
				_mSetLogMessage(LogingSpace.WARN, "メモリーが不足しています。");
				return;
			}
			Int32 iSendingDataLength = 0;

			byte[] ReceivedTempData = null;
			try
			{
				// The receive buffer is sized to the 16 KiB client frame limit. Any frame the
				// parser accepts therefore fits.
				ReceivedTempData = new byte[DataParserTools.iMAX_SIZE_OF_ALL];
			}
			catch (Exception)
			{
				_mSetLogMessage(LogingSpace.WARN, "メモリーが不足しています。");
				return;
			}


			ResponseSendArgs rsdResponseSend = null;





			_mSetLogMessage(LogingSpace.COMM, "クライアントとの通信を開始します。");
			// The first timeout counts from here, so the client has 5000 ms from thread start to
			// send its first GetMediaParameter.
			swTimeoutTimer = new StopWatchN();
			swTimeoutTimer.mStart();
			// Each pass runs one state step. The loop exits when the state machine reaches End or
			// FatalError, or when EndConnect sets bForceFinishFlag.
			do
			{
				//メディアデータ送信でtrueになることがあるので，毎回初期化
				bool bTempMediaPossessed = false;

				//通信状態の厳守
				iFunctionResult = this._mConnectionControl(ref scsState, ref iLastReceivedSeqNo, SendingTempData, ref iSendingDataLength, ReceivedTempData, DataCre, ref rsdResponseSend, smSendMEdiaDataArgs, swTimeoutTimer, ref bTempMediaPossessed);
				// Result 1 is a normal end and sets bConnectionEnded; result 2 sets bError. Either
				// way the loop exits at once.
				if (iFunctionResult == 1)
				{
					this.bConnectionEnded = true;
					break;
				}
				else if (iFunctionResult == 2)
				{
					this._mSetCommunicationError();
					break;
				}

				// A dropped connection only sets the flag. The loop keeps running until a state
				// step times out or fails, or EndConnect stops it.
				if (Connection.mGetConnectionStatus() != ExtTcpConnection.ClientConnectionStatus.Connected)
				{
					//切断されたら受信終了フラグを立てる
					this.bConnectionEnded = true;
				}


				//メディアデータ送信中は速さ優先で回し続け
				//それ以外の時は5ミリ秒スリープさせる
				if (!bTempMediaPossessed)
				{
					// Passes that sent a media fragment skip the sleep to keep throughput up. All
					// other passes sleep 5 ms to avoid spinning while waiting.
					System.Threading.Thread.Sleep(5);
				}
			}
			while(!bForceFinishFlag);
			_mSetLogMessage(LogingSpace.COMM, "クライアントとの通信を終了しました。");



			// Per-thread objects are released after the loop. The queues belong to the instance
			// and are released by Dispose.
			smSendMEdiaDataArgs.Dispose();
			smSendMEdiaDataArgs = null;
			if (DataCre != null)
			{
				DataCre.Dispose();
				DataCre = null;
			}
			rsdResponseSend = null;
			swTimeoutTimer = null;
		}




		/// <summary>
		/// ソース名を取得します。
		/// </summary>
		/// <returns>取得したソース名，まだ取得していなければ null</returns>
		public string GetSourceName()
		{
			// Returns null until the first GetMediaParameter has been accepted. The host can poll
			// this to learn which source to configure.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}



			// The flag is checked rather than the string, because the name may already be set from
			// a rejected request.
			if (this.bSourceNameAcquired == false)
			{
				return null;
			}
			return this.strAcquiredSourceName;
		}


		/// <summary>
		/// 初期メディアパラメータ情報にセットしたい値を引数のパラメータでセットしていきます。
		/// </summary>
		public void SetInitialMediaParameter(string realm, ExtAuthParameter[] authParameters, bool bypassAuth, string[] mediaNames)
		{
			// The host must call this exactly once, after the source name is known and before
			// SetSourceNotAvailable. It supplies the realm, the users or bypass mode, and the
			// media names the session will send. Bypass with non-null users, no source name yet,
			// or a second call all throw.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}



			if (bypassAuth == true && authParameters != null)
			{
				throw new ArgumentException("bypassAuthがtrueのときはauthParametersはnullを設定します");
			}
			if (this.bSourceNameAcquired == false)
			{
				throw new InvalidOperationException("まだソース名の受信を完了していません");
			}
			if (this.bSetInitialMediaParams == true)
			{
				throw new InvalidOperationException("すでに初期メディアパラメーターがセットされています");
			}
			if (this.amAuthMan != null)
			{
				throw new InvalidOperationException("すでに認証情報がセットされています");
			}
			// The auth manager is assigned before bSetInitialMediaParams becomes true. The session
			// thread reads the flag first and then uses amAuthMan.
			this.amAuthMan = new AuthManager();
			this.amAuthMan.mPrepare(realm, authParameters, bypassAuth);

			if (mediaNames != null)
			{
				// The names are copied into a new array, so later changes to the caller's array do
				// not alter the list sent to the client.
				this.MediaNames = new string[mediaNames.Length];


				for (int i = 0; i < mediaNames.Length; i++)
				{
					this.MediaNames[i] = mediaNames[i];
				}
			}

			// Setting this flag releases the waiting session thread. bReadyToSetSendingData lets
			// SetMediaData queue media even before the client sends Start.
			this.bSetInitialMediaParams = true;
			this.bReadyToSetSendingData = true;
		}


		/// <summary>
		/// ソース名が対応していなかったことをセットします。
		/// </summary>
		public void SetSourceNotAvailable()
		{
			// This marks the source as unknown, so the waiting session sends a Failure response
			// and ends. It counts as the initial parameter call, so SetInitialMediaParameter
			// throws afterwards.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}



			if (this.bSourceNameAcquired == false)
			{
				throw new InvalidOperationException("まだソース名の受信を完了していません");
			}
			if (this.bSetInitialMediaParams == true)
			{
				throw new InvalidOperationException("すでに初期メディアパラメーターがセットされています");
			}

			this.bIsSourceNotAvailable = true;
			this.bSetInitialMediaParams = true;
		}



		/// <summary>
		/// ストック可能な上限数を返します。
		/// </summary>
		/// <returns>ストック可能な上限数</returns>
		public int GetMaxMediaDataStockCount()
		{
			// This is the capacity fixed by the constructor's mediaDataStockCount.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}


			return SMediaData.mGetMaxStockNum();
		}


		/// <summary>
		/// キュー内に空きがあるストック数を返します。
		/// </summary>
		/// <returns>空きストック数</returns>
		public int GetFreeMediaDataStockCount()
		{
			// The value is read under the queue lock. It can change right after returning, as the
			// session thread removes finished entries.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}


			return SMediaData.mGetFreeStockNum();
		}

		/// <summary>
		/// メディアデータを格納します。（メディア格納数最大値は100）
		/// </summary>
		/// <returns>成功なら true，失敗なら false</returns>
		public bool SetMediaData(ExtSendMediaData mediaData)
		{
			// Accepted only after SetInitialMediaParameter; null media throws. A full queue
			// returns false; for example, with a capacity of 3 and 3 entries queued, the media is
			// not added.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}



			if (mediaData == null)
			{
				throw new ArgumentNullException("mediaData");
			}
			if (this.bReadyToSetSendingData == false)
			{
				throw new InvalidOperationException("まだ送信データセット準備完了していません");
			}


			// The queue keeps the media object and its byte array referenced until the last
			// fragment is sent or EndConnect releases them.
			if (SMediaData.mSetSendingMediaData(mediaData) != 0)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// メッセージデータの取得と，メッセージデータのキューイングの削除を行います。
		/// 取得するメッセージが無い時は，nullを返します。
		/// </summary>
		/// <param name="overflowed">メッセージキューがオーバーフローしていた場合は true</param>
		/// <returns>メッセージデータ　なければ null</returns>
		public ExtReceiveMessage[] GetMessageData(ref bool overflowed)
		{
			// Returns all queued messages in one array, or null when none are queued. The
			// overflowed argument is only ever set to true, never cleared, so the caller must
			// reset it between calls.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}


			ExtReceiveMessage[] Messages = null;
			if (RMessageData.mDequeueMessages(ref Messages) == 2)
			{
				overflowed = true;
			}

			return Messages;
		}


		/// <summary>
		/// 通信を終了します。
		/// </summary>
		public void EndConnect()
		{
			// Sets bConnectionEnded so status reports an end, signals the loop and joins the
			// thread. It then releases all queued media and ends the connection's use. Because the
			// thread reference is cleared after the join, a second call skips the join.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}



			this.bConnectionEnded = true;

			this.bForceFinishFlag = true;
			if (this.threadConnectionControl != null)
			{


				this.threadConnectionControl.Join();
				this.threadConnectionControl = null;
			}
			// The flag is reset after the join; the thread reference is already null, so no loop
			// is left to read it.
			this.bForceFinishFlag = false;




			//全てのメディアデータの参照を解除し初期化
			this.SMediaData.mDeleteAllMediaData();


			//通信クラスのEndUse
			if (this.Connection != null)
			{
				this.Connection.mEndUse();
			}
		}


		//=========================================================

		/// <summary>
		/// 現在の通信状態を返します。
		/// </summary>
		/// <returns>現在状態</returns>
		public ExtConnectionStatus GetConnectionStatus()
		{
			// Flags are checked in priority order: Error, then ConnectionEnded, ReadyToSendData,
			// ReadyToSetSendingData, SourceNameReceived, then NoConnection. For example, a client
			// that disconnects mid-stream reports ConnectionEnded even though bReadyToSendData is
			// still true.
			if (bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}



			ExtConnectionStatus scsReturnState = ExtConnectionStatus.NoConnection;


			//優先順位
			if (bError)
			{
				scsReturnState = ExtConnectionStatus.Error;
			}
			else if (bConnectionEnded)
			{
				scsReturnState = ExtConnectionStatus.ConnectionEnded;
			}
			else if (bReadyToSendData == true)
			{
				scsReturnState = ExtConnectionStatus.ReadyToSendData;
			}
			else if (bReadyToSetSendingData == true)
			{
				scsReturnState = ExtConnectionStatus.ReadyToSetSendingData;
			}
			else if (bSourceNameAcquired == true)
			{
				scsReturnState = ExtConnectionStatus.SourceNameReceived;
			}
			else//Default 
			{
				scsReturnState = ExtConnectionStatus.NoConnection;
			}


			return scsReturnState;

		}








	}
}
