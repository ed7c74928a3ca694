// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：ログ出力のインターフェイスと出力区分
namespace Lorrabex.Tools
{
    /// <summary>
    /// ログ出力先のインターフェイス
    /// </summary>
    public interface ILogingTool
    {
        int mOutputLog(LogingSpace OutputSpace, string strOutputText);
    }

    /// <summary>
    /// ログの出力区分
    /// </summary>
    public enum LogingSpace
    {
        enLocalComm = 0,        // 通信
        enLocalWarn,            // 警告
        enLocalError,           // エラー
        enOut3,                 // 機器情報等（ファイルにも出力）
        Debug,
        Trace,
        Max,
    }
}
