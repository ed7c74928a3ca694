using System.Net.Sockets;


using ExtServerLib.Log;
 
namespace ExtServerLib
{
        /// <summary>
        /// Extendedサーバの動作ステータスを表します。
        /// </summary>
        public enum ExtServerStatus {

            /// <summary>
            /// 待受準備中
            /// </summary>
            InPreparation,

            /// <summary>
            /// 接続要求の受け付け待機中
            /// </summary>
            Listening,

            /// <summary>
            /// エラーがあり、動作不能
            /// </summary>
            Error,
        }
}
