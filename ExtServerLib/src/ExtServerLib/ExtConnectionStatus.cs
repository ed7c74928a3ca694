namespace ExtServerLib
{
        /// <summary>
        /// Extendedサーバと外部系ソフトウェアとのコネクションの状態を返します。
        /// </summary>
        public enum ExtConnectionStatus {

            /// <summary>
            /// 接続なし状態
            /// </summary>
            NoConnection, 
        
            /// <summary>
            /// 外部系ソフトウェア名を受信した状態
            /// </summary>
            SourceNameReceived,

            /// <summary>
            /// データ送信候補を選択可能である状態
            /// </summary>
            ReadyToSetSendingData,

            /// <summary>
            /// 外部系ソフトウェアにデータを送信可能である状態
            /// </summary>
            ReadyToSendData,

            /// <summary>
            /// 外部系ソフトウェアへのデータ送信済み終了状態
            /// </summary>
            ConnectionEnded,

            /// <summary>
            /// エラー発生により切断された
            /// </summary>
            Error,
        }

        /// <summary>
        /// Extendedサーバの受けたメッセージの種類を表します。
        /// </summary>
        public enum ExtMessageKind {
        
            /// <summary>
            /// 不明なメッセージ
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// テキストメッセージ
            /// </summary>
            TextMessage,
            
            /// <summary>
            /// 制御メッセージ
            /// </summary>
            Control,
        }
}
