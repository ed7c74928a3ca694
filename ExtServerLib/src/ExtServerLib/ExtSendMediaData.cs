/*
 * Holds one reusable media buffer and coordinates a single writer with library-internal senders,
 * with one lock (mrLock) guarding all fields. The writer calls CreateMediaData once, then
 * LockMediaData to get the buffer, fills it, and calls UnlockMediaData to publish the valid length
 * and timestamp. Senders call GetMediaDataHdr, which raises a send count, and ReleaseMediaDataHdr,
 * which lowers it. Locking is refused while that count is above zero, and senders are refused
 * while the writer holds the lock, so writing and sending never overlap. After Dispose, all other
 * methods throw ObjectDisposedException.
 */
using System;
using ExtServerLib.Tools;

namespace ExtServerLib
{
    public class ExtSendMediaData : IDisposable
    {
        private bool bDataCreated;      // MediaDataが生成されているか
        /// <summary>
        /// Starts at -1; UnlockMediaData stores only -1 or a non-negative value here.
        /// </summary>
        private Int64 diMediaTimestamp;  // 最終メディアデータ生成時のタイムスタンプ

        private string strMediaName;     // メディア名[MediaDataの前(長さを含まない)]

        /// <summary>
        /// Counts the valid bytes from the start of the buffer and can be smaller than the buffer;
        /// for example, a 1024-byte buffer with 300 bytes written gives 300.
        /// </summary>
        private int iDataLength;        // 最終メディアデータ生成時のメディアデータ長
        /// <summary>
        /// Each GetMediaDataHdr adds one and each ReleaseMediaDataHdr subtracts one, so several
        /// senders can hold the buffer at once.
        /// </summary>
        private int iSendingCount;      // データ参照の数が格納される

        /// <summary>
        /// True from LockMediaData until a successful UnlockMediaData; while it is set,
        /// GetMediaDataHdr refuses to hand the buffer out.
        /// </summary>
        private bool bLocked;           // GetMediaDataの方法に誤りがあると、安全が保証されない
        /// <summary>
        /// Allocated once by CreateMediaData and set to null by Dispose; the writer and every
        /// sender receive this same array, not a copy.
        /// </summary>
        private byte[] MediaDataBytes;   // メディアの変更、送信、管理で使うことができる

        /// <summary>
        /// Each method takes this lock through MemoryResourceAutoLock for its whole body, so checks
        /// and state changes happen together.
        /// </summary>
        private MemoryResourceManager mrLock;

        private bool bDisposed;

        /// <summary>
        /// Leaves the instance without a buffer, so every method except CreateMediaData and Dispose
        /// throws InvalidOperationException until CreateMediaData succeeds.
        /// </summary>
        public ExtSendMediaData()
        {
            bDataCreated      = false;
            diMediaTimestamp  = -1;
            strMediaName      = "";
            iDataLength       = 0;
            iSendingCount     = 0;
            bLocked           = false;
            MediaDataBytes    = null;
            mrLock            = new MemoryResourceManager(1);
            bDisposed         = false;
        }

        /// <summary>
        /// Any exception from CreateMediaData, including a bad name or a negative size, reaches the
        /// caller unchanged.
        /// </summary>
        public ExtSendMediaData(string mediaName, int mediaSize)
            : this()
        {
            // 初期化とデータ生成
            try
            {
                this.CreateMediaData(mediaName, mediaSize);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A second call returns at once. The buffer reference is dropped under the lock, so it
        /// cannot happen partway through another method's locked section.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
                return;

            if (bDisposing)
            {
                using (new MemoryResourceAutoLock(mrLock))
                {
                    // 開放
                    MediaDataBytes = null;
                }
            }

            bDisposed = true;
        }

        /// <summary>
        /// Succeeds at most once per instance. Checks run in this order: disposed, already created,
        /// name, size, so the first failing check is the one reported. A size of 0 is accepted and
        /// gives an empty buffer. The name and flag are set only after allocation succeeds, so a
        /// failed allocation leaves the instance uncreated and the call can be tried again.
        /// </summary>
        public void CreateMediaData(string mediaName, int mediaBufferSize)
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated)
                    throw new InvalidOperationException("メディアデータはすでに生成されています");

                if (string.IsNullOrEmpty(mediaName))
                    throw new ArgumentException("mediaNameが空です");

                if (mediaBufferSize < 0)
                    throw new ArgumentException("mediaBufferSizeは0以上に設定してください");

