/*
 * Provides a node handle that can sit in a doubly linked list through prev and next and in a tree
 * through parent, left and right at the same time. The node carries its payload in Data. Links are
 * set and read only through the paired mSet and mGet methods, and the getters return their result
 * through a ref parameter.
 */
using System;

namespace ExtServerLib.Tools
{
    /// <summary>
    /// リストとツリーの両構造体参照で使うハンドル（IDataNodeNd用）
    /// </summary>
    public class DataIndexNd
    {
        #region メンバ変数定義
        // プロパティ
        public IDataNodeNd Data;
        // リストのリンク
        private DataIndexNd prev;
        private DataIndexNd next;
        // ツリーのリンク
        private DataIndexNd parent;
        private DataIndexNd left;
        private DataIndexNd right;
        #endregion

        #region コンストラクタ定義
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataIndexNd()
        {
            // A new node starts with no payload, and all five links are null.
            this.Data = null;
        }
        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="Object">Source Object</param>
        public DataIndexNd(DataIndexNd Object)
        {
            // Only the payload is copied, through mCopyInstance, so the copy starts unlinked; a
            // source with null Data gives a node with null Data.
            if (Object.Data != null)
            {
                this.Data = (IDataNodeNd)Object.Data.mCopyInstance();
            }
        }
        #endregion

        #region 公開メソッド定義
        public void mSetNext(DataIndexNd nexthdr)
        {
            this.next = nexthdr;
        }
        public void mGetNext(ref DataIndexNd nexthdr)
        {
            nexthdr = this.next;
        }
        public void mSetPrev(DataIndexNd prevhdr)
        {
            this.prev = prevhdr;
        }
        public void mGetPrev(ref DataIndexNd prevhdr)
        {
            prevhdr = this.prev;
        }
        public void mSetParent(DataIndexNd parenthdr)
        {
            this.parent = parenthdr;
        }
        public void mGetParent(ref DataIndexNd parenthdr)
        {
            parenthdr = this.parent;
        }
        public void mSetLeft(DataIndexNd lefthdr)
        {
            this.left = lefthdr;
        }
        public void mGetLeft(ref DataIndexNd lefthdr)
        {
            lefthdr = this.left;
        }
        public void mSetRight(DataIndexNd righthdr)
        {
            this.right = righthdr;
        }
        public void mGetRight(ref DataIndexNd righthdr)
        {
            righthdr = this.right;
        }
        #endregion
    }
}
