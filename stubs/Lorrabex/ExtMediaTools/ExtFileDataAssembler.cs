// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：
// ExtMediaServerLib.ExtFileData が分割した "file-data" メディアからファイルを組み立てる
using System;
using System.IO;
using System.Text;
using ExtServerLib.Tools;

namespace Lorrabex.ExtMediaTools
{
    public class ExtFileDataAssembler : IDisposable
    {
        private const int iFIXED_DATA = 1984779060;
        private const int iNAME_MAX_SIZE = 2048;

        private long diMaxFileSize;

        // 組み立て中のファイル（nullの場合は次のメディアがヘッダ）
        private MemoryStream msFile;
        private string strFileName;
        private string strContentType;
        private long diFileSize;
        private bool bCompleted;

        public ExtFileDataAssembler()
        {
            diMaxFileSize = 0;
        }

        public void Dispose()
        {
            MemoryStream ms = msFile;
            mReleaseLockedFileData(ref ms);
        }

        public int mPrepare(int iInMaxFileSize)
        {
            diMaxFileSize = iInMaxFileSize;
            return 0;
        }

        // メディアを1つ渡す（0:受付 4:ファイルサイズ超過 その他:形式エラー）
        public int mSetMediaData(byte[] MediaData)
        {
            if (MediaData == null || bCompleted)
            {
                return 2;
            }
            if (msFile == null)
            {
                return _mSetHeader(MediaData);
            }
            if (msFile.Length + MediaData.Length > diFileSize || (diFileSize == 0 && MediaData.Length != 0))
            {
                return 2;
            }
            msFile.Write(MediaData, 0, MediaData.Length);
            bCompleted = (msFile.Length == diFileSize);
            return 0;
        }

        // ヘッダ：固定値, ファイル名長, ファイル名, MIME長, MIME, ファイルサイズ(int64)
        private int _mSetHeader(byte[] Header)
        {
            if (Header.Length < 20 || WebBitConvert.mToInt32(Header, 0) != iFIXED_DATA)
            {
                return 2;
            }
            int iNameLength = WebBitConvert.mToInt32(Header, 4);
            if (iNameLength < 0 || iNameLength > iNAME_MAX_SIZE || Header.Length < 20 + iNameLength)
            {
                return 2;
            }
            int iTypeLength = WebBitConvert.mToInt32(Header, 8 + iNameLength);
            if (iTypeLength < 0 || iTypeLength > iNAME_MAX_SIZE || Header.Length != 20 + iNameLength + iTypeLength)
            {
                return 2;
            }
            long diSize = WebBitConvert.mToInt64(Header, 12 + iNameLength + iTypeLength);
            if (diSize < 0)
            {
                return 2;
            }
            if (diSize > diMaxFileSize)
            {
                return 4;
            }
            strFileName = Encoding.UTF8.GetString(Header, 8, iNameLength);
            strContentType = Encoding.UTF8.GetString(Header, 12 + iNameLength, iTypeLength);
            diFileSize = diSize;
            msFile = new MemoryStream();
            return 0;
        }

        // 組み立て終えたファイルを取得する（0:取得 1:未完成）
        public int mGetLockedFileData(ref string strOutFileName, ref string strOutContentType, ref MemoryStream msOutData)
        {
            if (bCompleted == false)
            {
                return 1;
            }
            strOutFileName = strFileName;
            strOutContentType = strContentType;
            msOutData = msFile;
            return 0;
        }

        // 取得したファイルを解放し、次のファイルを受け付ける
        public int mReleaseLockedFileData(ref MemoryStream msData)
        {
            if (msData != null)
            {
                msData.Dispose();
                msData = null;
            }
            if (msFile != null)
            {
                msFile.Dispose();
                msFile = null;
            }
            bCompleted = false;
            return 0;
        }
    }
}
