// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：クライアントのログ出力とメッセージ種別
using Lorrabex.Tools;

namespace Lorrabex.ExtClient
{
    public interface IExtCommLog
    {
        int mOutputLog(LogingSpace OutputSpace, string strOutputText);
    }

    public static class ExtCommunicationMessage
    {
        // テキストメッセージ（ExtServerLib.ExtMessageKind.TextMessage）
        public const int I_COMMUNICATION_DATA = (int)ExtServerLib.ExtMessageKind.TextMessage;
    }
}
