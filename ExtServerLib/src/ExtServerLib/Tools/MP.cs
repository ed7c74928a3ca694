/*
 * Static helpers called as plain functions: MD5 hex digests of byte arrays and streams,
 * file-existence and path-type checks, random hex strings from a cryptographic generator, and an
 * ordinal string comparison that puts null first. No state is kept between calls. The hashing and
 * random helpers dispose their providers before returning a result.
 */
using System;
using System.Text;

namespace ExtServerLib.Tools
{
    public class MP
    {
        #region MP指定で関数プログラミングする時に利用する静的メソッド群
        /// <summary>
        /// MD5ハッシュ値を生成する
        /// </summary>
        /// <param name="Data">ハッシュ値を生成するbyte配列</param>
        /// <returns>HEX大文字の32文字文字列</returns>
        public static String mGetDataHashMD5HexString(Byte[] Data)
        {
            // A null input and a ComputeHash failure both yield an empty string, so the return
            // value alone cannot tell them apart.
            if(Data == null)
            {
                return "";
            }
            System.Security.Cryptography.MD5CryptoServiceProvider Md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] arrayHashValue = null;
            try
            {
                arrayHashValue = Md5.ComputeHash(Data);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "MP.strGetDataHashMD5HexString ComputeHash error. -> " + e.Message);
                Md5.Dispose();              // 解放処理
                return "";
            }
            Md5.Dispose();                  // 解放処理

            // Each hash byte becomes two uppercase hex digits (0x0A gives "0A"), so the 16-byte
            // MD5 digest yields 32 characters.
            String strCal = "";
            for (int i = 0; i < arrayHashValue.Length; i++)
            {
                strCal += String.Format("{0:X2}", arrayHashValue[i]);   // 変換文字列格納
            }
            Debug.mWriteComment(Debug.enSpace.COMM, "MP.strGetDataHashMD5HexString Generated MD5 hash = " + strCal);
            return strCal;
        }
        /// <summary>
        /// ストリームのMD5ハッシュ値を生成する（現在位置から末尾まで）
        /// </summary>
        /// <param name="InStream">ハッシュ値を生成するストリーム</param>
        /// <returns>HEX大文字の32文字文字列</returns>
        public static String mGetStreamHashMD5HexString(System.IO.Stream InStream)
        {
            if (InStream == null)
            {
                return "";
            }
            // Reads from the stream's current position to its end into memory, leaving the stream
            // at its end, and hashes that copy; bytes before the starting position are not
            // included.
            System.IO.MemoryStream msData = new System.IO.MemoryStream();
            InStream.CopyTo(msData);
            return mGetDataHashMD5HexString(msData.ToArray());
        }
        /// <summary>
        /// ファイルが存在するかを返す
        /// </summary>
        public static bool mGetIsFileExists(string strFilePath)
        {
            return System.IO.File.Exists(strFilePath);
        }
        /// <summary>
        /// パスの種類を返す
        /// </summary>
        /// <returns>0:使用できないパス 1:ローカルドライブ 2:ネットワークドライブ 4:UNCパス</returns>
        public static int mGetNetworkDriveStatus(string strPath)
        {
            if (String.IsNullOrEmpty(strPath))
            {
                return 0;
            }
            // A leading double backslash is reported as a UNC path before any other check.
            if (strPath.StartsWith(@"\\"))
            {
                return 4;
            }
            try
            {
                // Relative paths, and roots that DriveInfo rejects, give 0. Otherwise a drive
                // reporting DriveType.Network gives 2 and any other type gives 1.
                if (System.IO.Path.IsPathRooted(strPath) == false)
                {
                    return 0;
                }
                System.IO.DriveInfo Drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(strPath));
                return (Drive.DriveType == System.IO.DriveType.Network) ? 2 : 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// 暗号論的疑似乱数文字列を生成する
        /// </summary>
        /// <param name="strHeader">生成された乱数は先頭にこの文字列が追加されて返される</param>
        /// <param name="iRandomByteNum">乱数生成に使用されるbyte数</param>
        /// <returns>HEX小文字の乱数文字列</returns>
        public static string mGetRandomStringForCrypto(string strHeader, int iRandomByteNum)
        {
            // Negative counts become 1 and counts above 100 become 100. A count of 0 is kept and
            // produces no random part, so strHeader is returned alone.
            if (iRandomByteNum < 0)
            {
                iRandomByteNum = 1;
            }
            else if (iRandomByteNum > 100)
            {
                iRandomByteNum = 100;
            }
            Byte[] arrayFormation = new Byte[iRandomByteNum];
            System.Security.Cryptography.RNGCryptoServiceProvider cryptoRandom = new System.Security.Cryptography.RNGCryptoServiceProvider();
            cryptoRandom.GetBytes(arrayFormation);

            String strRandom = "";
            // Each byte becomes two lowercase hex digits, so 16 bytes give 32 characters after the
            // header.
            for (int i = 0; i < arrayFormation.Length; i++)
            {
                strRandom += arrayFormation[i].ToString("x2");
            }

            // 解放処理
            cryptoRandom.Dispose();

            // ヘッダ文字列を先頭に追加して戻す
            return strHeader + strRandom;
        }
        /// <summary>
        /// 全ての大文字小文字や文字コードを区別して文字列配列を比較して大小関係の数値を返す
        /// </summary>
        /// <param name="strIn1">比較する文字列</param>
        /// <param name="strIn2">比較する文字列</param>
        /// <returns>比較した結果として文字比較をした結果 0: strRes1とstrRes2は等しいと見做せる, 0 <: strRes1が小さい(前に出す), 0 > : strRes2の方が小さい(後に出す)</returns>
        public static int mCompareString_Ordinal(string strIn1, string strIn2)
        {
            // Null ranks before any string: (null, null) gives 0, (null, "a") gives -1 and ("a",
            // null) gives 1.
            bool bStrIn1Null = false;
            bool bStrIn2Null = false;
            if (strIn1 == null)
            {
                bStrIn1Null = true;
            }
            if (strIn2 == null)
            {
                bStrIn2Null = true;
            }
            if (bStrIn1Null)
            {
                if(bStrIn2Null)
                {
                    return 0;
                }
            }
            if (!bStrIn1Null)
            {
                if (bStrIn2Null)
                {
                    return 1;
                }
            }
            if (bStrIn1Null && !bStrIn2Null)
            {
                return -1;
            }
            // Non-null strings compare by UTF-16 code unit. string.CompareOrdinal may return any
            // negative or positive value, so only the sign is meaningful.
            return string.CompareOrdinal(strIn1, strIn2);
        }
        #endregion
    }
}
