/*
 * Node handle that carries one IDataNode payload together with two independent sets of links:
 * prev/next for a doubly linked list and parent/left/right for a binary tree, so one object can
 * sit in both structures at once. Links are read and written only through paired get/set methods,
 * with the getters returning through ref parameters. The payload is compared, cloned and disposed
 * through IDataNode. Copying gives a detached node whose payload is cloned with mCopyInstance and
 * whose links all start null.
 */
using System;

namespace ExtServerLib.Tools
{
    /// <summary>
    /// リストとツリーの両構造体参照で使うハンドル
    /// </summary>
    public class DataIndex : IDisposable
    {
        #region メンバ変数定義
        // プロパティ
        public IDataNode Data;
        // リストのリンク
        private DataIndex prev;
        private DataIndex next;
        // ツリーのリンク
        private DataIndex parent;
        private DataIndex left;
        private DataIndex right;
        #endregion

        #region コンストラクタ・デストラクタ定義
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataIndex()
        {
            this.Data = null;
            this.prev = null;
            this.next = null;
            this.parent = null;
            this.left = null;
            this.right = null;
        }
        /// <summary>
        /// 静的デストラクタ
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// 動的デストラクタ
        /// </summary>
        /// <param name="bDisposing">trueの場合にデータを解放する</param>
        protected void Dispose(bool bDisposing)
        {
            // The handle owns its payload: disposing it disposes Data when one is set and leaves
            // the linked nodes alone.
            if (bDisposing)
            {
                if (this.Data != null)
                {
                    this.Data.Dispose();
                }
            }
        }
        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="Object">Source Object</param>
        public DataIndex(DataIndex Object)
        {
            // Delegates to mCopy, which reads Object.Data, so Object must not be null.
            this.mCopy(Object);
        }
        /// <summary>
        /// インスタンスを受け取り、コピーを行う
        /// </summary>
        /// <param name="Object">Source Object</param>
        public void mCopy(DataIndex Object)
        {
            // Any payload already held is disposed before being replaced by a clone of the
            // source's payload; a source without data leaves this handle empty.
            if (this.Data != null)
            {
                this.Data.Dispose();
                this.Data = null;
            }

            if (Object.Data != null)
            {
                this.Data = (IDataNode)Object.Data.mCopyInstance();
            }
            // Links are not copied because they point into the source's own list and tree; whoever
            // owns the copy has to link it again.
            this.prev = null;
            this.next = null;
            this.parent = null;
            this.left = null;
            this.right = null;
        }
        #endregion

        #region 公開メソッド・プロパティ定義
        /// <summary>
        /// 比較処理を行う
        /// </summary>
        /// <param name="CompareTo">比較対象</param>
        /// <returns>
        /// IDataNodeのmCompareIndexの結果を返す
        /// 比較対象またはデータが無い場合は 0 を返す
        /// </returns>
        public int mCompareIndex(DataIndex CompareTo)
        {
            // A missing comparand or missing data on either side yields 0, so such handles compare
            // equal to anything; otherwise the payloads decide.
            if (CompareTo == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataIndex.mCompareIndex The CompareTo is null.");
                return 0;
            }
            else
            {
                if (this.Data != null && CompareTo.Data != null)
                {
                    return this.Data.mCompareIndex(CompareTo.Data);
                }
                else
                {
                    Debug.mWriteComment(Debug.enSpace.ERR, "DataIndex.mCompareIndex The Data is null.");
                    return 0;
                }
            }
        }

        /// <summary>
        /// 前後の移動ハンドル：次
        /// </summary>
        /// <param name="nexthdr">次の移動ハンドル</param>
        public void mSetNext(DataIndex nexthdr)
        {
            this.next = nexthdr;
        }
        /// <summary>
        /// 前後の移動ハンドル：次
        /// </summary>
        /// <param name="nexthdr">次の移動ハンドル</param>
        public void mGetNext(ref DataIndex nexthdr)
        {
            // The getters return through ref so a caller can advance a cursor in place, as in
            // x.mGetNext(ref x).
            nexthdr = this.next;
        }
        /// <summary>
        /// 前後の移動ハンドル：前
        /// </summary>
        /// <param name="prevhdr">前の移動ハンドル</param>
        public void mSetPrev(DataIndex prevhdr)
        {
            this.prev = prevhdr;
        }
        /// <summary>
        /// 前後の移動ハンドル：前
        /// </summary>
        /// <param name="prevhdr">前の移動ハンドル</param>
        public void mGetPrev(ref DataIndex prevhdr)
        {
            prevhdr = this.prev;
        }
        /// <summary>
        /// ツリー構造の親ハンドル
        /// </summary>
        /// <param name="parenthdr">親ハンドル</param>
        public void mSetParent(DataIndex parenthdr)
        {
            this.parent = parenthdr;
        }
        /// <summary>
        /// ツリー構造の親ハンドル
        /// </summary>
        /// <param name="parenthdr">親ハンドル</param>
        public void mGetParent(ref DataIndex parenthdr)
        {
            parenthdr = this.parent;
        }
        /// <summary>
        /// ツリー構造の親の左の子ハンドル
        /// </summary>
        /// <param name="lefthdr">左に配置するハンドル</param>
        public void mSetLeft(DataIndex lefthdr)
        {
            this.left = lefthdr;
        }
        /// <summary>
        /// ツリー構造の親の左の子ハンドル
        /// </summary>
        /// <param name="lefthdr">左に配置するハンドル</param>
        public void mGetLeft(ref DataIndex lefthdr)
        {
            lefthdr = this.left;
        }
        /// <summary>
        /// ツリー構造の親の右の子ハンドル
        /// </summary>
        /// <param name="righthdr">右に配置するハンドル</param>
        public void mSetRight(DataIndex righthdr)
        {
            this.right = righthdr;
        }
        /// <summary>
        /// ツリー構造の親の右の子ハンドル
        /// </summary>
        /// <param name="righthdr">右に配置するハンドル</param>
        public void mGetRight(ref DataIndex righthdr)
        {
            righthdr = this.right;
        }
        #endregion
    }
}
