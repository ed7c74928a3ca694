/*
 * Splits an in-memory file of up to 50 MiB into a sequence of ExtSendMediaData pieces ready for
 * transmission. Piece 0 is a header holding a fixed marker value, the UTF-8 file name and MIME
 * type with their byte lengths, and the file length. Each later piece carries at most 1 MiB of
 * file bytes, in order. Create checks its arguments, disposes any pieces from an earlier call and
 * hands the work to _mSub_Create, which stamps every piece with a count taken from the supplied
 * timestamp creator. GetMediaData exposes the piece array itself to senders, and IsSending reports
 * whether any piece is still being transmitted.
 */
using System;
using System.Text;
using System.IO;
using ExtServerLib.Tools;


namespace ExtMediaServerLib
{
    public class ExtFileData : IDisposable
    {
        #region 定数
        private const string strMEDIA_NAME = "file-data";

        /// <summary>
        /// Written as the first field of every header piece.
        /// </summary>
        private const int iFIXED_DATA = 1984779060;
        
        /// <summary>
        /// Upper bound on fileSize checked by Create; with 1 MiB pieces it yields at most 50 data
        /// pieces.
        /// </summary>
        private const long diMAX_MAX_FILE_DATA_SIZE		= 50*1024*1024;	// 媒体データの最大値
        private const long diMAX_MAX_MEDIA_DATA_SIZE    = 1*1024*1024;  // メディア送出の際には、1つのExtMediaDataの単位はこのサイズ以下にする
        /// <summary>
        /// These limits apply to the UTF-8 byte length, not the character count, of the name and
        /// MIME type; longer values make _mSub_Create throw InvalidOperationException.
        /// </summary>
        private const int iFILENAME_MAX_SIZE= 2048;                     // ファイル名格納領域の最大サイズ
        private const int iMIMENAME_MAX_SIZE= 2048;                     // MIMEタイプ名格納領域の最大サイズ

        #endregion

        #region メンバ変数
        private string strFileName;

        private string strMimeName;

        private long diFileDataSize;

        private ExtServerLib.ExtSendMediaData[] mediaData;

        /// <summary>
        /// Header length plus all file bytes, that is the total byte count across every piece after
        /// a successful Create.
        /// </summary>
        private long diMediaDataTotalSize;

        private bool bDisposed;
        #endregion

        public ExtFileData()
        {
            strFileName = "";
            strMimeName = "";
            diFileDataSize = 0;
            mediaData = null;
            diMediaDataTotalSize = 0;
        }

        #region IDisposable メンバ
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Disposes each non-null piece only when called with true; there is no finalizer, so
        /// pieces are released only through Dispose. Repeated calls return at once because
        /// bDisposed is set.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
            {
                return;
            }

            if (bDisposing)
            {
                if (mediaData != null)
                {
                    for (int i = 0; i < mediaData.Length; i++)
                    {
                        if (mediaData[i] != null)
                        {
                            mediaData[i].Dispose();
                        }
                    }
                    mediaData = null;
                }
            }

            bDisposed = true;
        }
        
        /// <summary>
        /// 51 equals one header piece plus the 50 data pieces that the 50 MiB maximum produces at 1
        /// MiB each.
        /// </summary>
        private static int GetMaxMediaDataStockCount()
        {
            // 50Mbyte分のメディア + 0メディア
            return 51;
        }

