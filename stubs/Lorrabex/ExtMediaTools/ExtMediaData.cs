// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：受信した1メディア（断片を組み立てたもの）
namespace Lorrabex.ExtMediaTools
{
    public class ExtMediaData
    {
        private string strMediaName;
        private long diTimestamp;
        private byte[] MediaData;
        private long diReceiveCount;

        internal ExtMediaData(string strInMediaName, long diInTimestamp, byte[] InMediaData, long diInReceiveCount)
        {
            strMediaName = strInMediaName;
            diTimestamp = diInTimestamp;
            MediaData = InMediaData;
            diReceiveCount = diInReceiveCount;
        }

        public string mGetMediaName()
        {
            return strMediaName;
        }

        public long mGetTimestamp()
        {
            return diTimestamp;
        }

        public int mGetMediaDataSize()
        {
            return MediaData.Length;
        }

        // クライアントで数えた受信番号
        public long mGetReceiveCount()
        {
            return diReceiveCount;
        }

        public byte[] mGetMediaDataHdr()
        {
            return MediaData;
        }
    }
}
