// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：パスとフォルダの操作
using System;
using System.IO;

namespace Lorrabex.Tools
{
    public static class FilePath
    {
        // ファイルパスからフォルダパスを返す（取得できない場合は""）
        public static string mGetDirectoryPathFromFilePath(string strFilePath)
        {
            try
            {
                return Path.GetDirectoryName(strFilePath) ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        // 絶対パスかどうかを返す
        public static bool mGetIsRootedPath(string strPath)
        {
            try
            {
                return Path.IsPathRooted(strPath);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class FileControl
    {
        public static bool mGetIsDirectoryExists(string strDirectoryPath)
        {
            return Directory.Exists(strDirectoryPath);
        }

        // フォルダを作成する（0:成功 1:失敗）
        public static int mCreateDirectory(string strDirectoryPath)
        {
            try
            {
                Directory.CreateDirectory(strDirectoryPath);
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