        /// <summary>
        /// Expects Create to have checked the arguments and cleared earlier pieces; it overwrites
        /// mediaData, strFileName and strMimeName directly.
        /// </summary>
        private void _mSub_Create(MemoryStream fileData, long fileSize, string fileName, string mimeType, ExtFileDataTimestampCreator timestampCreatorHdr)
        {
            // Piece count is one header plus ceil(fileSize / 1 MiB) data pieces, with a single
            // empty data piece for an empty file. Examples: 0 bytes gives 2; exactly 1,048,576
            // gives (1,048,575 / 1,048,576 + 1) + 1 = 2; 2,621,440 (2.5 MiB) gives (2 + 1) + 1 =
            // 4, that is header, 1 MiB, 1 MiB and 0.5 MiB.
            int ifileDataMediaCount = 2;
            if (fileSize > 0)
            {
                ifileDataMediaCount = (int)((fileSize - 1) / diMAX_MAX_MEDIA_DATA_SIZE + 1) + 1;
            }

            try
            {
                mediaData = new ExtServerLib.ExtSendMediaData[ifileDataMediaCount];
            }
            catch(Exception)
            {
                throw;
            }
            
            // 記憶しておく
            strFileName = fileName;
            strMimeName = mimeType;


            // 0メディアの作成を行う
            // 0メディア内容
            // 固定値
            // FileNameのByte長
            // FileName文字列（最大iFILENAME_MAX_SIZE byte）
            // mimeTypeNameのByte長
            // mimeTypeName文字列（最大iMIMENAME_MAX_SIZE byte）
            // ファイル長
            //
            // 1メディア以降
            // ファイルデータを最大1Mbyteごとに分割して格納する

            // 固定部分作成
            byte[] iFixData = WebBitConvert.mGetBytes(iFIXED_DATA);

            // ファイル名部分作成
            byte[] byFileNameByte = Encoding.UTF8.GetBytes(strFileName);  // バイナリ書き込みを行う
            if (byFileNameByte.Length > iFILENAME_MAX_SIZE)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtFileData._mSub_Create strFileName is too large.");
                throw new InvalidOperationException("ファイル名のサイズが大きすぎます");
            }
            byte[] iFileNameSize = WebBitConvert.mGetBytes(byFileNameByte.Length);

