/*
 * Keeps IDataHdrNode items in a doubly linked list of DataHdrIndex nodes. While the structure is
 * marked sorted, it also threads the same nodes into a binary search tree ordered by
 * mCompareIndex, which serves lookups and finds where a sorted insert goes. Appending at head or
 * tail marks the structure unsorted and stops tree use, so lookups scan the list until
 * mSortAndOptimizeData shell-sorts the nodes, relinks the list in the chosen order and rebuilds
 * the tree from midpoints. Sorted inserts and deletions update list and tree together and are
 * counted, so callers can re-sort once a tolerance is passed.
 */
using System;
using System.Collections.Generic;

namespace ExtServerLib.Tools
{
    /// <summary>
    /// 複雑なソート・検索に対応した双方向リンクリスト構造体
    /// 参照用キー構造体・データ構造体はIFを継承して実装して利用する。
    /// ツリー構造において使用アドレスは同じであり、データのアドレスが変化することはない。
    /// </summary>
    public class DataHdrStructure
    {
        #region マクロ定義
        /// <summary>
        /// Adds are refused only when the count already exceeds this value, so the count tops out
        /// at 2147483647 (int.MaxValue). At 2147483646 one more add is still allowed, and at
        /// 2147483647 the next add is refused, which keeps iNodeNum from overflowing.
        /// </summary>
        private const int LISTNODE_MAXNUM   = 2147483646;
        /// <summary>
        /// Capacity of the l and r pending-range stacks in _mCreateTree; a build that needs this
        /// many pending ranges stops and returns 128.
        /// </summary>
        private const int QS_STACK_SIZE     = 10000;
        /// <summary>
        /// List-link positions used by the sorted-insert methods. _mAddToTree itself returns 0 for
        /// the root, 1 for a left child and 2 for a right child, so callers translate 1 to
        /// PARENTPOS_LEFT (2) and 2 to PARENTPOS_RIGHT (1) before choosing neighbours.
        /// </summary>
        private const int PARENTPOS_TROOT   = 0;
        private const int PARENTPOS_RIGHT   = 1;
        private const int PARENTPOS_LEFT    = 2;
        #endregion

        #region プロパティ定義
        /// <summary>
        /// Decides only the direction the list is linked in. The tree is always ordered ascending
        /// by mCompareIndex; Ascending puts the smallest key at head and Descending puts it at
        /// tail.
        /// </summary>
        public enum SortOrder
        {
            Ascending   = 0,
            Descending  = 1
        }
        #endregion

        #region メンバ変数定義
        private DataHdrIndex head;              // 双方向リスト構造の先頭を指す
        private DataHdrIndex tail;              // 双方向リスト構造の最後尾を指す
        private DataHdrIndex treeroot;          // 二分探索木構造のルートを指す
        private int iNodeNum;                   // DataHdrIndexの要素数　Head↔Tail間の要素数を保証する
        private SortOrder CurrentSortingOrder;  // 現在のリストのOrder設定
        private bool bSorted;                   // ソートが完了しているフラグ
        /// <summary>
        /// Int64.MaxValue marks a state that needs a full sort (after a head or tail append or a
        /// sort-order change). Sorted inserts and deletions increment it but never past that value,
        /// and mSortAndOptimizeData(int) compares it with a tolerance.
        /// </summary>
        private long diNonOptimizeActCounter;   // 現在ソート・最適化処理を行っていない変更操作回数を保持する
        #endregion

        #region コンストラクタ・デストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataHdrStructure()
        {
            head = null;
            tail = null;
            treeroot = null;
            iNodeNum = 0;
            CurrentSortingOrder = SortOrder.Ascending;
            // An empty structure counts as sorted with no pending changes, so a first
            // mAddDataHdrWithSort skips the sort and its node becomes the tree root.
            bSorted = true;
            diNonOptimizeActCounter = 0;
        }
        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="Object">複製対象</param>
        public DataHdrStructure(DataHdrStructure Object)
        {
            mCopy(Object);
        }
        /// <summary>
        /// インスタンスを受け取り、コピーを行う
        /// </summary>
        /// <param name="Object">複製対象</param>
        public void mCopy(DataHdrStructure Object)
        {
            // A null source leaves this instance untouched.
            if (Object == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure.mCopy The Source Instance is not prepared.");
                return;
            }

            // 削除処理によって自身のリストを破棄する
            mDeleteAllData();

            // リストの複製
            if (Object.head != null)
            {
                // Each source node is cloned through the DataHdrIndex copy constructor, and the
                // clones are chained with next and prev links in source order. ThisPrev trails one
                // behind so each clone is joined to the one before it, and the last clone becomes
                // the tail.
                this.head = new DataHdrIndex(Object.head);
                DataHdrIndex ObjIdx = null;
                Object.head.mGetNext(ref ObjIdx);
                DataHdrIndex ThisPrev = this.head;
                while (ObjIdx != null)
                {
                    DataHdrIndex ThisNew = new DataHdrIndex(ObjIdx);
                    ThisPrev.mSetNext(ThisNew);
                    ThisNew.mSetPrev(ThisPrev);

                    ObjIdx.mGetNext(ref ObjIdx);
                    ThisPrev.mGetNext(ref ThisPrev);
                }
                this.tail = ThisPrev;
            }
            // Counters and flags are copied as they stand, so an unsorted source gives an unsorted
            // copy that is sorted on its next sorted insert or explicit sort.
            this.iNodeNum = Object.iNodeNum;
            this.CurrentSortingOrder = Object.CurrentSortingOrder;
            this.bSorted = Object.bSorted;
            this.diNonOptimizeActCounter = Object.diNonOptimizeActCounter;

            // The clones are threaded into a tree only when the copy will search it; an unsorted
            // copy keeps treeroot null and searches the list linearly.
            if (bSorted)
            {
                _mCreateTree();
            }
        }
        #endregion