                try
                {
                    MediaDataBytes = new byte[mediaBufferSize];
                }
                catch (Exception)
                {
                    throw;
                }

                // 名前設定
                strMediaName = mediaName;

                bDataCreated = true;
            }
        }

        /// <summary>
        /// Returns the live buffer for writing and marks it locked. It fails if it is already
        /// locked or if any sender has not yet released the buffer.
        /// </summary>
        public byte[] LockMediaData()
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                if (bLocked)
                    throw new InvalidOperationException("メディアデータはすでにロックされています");

                if (iSendingCount != 0)
                    throw new InvalidOperationException("メディアデータはすでに送信中です");

                bLocked = true;

                return (MediaDataBytes);
            }
        }

        /// <summary>
        /// Ends the writer's lock and publishes the length and timestamp. The passed reference is
        /// compared with the stored array by identity, and on success it is set to null so the
        /// caller's variable no longer points at the buffer. With a 1024-byte buffer, lengths 0
        /// through 1024 pass and 1025 throws.
        /// </summary>
        public void UnlockMediaData(ref byte[] locked, int mediaDataLength, Int64 timestamp )
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                if (bLocked == false)
                    throw new InvalidOperationException("メディアデータはロックされていません");

                if (iSendingCount != 0)
                    throw new InvalidOperationException("メディアデータはすでに送信中です");

                if (locked != MediaDataBytes)
                    throw new ArgumentException("lockedがロックされたデータと異なります");

                if ((mediaDataLength < 0) ||
                    (MediaDataBytes.Length < mediaDataLength))
                    throw new ArgumentException("mediaDataLengthが0未満かバッファーサイズを超えています");

                // Only values below -1 are rejected, so -1 and any non-negative value are both
                // stored as given.
                if (timestamp < -1)
                    throw new ArgumentException("timestampは-1か0以上に設定してください");

                // データ長さの設定
                iDataLength = mediaDataLength;

                // タイムスタンプの設定
                diMediaTimestamp = timestamp;

                // Cleared only after every check has passed, so a rejected call leaves the buffer
                // locked and the caller's reference unchanged.
                bLocked = false;
                locked = null;
            }
        }

        /// <summary>
        /// True while at least one GetMediaDataHdr has not yet been matched by a
        /// ReleaseMediaDataHdr.
        /// </summary>
        public bool IsSending()
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                if (0 < iSendingCount)
                {
                    return (true);
                }

                return (false);
            }
        }

        /// <summary>
        /// Returns the value from the last UnlockMediaData, or -1 if there has been none.
        /// </summary>
        public Int64 GetTimeStamp()
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                return (diMediaTimestamp);
            }
        }

        public string GetMediaName()
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                return (strMediaName);
            }
        }

        /// <summary>
        /// Returns the length from the last UnlockMediaData, or 0 if there has been none.
        /// </summary>
        public int GetMediaDataLength()
        {
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                return (iDataLength);
            }
        }

        // 正しくロックされているメディアデータを、送信用に
        internal byte[] GetMediaDataHdr()
        {
            // Each call adds one sender and returns the shared array. It is refused only while the
            // writer holds the lock, so a later LockMediaData fails until every sender has
            // released the buffer.
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                if (bLocked)
                    throw new InvalidOperationException("メディアデータはすでにロックされています");

                iSendingCount++;

                return (MediaDataBytes);
            }
        }

        // 正しくロックされているメディアデータを、送信用に
        internal void ReleaseMediaDataHdr(ref byte[] mediaDataBytes)
        {
            // Reverses one GetMediaDataHdr. The array must be the same one that was handed out and
            // the count must be positive; the count then drops by one and the caller's reference
            // is set to null. When the count reaches zero, LockMediaData is allowed again.
            using (new MemoryResourceAutoLock(mrLock))
            {
                if (bDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (bDataCreated == false)
                    throw new InvalidOperationException("メディアデータが生成されていません");

                if (mediaDataBytes != MediaDataBytes)
                    throw new ArgumentException("mediaDataBytesが取得したされたデータと異なります");

                if (bLocked)
                    throw new InvalidOperationException("メディアデータはすでにロックされています");

                if (iSendingCount <= 0)
                    throw new InvalidOperationException("送信カウントが既に０以下です");

                iSendingCount--;
                mediaDataBytes = null;
            }
        }
    }
}
