/*
 * Builds per-user folder paths under the local application data folder for the schedule tool's own
 * data and its server-side data.
 */
using System;

using Lorrabex.Tools; 

namespace ActivitySchedule
{
    // パス管理
    public class CommonPath
    {
        // ファイル名
        private const string strActivityScheduleAppDataFolderName = @"NORVIVAN\Activity";         // アプリケーションデータファイルフォルダ名
        private const string strActivityScheduleServerAppDataFolderName = @"NORVIVAN\ActivityServer"; // 共有データフォルダ名(リモートネットワークのアプリケーションデータファイルフォルダ名)

        // ローカルアプリケーションデータパス
        public static String mGetLocalApplicationData()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        // 予定管理ツールデータフォルダ名取得
        public static String mGetActivityScheduleAppDataFolderPath()
        {
            // Replace turns the backslash in the constant into the platform's separator, so
            // Path.Combine yields a nested path on any OS.
            return System.IO.Path.Combine(mGetLocalApplicationData(), strActivityScheduleAppDataFolderName.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
        

        // 予定管理ツールサーバーデータフォルダ名取得
        public static String mGetActivityScheduleServerAppDataFolderPath()
        {
            // Same as the data folder path but with the server subfolder name, so both folders sit
            // side by side under local application data.
            return System.IO.Path.Combine(mGetLocalApplicationData(), strActivityScheduleServerAppDataFolderName.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
    }
}
