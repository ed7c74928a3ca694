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
    /// ログの出力区分（別名は同じ意味の区分と同じ値）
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

        // エラー
        Error = enLocalError,
        SpaceError = enLocalError,
        // 警告
        Waring = enLocalWarn,
        e_ExtraWork = enLocalWarn,
        // 通信・情報
        Event = enLocalComm,
        Info = enLocalComm,
        SpaceInformation = enLocalComm,
        e_PlayInformation = enLocalComm,
        // ファイル出力
        enLogFileOnly = enOut3,
    }
}