            // mimeType作成
            byte[] byMimeNameByte = Encoding.UTF8.GetBytes(strMimeName);  // バイナリ書き込みを行う
            if (byMimeNameByte.Length > iMIMENAME_MAX_SIZE)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtFileData._mSub_Create strMimeName is too large.");
                throw new InvalidOperationException("MIMEタイプ名のサイズが大きすぎます");
            }
            byte[] iMimeNameSize = WebBitConvert.mGetBytes(byMimeNameByte.Length);

            // FileSize長
            byte[] iFileSize = WebBitConvert.mGetBytes(fileSize);
            
            // 0メディアを作成
            int iZeroMediaLength = 8 + byFileNameByte.Length + 4 + byMimeNameByte.Length + 8;
            try
            {
                // The header size comes from the sum just above and must equal the bytes the six
                // copy loops below write; index is compared with it afterwards, and a mismatch is
                // only logged.
                mediaData[0] = new ExtServerLib.ExtSendMediaData(strMEDIA_NAME, iZeroMediaLength);
            }
            catch (Exception)
            {
                throw;
            }

            // LockMediaData gives the piece's buffer for direct writes; the buffer is handed back
            // through UnlockMediaData with the number of bytes used and a timestamp count.
            byte[] mediaHdr = mediaData[0].LockMediaData();

            long index = 0;

            // The order of these loops defines the header layout: marker, name length, name bytes,
            // MIME length, MIME bytes, file length.
            for (int i = 0; i < iFixData.Length; i++)
            {
                mediaHdr[index] = iFixData[i];
                index ++;
            }
            for (int i = 0; i < iFileNameSize.Length; i++)
            {
                mediaHdr[index] = iFileNameSize[i];
                index++;
            }
            for (int i = 0; i < byFileNameByte.Length; i++)
            {
                mediaHdr[index] = byFileNameByte[i];
                index++;
            }
            for (int i = 0; i < iMimeNameSize.Length; i++)
            {
                mediaHdr[index] = iMimeNameSize[i];
                index++;
            }
            for (int i = 0; i < byMimeNameByte.Length; i++)
            {
                mediaHdr[index] = byMimeNameByte[i];
                index++;
            }
            for (int i = 0; i < iFileSize.Length; i++)
            {
                mediaHdr[index] = iFileSize[i];
                index++;
            }

            if (index != iZeroMediaLength)
            {
                Debug.mWriteComment(Debug.enSpace.Error, "ExtFileData._mSub_Create iCount is error.");
            }

            mediaData[0].UnlockMediaData(ref mediaHdr, (int)index, timestampCreatorHdr.GetCount());


            // １メディア以降を作成
            fileData.Seek(0, SeekOrigin.Begin);

            // Reading starts from the stream's beginning because of the Seek above, so the
            // stream's earlier position has no effect, and only the first fileSize bytes are used
            // even if the stream is longer.
            long toBeSentSize = 0;

            for (int i = 1; i < mediaData.Length; i++)
            {
                // Each data piece takes the smaller of the bytes left and 1 MiB, so only the last
                // piece can be shorter; for an empty file the single data piece has length 0 and
                // nothing is read.
                long iFileDataMediaLength = fileSize - toBeSentSize;
                if (iFileDataMediaLength > diMAX_MAX_MEDIA_DATA_SIZE)
                {
                    iFileDataMediaLength = diMAX_MAX_MEDIA_DATA_SIZE;
                }

                try
                {
                    mediaData[i] = new ExtServerLib.ExtSendMediaData(strMEDIA_NAME, (int)iFileDataMediaLength);
                }
                catch (Exception)
                {
                    throw;
                }

                mediaHdr = mediaData[i].LockMediaData();
                // ファイルストリームからデータを読み込む
                if (iFileDataMediaLength > 0)
                {
                    // Read continues from where the previous piece stopped, because the stream
                    // position advances with each piece.
                    fileData.Read(mediaHdr, 0, (int)iFileDataMediaLength);
                }

                // Each piece calls GetCount once, in piece order after the header, and is unlocked
                // with its chunk length.
                mediaData[i].UnlockMediaData(ref mediaHdr, (int)iFileDataMediaLength, timestampCreatorHdr.GetCount());
                toBeSentSize += iFileDataMediaLength;
                index += iFileDataMediaLength;
            }

            // diFileDataSize ends equal to fileSize because the loop consumes exactly fileSize
            // bytes across the data pieces.
            diFileDataSize = toBeSentSize;
            diMediaDataTotalSize = index;
        }

        /// <summary>
        /// 送信ファイル データを作成する
        /// </summary>
        /// <param name="fileData"></param>
        /// <param name="fileSize"></param>
        /// <param name="fileName"></param>
        /// <param name="mimeType"></param>
        /// <param name="timestampCreatorHdr"></param>
        public void Create(MemoryStream fileData, long fileSize, string fileName, string mimeType, ExtFileDataTimestampCreator timestampCreatorHdr)
        {
            // All checks run before anything is cleared, so an argument error leaves the earlier
            // pieces intact.
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (fileData == null)
            {
                throw new ArgumentNullException("fileData");
            }
            // fileSize may be smaller than the stream; only its first fileSize bytes are split
            // into pieces.
            if (fileSize > fileData.Length)
            {
                throw new ArgumentOutOfRangeException("fileSize");
            }
            if (fileSize < 0 || fileSize > diMAX_MAX_FILE_DATA_SIZE)
            {
                throw new ArgumentOutOfRangeException("fileSize", "値が異常です（0以上" + diMAX_MAX_FILE_DATA_SIZE.ToString() + "byte以下");
            }
            if (timestampCreatorHdr == null)
            {
                throw new ArgumentNullException("timestampCreatorHdr");
            }

            // すでにデータが存在する場合は消去を行う
            if (mediaData != null)
            {
                // Pieces from an earlier Create are disposed before rebuilding, so callers still
                // holding the old array from GetMediaData hold disposed objects.
                for (int i = 0; i < mediaData.Length; i++)
                {
                    if (mediaData[i] != null)
                    {
                        mediaData[i].Dispose();
                    }
                }
                mediaData = null;

                strFileName = "";
                strMimeName = "";
                diFileDataSize = 0;
                diMediaDataTotalSize = 0;
            }

            // 作成を行う
            try
            {
                _mSub_Create(fileData, fileSize, fileName, mimeType, timestampCreatorHdr);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 送出データを参照する
        /// </summary>
        public ExtServerLib.ExtSendMediaData[] GetMediaData()
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            // Returns the internal array rather than a copy; it is null before the first Create.
            return mediaData;
        }

        /// <summary>
        /// True while any piece reports it is still sending, and false when no pieces exist. This
        /// lets callers wait before Create or Dispose, both of which dispose the pieces.
        /// </summary>
        public bool IsSending()
        {
            if (bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (mediaData == null)
            {
                return false;
            }
            for (int i = 0; i < mediaData.Length; i++)
            {
                if (mediaData[i].IsSending())
                {
                    return true;
                }
            }
            return false;
        }

    }
}