        #region 非公開メソッド
        /// <summary>
        /// ツリーに要素を射影して親を判断する
        /// </summary>
        /// <param name="AddHdr">射影対象</param>
        /// <param name="ParentHdr">挿入された場所の親Hdr</param>
        /// <returns>0:initialize, 1: as left child, 2: as right child</returns>
        private int _mAddToTree(DataHdrIndex AddHdr, ref DataHdrIndex ParentHdr)
        {
            // With no tree yet, the node becomes the root with all its tree links cleared, and no
            // parent is reported.
            if (this.treeroot == null)
            {
                AddHdr.mSetParent(null);
                AddHdr.mSetLeft(null);
                AddHdr.mSetRight(null);
                this.treeroot = AddHdr;
                ParentHdr = null;
                return PARENTPOS_TROOT;
            }
            else
            {
                DataHdrIndex TreeIdx = this.treeroot;
                DataHdrIndex SubTreeIdx = null;
                // Descends from the root, going left only when the existing node compares greater
                // (mCompareIndex > 0), so a key equal to an existing one always lands in that
                // node's right subtree, after it in an in-order walk. SubTreeIdx ends on the last
                // real node visited, which becomes the parent.
                while (TreeIdx != null)
                {
                    SubTreeIdx = TreeIdx;
                    if (TreeIdx.Data.mCompareIndex(AddHdr.Data) > 0)
                    {
                        TreeIdx.mGetLeft(ref TreeIdx);
                    }
                    else
                    {
                        TreeIdx.mGetRight(ref TreeIdx);
                    }
                }
                // 最終的に存在しない側の木と同じ場所に挿入する
                AddHdr.mSetParent(SubTreeIdx);
                // Repeats the final comparison to pick which empty slot of the parent takes the
                // node. The new node is always a leaf, so its own child links are cleared.
                if (SubTreeIdx.Data.mCompareIndex(AddHdr.Data) > 0)
                {
                    SubTreeIdx.mSetLeft(AddHdr);
                    AddHdr.mSetLeft(null);
                    AddHdr.mSetRight(null);
                    ParentHdr = SubTreeIdx;
                    return 1;
                }
                else
                {
                    SubTreeIdx.mSetRight(AddHdr);
                    AddHdr.mSetLeft(null);
                    AddHdr.mSetRight(null);
                    ParentHdr = SubTreeIdx;
                    return 2;
                }
            }
        }
        /// <summary>
        /// mDeleteFromTree補助関数：削除する要素を入れ替え予定の要素と入れ替える
        /// </summary>
        /// <param name="n">疑似削除される対象</param>
        /// <param name="m">対象と入れ替わる要素</param>
        private void _mSub_Replace(DataHdrIndex n, DataHdrIndex m)
        {
            // Puts m into n's slot: m takes n's parent and either becomes the tree root or
            // replaces n in whichever child link of the parent pointed at n. A null m simply
            // empties that slot, and n must have a parent unless it is the root.
            DataHdrIndex ParentHdr = null;
            DataHdrIndex juga = null;

            n.mGetParent(ref ParentHdr);
            if (m != null)
            {
                m.mSetParent(ParentHdr);
            }
            if (n == this.treeroot)
            {
                this.treeroot = m;
            }
            else
            {
                ParentHdr.mGetLeft(ref juga);
                if (juga == n)
                {
                    ParentHdr.mSetLeft(m);
                }
                else
                {
                    ParentHdr.mSetRight(m);
                }
            }
            // n's own links are cleared so it no longer points into the tree. A caller that reuses
            // n, as _mDeleteFromTree does with the successor, must set its links again afterwards.
            n.mSetParent(null);
            n.mSetLeft(null);
            n.mSetRight(null);
        }
        /// <summary>
        /// 二分木から特定要素を削除する
        /// </summary>
        /// <param name="DelHdr">削除対象</param>
        /// <returns>(注意)探索木が既に破損していた場合は 1 を返す</returns>
        private int _mDeleteFromTree(DataHdrIndex DelHdr)
        {
            // Tree links are maintained only while the structure is sorted, so nothing changes
            // here otherwise and 1 is returned.
            if (!this.bSorted)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataHdrStructure._mDeleteFromTree The DataTree is not sorted.");
                return 1;
            }
            if (DelHdr == null)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataHdrStructure._mDeleteFromTree The DataTree DelHdr is null.");
                return 1;
            }
            DataHdrIndex Left = null;
            DataHdrIndex Right = null;
            DelHdr.mGetLeft(ref Left);
            DelHdr.mGetRight(ref Right);
            // With at most one child, that child (or null) takes the deleted node's place
            // directly.
            if (Left == null)
            {
                this._mSub_Replace(DelHdr, Right);
            }
            else if (Right == null)
            {
                this._mSub_Replace(DelHdr, Left);
            }
            else
            {
                // With two children, walks left from the right child to the smallest node of the
                // right subtree; this in-order successor never has a left child.
                DataHdrIndex ReqtoDel = Right;
                DataHdrIndex minSubTrace = null;
                while (true)
                {
                    if (ReqtoDel == null)
                    {
                        break;
                    }
                    minSubTrace = ReqtoDel;
                    ReqtoDel.mGetLeft(ref ReqtoDel);
                }
                /* ここからは、(DataHdrIndex)DelHdr から派生して(DataHdrIndex)SubTrace が生成される建付け */
                DataHdrIndex SubTrace = minSubTrace;
                // The successor is spliced out first by moving its right child up, before DelHdr's
                // links are read. This order matters because, when the successor is DelHdr's own
                // right child, the splice rewrites that right link. Example: deleting 5, whose
                // right child 7 has no left child but has right child 9, sets 5's right link to 9
                // before 7 copies it, so 7 ends up with right child 9 rather than itself.
                DataHdrIndex SubRight = null;
                SubTrace.mGetRight(ref SubRight);
                this._mSub_Replace(SubTrace, SubRight);
                DataHdrIndex DelParent = null;
                DataHdrIndex DelLeft = null;
                DataHdrIndex DelRight = null;
                DelHdr.mGetParent(ref DelParent);
                DelHdr.mGetLeft(ref DelLeft);
                DelHdr.mGetRight(ref DelRight);
                SubTrace.mSetParent(DelParent);
                SubTrace.mSetLeft(DelLeft);
                SubTrace.mSetRight(DelRight);
                DataHdrIndex Sub_Left = null;
                DataHdrIndex Sub_Right = null;
                // When DelHdr is the root its parent is null, and treeroot is updated instead of a
                // child link.
                if(DelParent != null)
                {
                    DelParent.mGetLeft(ref Sub_Left);
                    DelParent.mGetRight(ref Sub_Right);
                }
                if(DelHdr == this.treeroot)
                {
                    this.treeroot = SubTrace;
                }
                else if(Sub_Left == DelHdr)
                {
                    DelParent.mSetLeft(SubTrace);
                }
                else
                {
                    DelParent.mSetRight(SubTrace);
                }
                // The children taken over from DelHdr are re-parented to the successor, which
                // completes its move into DelHdr's position.
                if(DelLeft != null)
                {
                    DelLeft.mSetParent(SubTrace);
                }
                if(DelRight != null)
                {
                    DelRight.mSetParent(SubTrace);
                }
                DelHdr.mSetParent(null);
                DelHdr.mSetLeft(null);
                DelHdr.mSetRight(null);
            }
            return 0;
        }
        /// <summary>
        /// 二分木から要素を探索する
        /// </summary>
        /// <param name="RefIndexData">検索対象の参照キー構造体</param>
        /// <param name="OutHdr">見つからない場合: nullを返す, それ以外はHdrを返す</param>
        /// <returns>0 :Successed, 1 :Not sorted, 128 :Failed</returns>
        private int _mGetHdrFromTree(IDataHdrNode RefIndexData, ref DataHdrIndex OutHdr)
        {
            // A null key returns 128 without touching OutHdr, whereas the unsorted case below
            // clears it.
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure._mGetHdrFromTree The RefIndexData is null.");
                return 128;
            }
            if (!this.bSorted)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataHdrStructure._mGetHdrFromTree The DataTree is not sorted.");
                OutHdr = null;
                return 1;
            }
            // Binary search by mCompareIndex: go left when the node compares greater, right when
            // smaller, and stop at the first equal node. A missing key walks off a leaf, leaving
            // null in OutHdr while still returning 0, so callers test OutHdr rather than the
            // return value. With duplicates, the first equal node met on the path from the root is
            // returned.
            int iComapreResult = 0;
            DataHdrIndex TreeIdx = this.treeroot;
            while (TreeIdx != null)
            {
                iComapreResult = TreeIdx.Data.mCompareIndex(RefIndexData);
                if (iComapreResult > 0)
                {
                    TreeIdx.mGetLeft(ref TreeIdx);
                }
                else if (iComapreResult == 0)
                {
                    break;
                }
                else
                {
                    TreeIdx.mGetRight(ref TreeIdx);
                }
            }
            OutHdr = TreeIdx;
            return 0;
        }
        /// <summary>
        /// 二分木ツリーを再生する
        /// </summary>
        private int _mCreateTree()
        {
            //スタックを手作業で積んで、中央の要素から順にツリーへ追加する

            if (this.iNodeNum <= 0)
            {
                // An empty list has nothing to build.
                return 0;
            }

            // treeroot is reset and every node's tree links are cleared while the list is copied
            // into an array in list order, so no stale child link survives into the new tree. This
            // relies on the list being linked in the current sort order and on iNodeNum matching
            // its length.
            this.treeroot = null;
            DataHdrIndex Dataworker = this.head;
            DataHdrIndex[] iArray = new DataHdrIndex[iNodeNum];

            // リスト順のままデータ配列を作る
            for (int j = 0; j < iArray.Length; j++)
            {
                Dataworker.mSetParent(null);
                Dataworker.mSetLeft(null);
                Dataworker.mSetRight(null);
                iArray[j] = Dataworker;
                Dataworker.mGetNext(ref Dataworker);
            }

            // 作成した配列を分割しながらツリーを作る
            DataHdrIndex dummy = null;
            int iTmp;
            int[] l, r;
            int st, s, sub_l, sub_r, length;
            length = iArray.Length;
            // l and r hold the bounds of ranges still to be added, used as a stack with st as its
            // depth. Each pass inserts the middle element of a range, pushes the right part and
            // carries on with the left part, so every element enters the tree after the element
            // that splits its range.
            l = new int[QS_STACK_SIZE];
            r = new int[QS_STACK_SIZE];
            Array.Clear(l, 0, l.Length);
            Array.Clear(r, 0, r.Length);
            l[0] = 0;
            r[0] = length - 1;
            st = 1;
            // 同じキーが並ぶ区間では、昇順は先頭・降順は末尾の要素を根にして、ツリーの並びをリストの並びに揃える
            int iStep = (this.CurrentSortingOrder == SortOrder.Ascending) ? -1 : 1;
            while (st > 0)
            {
                st--;
                sub_l = l[st];
                sub_r = r[st];
                while (true)
                {
                    // Example with 5 distinct keys: range 0..4 inserts index 2 and pushes 3..4,
                    // then 0..1 inserts 0 and pushes 1..1. Popping inserts 1, then 3..4 inserts 3
                    // and pushes 4..4, which inserts 4. The result has root 2, children 0 and 3,
                    // and three levels.
                    iTmp = (sub_l + sub_r) / 2;
                    // The midpoint shifts only while staying within sub_l..sub_r, so a range made
                    // entirely of equal keys is rooted at its first element for ascending order or
                    // its last for descending.
                    while (sub_l <= iTmp + iStep && iTmp + iStep <= sub_r && iArray[iTmp + iStep].Data.mCompareIndex(iArray[iTmp].Data) == 0)
                    {
                        iTmp += iStep;
                    }
                    this._mAddToTree(iArray[iTmp], ref dummy);
                    // A single-element range is finished once its element is added.
                    if (sub_l == sub_r)
                    {
                        break;
                    }
                    // When the chosen index is the end of the range there is no right part to
                    // push.
                    if (iTmp < sub_r)
                    {
                        l[st] = iTmp + 1; r[st] = sub_r; st++;

                        // Reaching QS_STACK_SIZE pending ranges stops the build and returns 128,
                        // with only the elements added so far in the tree.
                        if (st >= QS_STACK_SIZE)
                        {
                            return 128;
                        }
                    }
                    // When the chosen index is at the start of the range no left part remains, so
                    // the next pending range is popped.
                    if (sub_l >= iTmp)
                    {
                        break;
                    }
                    sub_r = iTmp - 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// 本リストから要素を削除する
        /// </summary>
        private void _mDelete(DataHdrIndex tar)
        {
            // tar must be a node currently in this list. Its previous node is read before anything
            // changes; the node is then removed from the tree (only while the tree is in use) and
            // unlinked from the list, moving head or tail when it sits at either end.
            DataHdrIndex DataIndex = tar;
            DataHdrIndex TargetPrev = null;
            DataIndex.mGetPrev(ref TargetPrev);

            if(this.bSorted == true)
            {
                // 探索専用二分木から対象要素を削除する
                this._mDeleteFromTree(DataIndex);
            }
            // 双方向リスト構造から対象要素を削除する
            if (DataIndex == this.head)
            {
                // Removing the head advances head to its successor, which is null when the list
                // had one node.
                DataIndex.mGetNext(ref this.head);
            }
            else
            {
                DataHdrIndex TargetNext = null;
                DataIndex.mGetNext(ref TargetNext);
                TargetPrev.mSetNext(TargetNext);
            }
            if (DataIndex == this.tail)
            {
                // Removing the tail moves tail back to its predecessor, which is null when the
                // list had one node.
                DataIndex.mGetPrev(ref this.tail);
            }
            else
            {
                DataHdrIndex TargetNext = null;
                DataIndex.mGetNext(ref TargetNext);
                // The next node's prev link takes the removed node's prev, which is null when the
                // head was removed, so the new head has no predecessor.
                TargetNext.mSetPrev(TargetPrev);
            }

            DataIndex = null;           // ガベコレ
            this.iNodeNum--;
            // The counter saturates at Int64.MaxValue, so deletions never lower the full-sort
            // marker.
            if (this.diNonOptimizeActCounter < Int64.MaxValue)
            {
                this.diNonOptimizeActCounter++;
            }

            // Once one or zero nodes remain, a sort is requested. For zero nodes it resets every
            // field through mDeleteAllData; for one node it relinks the lone node and rebuilds the
            // tree, which also clears a pending unsorted state.
            if (this.iNodeNum <= 1)
            {
                mSortAndOptimizeData();
            }
        }
        #endregion

        #region 公開メソッド
        /// <summary>
        /// 順序指定初期値の change method
        /// </summary>
        /// <param name="Order">Defines the tree structure</param>
        /// <returns>0 :Successed, 128 :Failed</returns>
        public int mSetSortOrder(SortOrder Order)
        {
            // Switching to the current order does nothing.
            if (this.CurrentSortingOrder == Order)
            {
                return 0;
            }
            this.CurrentSortingOrder = Order;
            // With two or more nodes the list now runs the wrong way, so it is marked unsorted
            // with the counter at Int64.MaxValue, and the tree goes unused until the next sort
            // relinks everything. With zero or one node the list reads the same either way and
            // stays sorted.
            if (this.iNodeNum >= 2)
            {
                this.bSorted = false;
                this.diNonOptimizeActCounter = Int64.MaxValue;
            }
            return 0;
        }
        /// <summary>
        /// 先頭データに連結リストの先頭ポインタを付け替えながら追加する
        /// </summary>
        /// <param name="InData">追加対象の移動データ管理構造体</param>
        /// <returns>0 :Successed, 128 :Failed</returns>
        public int mAddDataHdrToHead(IDataHdrNode InData)
        {
            DataHdrIndex MoveData = null;

            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure.mAddDataHdrToHead The List is Full.");
                return 128;
            }

            // The node is linked in front of the current head without touching the tree, so
            // ordering is lost: bSorted drops and the counter is set to Int64.MaxValue, making the
            // next sort or sorted insert rebuild everything.
            MoveData = new DataHdrIndex();
            MoveData.Data = InData;

            if (this.head != null)
            {
                // 賢弟
                this.head.mSetPrev(MoveData);
            }
            else
            {
                // 初回が賢弟であり、それ以外は処理されない。
                this.tail = MoveData;
            }
            MoveData.mSetNext(this.head);
            this.head = MoveData;
            this.iNodeNum++;
            this.bSorted = false;
            this.diNonOptimizeActCounter = Int64.MaxValue;
            return 0;
        }
        /// <summary>
        /// 末尾データに連結リストの末尾ポインタを付け替えながら追加する
        /// </summary>
        /// <param name="InData">追加対象の移動データ管理構造体</param>
        /// <returns>0 :Successed, 128 :Failed</returns>
        public int mAddDataHdrToTail(IDataHdrNode InData)
        {
            DataHdrIndex MoveData = null;

            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure.mAddDataHdrToTail The List is Full.");
                return 128;
            }

            // Mirror of mAddDataHdrToHead at the other end. The new node becomes tail, and also
            // head when the list was empty; the tree is left as it was and the structure is marked
            // for a full sort.
            MoveData = new DataHdrIndex();
            MoveData.Data = InData;

            if (this.tail != null)
            {
                // 賢弟
                this.tail.mSetNext(MoveData);
            }
            else
            {
                // 初回が賢弟であり、それ以外は処理されない。
                this.head = MoveData;
            }
            MoveData.mSetPrev(this.tail);
            this.tail = MoveData;
            this.iNodeNum++;
            this.bSorted = false;
            this.diNonOptimizeActCounter = Int64.MaxValue;
            return 0;
        }
        /// <summary>
        /// ソート順を保ったまま要素を追加する
        /// </summary>
        /// <param name="InData">追加するデータ</param>
        /// <returns>0 :Successed, 128 :Failed</returns>
        public int mAddDataHdrWithSort(IDataHdrNode InData)
        {
            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure.mAddDataHdrWithSort The List is Full.");
                return 128;
            }
            // Sorting first makes the tree match the list, which is required because the new
            // node's list neighbours are taken from its tree parent.
            if (!this.bSorted)
            {
                this.mSortAndOptimizeData();
            }
            //////////////////////////////////
            /* 二分木に射影して、ソート順を定義する */
            DataHdrIndex MoveData = new DataHdrIndex();
            MoveData.Data = InData;
            DataHdrIndex ParentHdr = null;
            int ParentPos = PARENTPOS_TROOT;
            int iRetVal = this._mAddToTree(MoveData, ref ParentHdr);
            
            // Only the parent returned by the tree is needed to find the list neighbours. A new
            // leaf is always adjacent in sort order to its parent, because the parent had an empty
            // slot on that side.
            if(iRetVal == 0)
            {
                ParentPos = PARENTPOS_TROOT;
            }
            else if(iRetVal == 1)
            {
                ParentPos = PARENTPOS_LEFT;
            }
            else if(iRetVal == 2)
            {
                ParentPos = PARENTPOS_RIGHT;
            }

            bool Order = false;
            if (this.CurrentSortingOrder == SortOrder.Ascending)
            {
                Order = true;
            }

            DataHdrIndex NextHdr = null;
            DataHdrIndex PrevHdr = null;
            // 論理方式で双方向リストをソート順にリンクする
            if (ParentPos == PARENTPOS_TROOT)
            {
                NextHdr = null; 
                PrevHdr = null;
            }
            else if (ParentPos == PARENTPOS_LEFT)
            {
                // As a left child the new node comes just before its parent in ascending order. In
                // an ascending list it therefore goes between the parent's prev and the parent; a
                // descending list runs the other way, so it goes between the parent and the
                // parent's next.
                if (Order == true)
                {
                    // 昇順
                    NextHdr = ParentHdr;
                    ParentHdr.mGetPrev(ref PrevHdr);
                }
                else
                {
                    // 降順
                    PrevHdr = ParentHdr;
                    ParentHdr.mGetNext(ref NextHdr);
                }
            }
            else if (ParentPos == PARENTPOS_RIGHT)
            {
                // Example: ascending list 3,7,9 with tree root 7 and children 3 and 9. Adding 5
                // descends from 7 to 3 and becomes the right child of 3, so it is linked between 3
                // and 7, giving 3,5,7,9.
                if (Order == true)
                {
                    // 昇順
                    PrevHdr = ParentHdr;
                    ParentHdr.mGetNext(ref NextHdr);
                }
                else
                {
                    // 降順
                    NextHdr = ParentHdr;
                    ParentHdr.mGetPrev(ref PrevHdr);
                }
            }

            /* $$$$ここから先は、(DataHdrIndex)MoveData、(DataHdrIndex)ParentHdr、(DataHdrIndex)NextHdr、(DataHdrIndex)PrevHdr だけでやりくりされる。$$$$ */
            MoveData.mSetNext(NextHdr);
            MoveData.mSetPrev(PrevHdr);
            // Null neighbours mean the new node lies at an end of the list, so head or tail moves
            // to it; inserting into an empty structure sets both.
            if(PrevHdr == null)
            {
                this.head = MoveData;
            }
            else
            {
                PrevHdr.mSetNext(MoveData);
            }
            if (NextHdr == null)
            {
                this.tail = MoveData;
            }
            else
            {
                NextHdr.mSetPrev(MoveData);
            }

            // bSorted stays true because list and tree were updated together; the counter records
            // one more change made without rebalancing the tree.
            this.iNodeNum++;  // 要素を追加したので増やす
            if (this.diNonOptimizeActCounter < Int64.MaxValue)
            {
                this.diNonOptimizeActCounter++;
            }
            return 0;
        }

        /// <summary>
        /// Same as mAddDataHdrWithSort, except that when a node with an equal key already exists,
        /// that node keeps its place and only its Data is replaced by InData, leaving the count and
        /// the counter unchanged.
        /// </summary>
        public int mAddDataHdrWithSortOW(IDataHdrNode InData)
        {
            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure.mAddDataHdrWithSortOW The List is Full.");
                return 128;
            }
            if (!this.bSorted)
            {
                this.mSortAndOptimizeData();
            }

            //////////////////////////////////
            /* 二分木に射影して、ソート順を定義する */
            DataHdrIndex MDHData = null;
            // The lookup runs after any needed sort, so it is a tree search; with several equal
            // keys, only the first one met on the search path is overwritten.
            this._mGetHdrFromTree(InData, ref MDHData);
            if(MDHData != null)
            {
                MDHData.Data = InData;
            }
            else
            {
                // No equal key was found, so the item is inserted exactly as in
                // mAddDataHdrWithSort.
                DataHdrIndex MoveData = new DataHdrIndex();
                MoveData.Data = InData;
                DataHdrIndex ParentHdr = null;
                int ParentPos = PARENTPOS_TROOT;
                int iRetVal = this._mAddToTree(MoveData, ref ParentHdr);

                if (iRetVal == 0)
                {
                    ParentPos = PARENTPOS_TROOT;
                }
                else if (iRetVal == 1)
                {
                    ParentPos = PARENTPOS_LEFT;
                }
                else if (iRetVal == 2)
                {
                    ParentPos = PARENTPOS_RIGHT;
                }

                bool Order = false;
                if (this.CurrentSortingOrder == SortOrder.Ascending)
                {
                    Order = true;
                }

                DataHdrIndex NextHdr = null;
                DataHdrIndex PrevHdr = null;
                // 論理方式で双方向リストをソート順にリンクする
                if (ParentPos == PARENTPOS_TROOT)
                {
                    NextHdr = null;
                    PrevHdr = null;
                }
                else if (ParentPos == PARENTPOS_LEFT)
                {
                    if (Order == true)
                    {
                        // 昇順
                        NextHdr = ParentHdr;
                        ParentHdr.mGetPrev(ref PrevHdr);
                    }
                    else
                    {
                        // 降順
                        PrevHdr = ParentHdr;
                        ParentHdr.mGetNext(ref NextHdr);
                    }
                }
                else if (ParentPos == PARENTPOS_RIGHT)
                {
                    if (Order == true)
                    {
                        // 昇順
                        PrevHdr = ParentHdr;
                        ParentHdr.mGetNext(ref NextHdr);
                    }
                    else
                    {
                        // 降順
                        NextHdr = ParentHdr;
                        ParentHdr.mGetPrev(ref PrevHdr);
                    }
                }

                /* $$$$ここから先は、(DataHdrIndex)MoveData、(DataHdrIndex)ParentHdr、(DataHdrIndex)NextHdr、(DataHdrIndex)PrevHdr だけでやりくりされる。$$$$ */
                MoveData.mSetNext(NextHdr);
                MoveData.mSetPrev(PrevHdr);
                if (PrevHdr == null)
                {
                    this.head = MoveData;
                }
                else
                {
                    PrevHdr.mSetNext(MoveData);
                }
                if (NextHdr == null)
                {
                    this.tail = MoveData;
                }
                else
                {
                    NextHdr.mSetPrev(MoveData);
                }

                this.iNodeNum++;  // 要素を追加したので増やす
                if (this.diNonOptimizeActCounter < Int64.MaxValue)
                {
                    this.diNonOptimizeActCounter++;
                }
            }
            return 0;
        }
        /// <summary>
        /// listのソートを行う
        /// シェルソートを行っているだけです
        /// よって、安定ソートではない
        /// </summary>
        /// <returns>0: Successed, 128 :Failed</returns>
        public int mSortAndOptimizeData()
        {
            // Nothing to do when the structure is sorted with no counted changes since the last
            // sort.
            if (this.bSorted && this.diNonOptimizeActCounter == 0)
            {
                return 0;
            }
            // The methods here mark the structure unsorted only together with a counter of
            // Int64.MaxValue, so this combination is reported and refused with 128.
            if (!this.bSorted && this.diNonOptimizeActCounter == 0)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataHdrStructure.mSortAndOptimizeData Logical error.");
                return 128;
            }

            // With no nodes, everything is reset instead of sorted.
            if (this.iNodeNum <= 0)
            {
                return this.mDeleteAllData();
            }
            ////////////////////////////////////////////////////////////
            // ここから下でシェルソートのプログラムを行う

            // 一切ソートされていない状態でデータ配列を作る
            DataHdrIndex Dataworker = this.head;
            // The array holds the nodes in their current list order; the walk relies on iNodeNum
            // matching the list length.
            DataHdrIndex[] iArray = new DataHdrIndex[iNodeNum];
            
            for (int j = 0; j < iArray.Length; j++)
            {
                iArray[j] = Dataworker;
                Dataworker.mGetNext(ref Dataworker);
            }

            DataHdrIndex TmpHdr;    // ソートの為の仮置き用データ管理構造体
            int k, gap, h, length;
            length = iArray.Length;

            // The gap sequence 1, 4, 13, 40, ... grows until it reaches the length, and integer
            // division by 3 then steps back down through the same values to 1. Example: for 10
            // nodes k becomes 13; the 13 pass does nothing because no index reaches 13, and then
            // gaps 4 and 1 run.
            k = 1;
            while (k < length)
            {
                k = k * 3 + 1;
            }

            for (gap = k; gap > 0; gap /= 3)
            {
                // Gapped insertion sort: the held node moves down while the node gap places
                // earlier compares greater. The array therefore ends ascending by mCompareIndex
                // whatever the SortOrder, and k is reused here as the slot being filled.
                for (int count = gap; count < length; count++) //二個目の要素から末尾までループ
                {
                    TmpHdr = iArray[count]; //現在ソートしたい要素を保存

                    //前のやつとくらべて入れ替え
                    h = count - gap;
                    k = count;
                    while (true)
                    {
                        if ((h >= 0) && (iArray[h].Data.mCompareIndex(TmpHdr.Data) > 0))
                        {
                            iArray[k] = iArray[h];
                            k -= gap;
                            h -= gap;
                        }
                        else
                        {
                            break;
                        }
                    }
                    iArray[k] = TmpHdr;
                }
            }

            // 適切にソートされた配列データから双方向リストを作る
            if (this.CurrentSortingOrder == SortOrder.Ascending)
            {
                // Ascending order links the array front to back; descending links it back to
                // front, so the largest key becomes head.
                for (int count = 0; count < iArray.Length - 1; count++)
                {
                    iArray[count].mSetNext(iArray[count + 1]);
                    iArray[count + 1].mSetPrev(iArray[count]);
                }
                this.head = iArray[0];
                // The new ends still carry links from the old order, so head's prev and tail's
                // next are cleared explicitly.
                this.head.mSetPrev(null);
                this.tail = iArray[iArray.Length - 1];
                this.tail.mSetNext(null);
            }
            else
            {
                for (int count = iArray.Length - 2; count >= 0; count--)
                {
                    iArray[count + 1].mSetNext(iArray[count]);
                    iArray[count].mSetPrev(iArray[count + 1]);
                }
                this.head = iArray[iArray.Length - 1];
                this.head.mSetPrev(null);
                this.tail = iArray[0];
                this.tail.mSetNext(null);
            }

            // ソート後の二分木を作る
            this._mCreateTree();
            // The structure is marked sorted with no pending changes only after both the list and
            // the tree have been rebuilt.
            this.bSorted = true;

            this.diNonOptimizeActCounter = 0;
            return 0;

        }
        /// <summary>
        /// 未最適化の変更操作回数が許容値を超えた場合にlistのソートを行う
        /// </summary>
        /// <param name="iToleranceLevel">Set tolerance level of do not optimize action.</param>
        /// <returns>0: Successed, 128 :Failed</returns>
        public int mSortAndOptimizeData(int iToleranceLevel)
        {
            // An unsorted structure is sorted whatever the tolerance; a sorted one is re-sorted
            // only when more sorted inserts and deletions have been counted than iToleranceLevel.
            // Example: with a tolerance of 100, a counter of 100 leaves the tree as it is, while
            // 101 triggers a rebuild. Always returns 0, even when the inner sort returns 128.
            if (!this.bSorted)
            {
                this.mSortAndOptimizeData();
            }
            else
            {
                if (this.diNonOptimizeActCounter > iToleranceLevel)
                {
                    mSortAndOptimizeData();
                }
            }
            return 0;
        }
        /// <summary>
        /// 要素を二分探索して返す
        /// </summary>
        /// <param name="RefIndexData">探すデータ</param>
        /// <param name="OutHdrData">返すデータ</param>
        /// <returns>0 : Successed, 1 :NotFound, 128 :Failed</returns>
        public int mGetDataHdr(IDataHdrNode RefIndexData, ref IDataHdrNode OutHdrData)
        {
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure.mGetDataHdr A RefIndexData is null.");
                return 128;
            }
            // OutHdrData must be null on entry; a non-null value is refused with 128 rather than
            // overwritten.
            if (OutHdrData != null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrStructure.mGetDataHdr A OutHdrData is NOT null.");
                return 128;
            }

            // While sorted, the tree is searched; otherwise the list is scanned from head and the
            // first node that compares equal is returned.
            if (this.bSorted)
            {
                /* 二分木からの場合 */
                DataHdrIndex Target = null;
                this._mGetHdrFromTree(RefIndexData, ref Target);
                if(Target != null)
                {
                    OutHdrData = Target.Data;
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                /* リストのみからの場合 */
                // 最初から線形探索 (ソートされていないので)
                DataHdrIndex src = this.head;
                while (src != null)
                {
                    if (src.Data.mCompareIndex(RefIndexData) == 0)
                    {
                        break;
                    }
                    src.mGetNext(ref src);
                }
                if (src == null)
                {
                    // Not found
                    return 1;
                }
                else
                {
                    OutHdrData = src.Data;
                    return 0;
                }
            }
        }
        /// <summary>
        /// 要素を探索して返し、リストと二分木から要素を削除する
        /// </summary>
        /// <param name="RefIndexData">探すデータ</param>
        /// <param name="OutPickedHdrData">返すデータ</param>
        /// <returns>0 : Successed, 1 :NotFound</returns>
        public int mPickDataHdr(IDataHdrNode RefIndexData, ref IDataHdrNode OutPickedHdrData)
        {
            DataHdrIndex src = null;

            // Finds the node the same way as mGetDataHdr but without its argument checks, then
            // removes it from list and tree through _mDelete. OutPickedHdrData is set only when
            // something is found.
            if (this.bSorted)
            {
                /* 二分木からの場合 */
                src = null;
                this._mGetHdrFromTree(RefIndexData, ref src);
            }
            else
            {
                /* リストのみからの場合 */
                // 最初から線形探索 (ソートされていないので)
                src = this.head;
                while (src != null)
                {
                    if (src.Data.mCompareIndex(RefIndexData) == 0)
                    {
                        break;
                    }
                    src.mGetNext(ref src);
                }
            }

            if (src == null)
            {
                // Not found
                return 1;
            }
            else
            {
                OutPickedHdrData = src.Data;
                _mDelete(src);
                return 0;
            }
        }
        /// <summary>
        /// リスト先頭の要素を返し、リストから省く
        /// </summary>
        /// <param name="OutPickedHdrData">返すデータ</param>
        /// <returns>0 : Successed, 1 :Empty</returns>
        public int mPickHeadDataHdr(ref IDataHdrNode OutPickedHdrData)
        {
            if (this.head == null)
            {
                return 1;
            }
            // The data is taken before _mDelete unlinks the node. In a sorted ascending list this
            // is the smallest key, and in a sorted descending list the largest.
            OutPickedHdrData = this.head.Data;
            _mDelete(this.head);
            return 0;
        }
        /// <summary>
        /// リスト末尾の要素を返し、リストから省く
        /// </summary>
        /// <param name="OutPickedHdrData">返すデータ</param>
        /// <returns>0 : Successed, 1 :Empty</returns>
        public int mPickTailDataHdr(ref IDataHdrNode OutPickedHdrData)
        {
            if (this.tail == null)
            {
                return 1;
            }
            // Counterpart of mPickHeadDataHdr at the tail end.
            OutPickedHdrData = this.tail.Data;
            _mDelete(this.tail);
            return 0;
        }
        /// <summary>
        /// ソートされたリスト要素を二分探索して、データを削除する
        /// </summary>
        /// <param name="RefIndexData">探すデータ</param>
        /// <returns>0 : Successed, 1 :NotFound</returns>
        public int mDeleteDataHdr(IDataHdrNode RefIndexData)
        {
            IDataHdrNode OutPickedHdrData = null;

            // Result codes are those of mPickDataHdr; the picked data is discarded.
            return mPickDataHdr(RefIndexData, ref OutPickedHdrData);
        }
        /// <summary>
        /// リストの全要素を削除し、データをクリアする
        /// </summary>
        /// <returns>0 : Successed, 128 :Failed</returns>
        public int mDeleteAllData()
        {
            DataHdrIndex tmp = this.head;
            DataHdrIndex Tmp2;
            while (tmp != null)
            {
                Tmp2 = null;
                tmp.mGetNext(ref Tmp2);
                tmp = null;
                tmp = Tmp2;
            } 
            /* マネージ構造体の解放 */

            this.head = null;
            this.tail = null;
            this.treeroot = null;
            // Resets to the same state as a new instance: sorted with a zero counter, so a
            // following mSortAndOptimizeData returns at once.
            this.iNodeNum = 0;
            this.bSorted = true;
            this.diNonOptimizeActCounter = 0;
            return 0;
        }
        /// <summary>
        /// リストの全要素数を返す
        /// </summary>
        /// <returns>要素数</returns>
        public int mGetDataNum()
        {
            // The count is maintained by the add and delete methods rather than found by walking
            // the list.
            return this.iNodeNum;
        }
        /// <summary>
        /// リストの先頭要素 DataHdrIndex を返す
        /// </summary>
        /// <param name="OutHdr">戻り値の該当要素</param>
        /// <returns>0 : Successed, 128 :Failed</returns>
        public int mGetListHeadHdr(ref DataHdrIndex OutHdr)
        {
            // Hands out the live head node rather than a copy, so walking or changing its links
            // acts on this structure directly.
            OutHdr = this.head;
            return 0;
        }
        #endregion
    }
}
