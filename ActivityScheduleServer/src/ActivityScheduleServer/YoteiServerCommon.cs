/*
 * Declares the schedule file store contract and the server modes that the main window reads from
 * settings and passes to the server control.
 */
using Lorrabex.Tools;

namespace ActivityScheduleServer
{
    interface IYoteiFileControl
    {
        // ローカル編集モード開始
        int mInitialize_LoadFile(string strInYoteiCsvFile, bool bInCreateMD5File);

        // ローカル保存モード開始
        int mInitialize_SaveFile(string strInYoteiCsvFile, bool bInCreateMD5File);

        // DBオープン
        int mLoadYoteiData(string strInYoteiDatabaseCsvFile, string strInYoteiRealtimeCsvFile, bool bInCreateMD5File);
    }


    // 種類
    enum MediaServerMode
    {
        /// <summary>
        /// Off stops the server. LocalMode serves on the loopback address, and NetworkMode serves
        /// on the configured address.
        /// </summary>
        Off = 0,
        LocalMode,
        NetworkMode,
    }
}
