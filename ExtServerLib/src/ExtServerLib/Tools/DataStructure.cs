/*
 * Keeps copies of caller-supplied IDataNode values in a doubly linked list (head, tail,
 * Next/Prev). Over the same DataIndex nodes it also keeps a binary search tree (treeroot,
 * Parent/Left/Right), always ordered ascending by mCompareIndex. The list follows
 * CurrentSortingOrder only while bSorted is true, and the tree is consulted only then. Head or
 * tail inserts and order changes clear bSorted, after which lookups and deletes scan the list
 * linearly. mSortAndOptimizeData restores both views by Shell-sorting the list and rebuilding a
 * balanced tree from it. Between rebuilds, sorted inserts and deletes update both views node by
 * node, and diNonOptimizeActCounter counts those changes so the tolerance overload can decide when
 * to rebalance.
 */
using System;

namespace ExtServerLib.Tools
{
    /// <summary>
    /// Results are RET codes: S on success, ARG1 when a key is absent or the tree cannot be used,
    /// and ERR for rejected input. The ERR paths also log through Debug with ERR, which ends the
    /// process.
    /// </summary>
    public class DataStructure : IDisposable
    {
        /// <summary>
        /// Governs only the list order; the tree is ascending either way, and for Descending the
        /// list neighbours of a tree node are read in reverse.
        /// </summary>
        public enum SortOrder
        {
            /// <summary>
            /// 昇順
            /// </summary>
            Ascending  = 0,
            /// <summary>
            /// 降順
            /// </summary>
            Descending = 1
        }
        //
        // ////////////////////////////////////////////////// 
        // メンバー変数                                       
        // ////////////////////////////////////////////////// 
        // 
        /// <summary>
        /// リストに登録できるデータ個数の上限値
        /// </summary>
        private const int LISTNODE_MAXNUM = 2147483646;
        /// <summary>
        /// キースタックのサイズ（値は任意の正の整数）
        /// </summary>
        private const int QS_STACK_SIZE = 10000;
        /// <summary>
        /// ビンツリーにおける親ノードの位置　ルート
        /// </summary>
        private const int PARENTPOS_TROOT = 0;
        /// <summary>
        /// ビンツリーにおける親ノードの位置　右側
        /// </summary>
        private const int PARENTPOS_RIGHT = 1;
        /// <summary>
        /// ビンツリーにおける親ノードの位置　左側
        /// </summary>
        private const int PARENTPOS_LEFT = 2;

        /// <summary>
        /// リストのヘッダハンドル
        /// </summary>
        private DataIndex head;
        /// <summary>
        /// リストのテールハンドル
        /// </summary>
        private DataIndex tail;
        /// <summary>
        /// バイナリツリーのルートハンドル
        /// </summary>
        private DataIndex treeroot;
        /// <summary>
        /// 登録データの数
        /// </summary>
        private int iNodeNum;
        /// <summary>
        /// 登録データのソート方式
        /// </summary>
        private SortOrder CurrentSortingOrder;
        /// <summary>
        /// 登録リストがソートされているかどうか
        /// </summary>
        private bool bSorted;
        /// <summary>
        /// 出力最適化されていない操作回数
        /// </summary>
        private long diNonOptimizeActCounter;
        //
        // ////////////////////////////////////////////////// 
        // メンバー関数                                       
        // ////////////////////////////////////////////////// 
        // 
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataStructure()
        {
            this.head = null;
            this.tail = null;
            this.treeroot = null;
            this.iNodeNum = 0;
            this.CurrentSortingOrder = SortOrder.Ascending;
            // An empty structure counts as sorted with nothing pending, the same state
            // mDeleteAllData restores, so the first mAddDataWithSort can use the empty tree
            // directly.
            this.bSorted = true;
            this.diNonOptimizeActCounter = 0;
        }
        /// <summary>
        /// データをメモリから破棄します
        /// </summary>
        public void Dispose()
        {
            // Frees every stored node through mDeleteAllData; the instance is left as a usable
            // empty structure.
            Dispose(true);
        }
        /// <summary>
        /// データをメモリから破棄します
        /// </summary>
        /// <param name="bDisposing"></param>
        protected void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                this.mDeleteAllData();
            }
        }
        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="Object"></param>
        public DataStructure(DataStructure Object)
        {
            // All fields are still at their defaults here, so the mDeleteAllData inside mCopy
            // walks an empty list.
            this.mCopy(Object);
        }
        /// <summary>
        /// インスタンスから登録データの内容をコピー
        /// </summary>
        /// <param name="Object"></param>
        public void mCopy(DataStructure Object)
        {
            // A null source is logged with ERR, which through Debug shows a dialog and ends the
            // process.
            if (Object == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mCopy The Source Instance is not prepared.");
                return;
            }

            // 現在格納されているデータはすべて削除
            this.mDeleteAllData();

            if (Object.head != null)
            {
                // ヘッダデータのコピー
                this.head = new DataIndex(Object.head);

                // spSource starts at the second source node; each loop pass creates one new
                // DataIndex from it and appends it after spTarw, linking both directions.
                DataIndex spSource = null;
                Object.head.mGetNext(ref spSource);

                DataIndex spTarw = this.head;

                while (spSource != null)
                {
                    DataIndex spTemp = new DataIndex(spSource);
                    spTarw.mSetNext(spTemp);
                    spTemp.mSetPrev(spTarw);
                    // Both cursors advance in step, and spTarw moves onto the node just linked, so
                    // after the loop it is the last copy and becomes tail.
                    spSource.mGetNext(ref spSource);
                    spTarw.mGetNext(ref spTarw);
                }

                this.tail = spTarw;
            }

            // Count, order, flag and counter are taken as-is, so the copy is in the same sorted or
            // pending state as the source.
            this.iNodeNum = Object.iNodeNum;

            this.CurrentSortingOrder = Object.CurrentSortingOrder;

            this.bSorted = Object.bSorted;

            this.diNonOptimizeActCounter = Object.diNonOptimizeActCounter;

            // For a sorted source, _mCreateTree clears every copied node's Parent/Left/Right and
            // builds a fresh tree over the new nodes; otherwise treeroot stays null until the next
            // full rebuild.
            if ( this.bSorted )
            {
                this._mCreateTree();
            }
        }
        /// <summary>
        /// ビンツリーに追加（非公開メソッド）
        /// </summary>
        /// <param name="AddHdr"></param>
        /// <param name="ParentHdr"></param>
        /// <returns></returns>
        private int _mAddToTree(DataIndex AddHdr, ref DataIndex ParentHdr)
        {
            // Empty tree: the node becomes the root with no links, and PARENTPOS_TROOT tells the
            // caller there is no list neighbour to attach to.
            if (treeroot == null)
            {
                AddHdr.mSetParent(null);
                AddHdr.mSetLeft(null);
                AddHdr.mSetRight(null);
                this.treeroot = AddHdr;
                ParentHdr = null;
                return PARENTPOS_TROOT;
            }

            // Walks down from the root: a greater key sends the new node left, anything else,
            // including an equal key, sends it right, so duplicates end up after existing equals
            // in ascending in-order.
            DataIndex spNSearchHdr = this.treeroot;
            DataIndex spNParentHdr = null;

            while (spNSearchHdr != null)
            {
                // 親データの保存
                spNParentHdr = spNSearchHdr;

                // 木構造中のデータを再帰的に検索
                if (spNSearchHdr.Data.mCompareIndex(AddHdr.Data) > 0)
                {
                    spNSearchHdr.mGetLeft(ref spNSearchHdr);
                }  
                else  
                {  
                    spNSearchHdr.mGetRight(ref spNSearchHdr);
                }	
            }

            // spNParentHdr is the last node visited; the loop ran at least once because the root
            // exists, so it is not null.
            AddHdr.mSetParent(spNParentHdr);

            // Repeats the last comparison of the walk to learn which empty side was reached.
            if (spNParentHdr.Data.mCompareIndex(AddHdr.Data) > 0)
            {
                spNParentHdr.mSetLeft(AddHdr);
                AddHdr.mSetLeft(null);
                AddHdr.mSetRight(null);

                // As a new left leaf, the parent is the new node's in-order successor and lies to
                // its right, hence PARENTPOS_RIGHT; callers splice the list entry beside it.
                ParentHdr = spNParentHdr;

                return PARENTPOS_RIGHT;
            }

            spNParentHdr.mSetRight(AddHdr);
            AddHdr.mSetLeft(null);
            AddHdr.mSetRight(null);

            // As a new right leaf, the parent is the in-order predecessor, reported as
            // PARENTPOS_LEFT.
            ParentHdr = spNParentHdr;

            return PARENTPOS_LEFT;
        }
        /// <summary>
        /// ビンツリー削除時の付け替え（ビンツリー削除メソッドのサブ工程）
        /// </summary>
        /// <param name="n"></param>
        /// <param name="m"></param>
        private void _mSub_Replace(DataIndex n, DataIndex m)
        {
            // Puts m into n's place under n's parent, or as root, and strips n of all tree links.
            // m is expected to be a child of n or null, since its old link from n disappears
            // together with n.
            DataIndex spParent = null;
            n.mGetParent( ref spParent );

            // nを取り外す
            if (m != null)
            {
                m.mSetParent(spParent);
            }

            if (n == this.treeroot)
            {
                this.treeroot = m;
            }
            else
            {
                DataIndex spRoot = null;
                spParent.mGetLeft(ref spRoot);

                // spRoot is the parent's left child; if that is n, n hangs on the left, otherwise
                // it must be the right child.
                if (spRoot == n)
                {
                    spParent.mSetLeft(m);
                }
                else
                {
                    spParent.mSetRight(m);
                }
            }
            n.mSetParent(null);
            n.mSetLeft(null);
            n.mSetRight(null);
        }
        /// <summary>
        /// ビンツリーから削除（ビンツリー削除メソッドのサブ工程）
        /// </summary>
        /// <param name="DelHdr"></param>
        /// <returns></returns>
        private int _mDeleteFromTree(DataIndex DelHdr)
        {
            // The tree is only valid while bSorted, so an unsorted structure is refused with ARG1
            // and its tree left untouched.
            if (this.bSorted == false)
            {
                Debug.mWriteComment(Debug.enSpace.WARN ,"DataStructure._mDeleteFromTree The DataTree is not sorted.");
                return RET.ARG1;
            }

            if (DelHdr == null)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataStructure._mDeleteFromTree The DataTree DelHdr is null.");
                return RET.ARG1;
            }

            DataIndex spLIATH = null;
            DataIndex spRIATH = null;
            DelHdr.mGetLeft(ref spLIATH);
            DelHdr.mGetRight(ref spRIATH);

            // With at most one child, that child or null takes DelHdr's place directly.
            if (spLIATH == null)
            {
                this._mSub_Replace(DelHdr, spRIATH);
            }
            else
            {
                if (spRIATH == null)
                {
                    this._mSub_Replace(DelHdr, spLIATH);
                }
                else
                {
                    // Two children: walking left from the right child finds the smallest node of
                    // the right subtree, DelHdr's in-order successor, which has no left child.
                    DataIndex spTemp = null;
                    DataIndex spNextLIATH = null;
                    spTemp = spRIATH;

                    while (spTemp != null)
                    {
                        spNextLIATH = spTemp;
                        spTemp.mGetLeft(ref spTemp);
                    }

                    DataIndex spXsss = spNextLIATH;
                    DataIndex spQsss = null;
                    // The successor is first unhooked and replaced by its right child, which keeps
                    // that subtree in place.
                    spXsss.mGetRight(ref spQsss);

                    _mSub_Replace(spXsss, spQsss);

                    DataIndex spTemp1 = null;
                    DataIndex spLeftLIATH = null;
                    DataIndex spRightRIATH = null;
                    // DelHdr's links are read only after that splice. When the successor was
                    // DelHdr's own right child, DelHdr's right link now points to the successor's
                    // former right child, which is what the successor must inherit; reading
                    // earlier would make the successor its own child.
                    DelHdr.mGetParent(ref spTemp1);
                    DelHdr.mGetLeft(ref spLeftLIATH);
                    DelHdr.mGetRight(ref spRightRIATH);
                    spXsss.mSetParent(spTemp1);
                    spXsss.mSetLeft(spLeftLIATH);
                    spXsss.mSetRight(spRightRIATH);

                    DataIndex spParentLeft = null;
                    DataIndex spParentRight = null;
                    if (spTemp1 != null)
                    {
                        spTemp1.mGetLeft(ref spParentLeft);
                        spTemp1.mGetRight(ref spParentRight);
                    }

                    // The successor takes DelHdr's slot, either as the new root or as whichever
                    // child of the parent DelHdr was.
                    if (DelHdr == this.treeroot)
                    {
                        this.treeroot = spXsss;
                    }
                    else
                    {
                        if (spParentLeft == DelHdr)
                        {
                            spTemp1.mSetLeft(spXsss);
                        }
                        else
                        {
                            spTemp1.mSetRight(spXsss);
                        }
                    }

                    // The children re-point their Parent to the successor; the right side may be
                    // empty after the splice, hence the null checks.
                    if (spLeftLIATH != null)
                    {
                        spLeftLIATH.mSetParent(spXsss);
                    }

                    if (spRightRIATH != null)
                    {
                        spRightRIATH.mSetParent(spXsss);
                    }
                    DelHdr.mSetParent(null);
                    DelHdr.mSetLeft(null);
                    DelHdr.mSetRight(null);
                }
            }

            // Only tree links change here; unlinking the list entry is left to mDeleteData.
            return RET.S;
        }
        /// <summary>
        /// ビンツリーから指定されたキーのターゲットハンドルを取得（非公開メソッド）
        /// </summary>
        /// <param name="RefIndexData"></param>
        /// <param name="OutHdr"></param>
        /// <returns></returns>
        private int _mGetHdrFromTree(IDataNode RefIndexData, ref DataIndex OutHdr)
        {
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure._mGetHdrFromTree The RefIndexData is null.");
                return RET.ERR;
            }

            // An unsorted structure yields a null OutHdr with ARG1, so the caller falls back or
            // gives up.
            if (this.bSorted == false)
            {
                Debug.mWriteComment(Debug.enSpace.WARN ,"DataStructure._mGetHdrFromTree The DataTree is not sorted.");
                OutHdr = null;
                return RET.ARG1;
            }

            int iRetReg = 0;
            DataIndex spSTRC = this.treeroot;

            // 木構造中のデータを再帰的に検索
            while (spSTRC != null)
            {
                // Descends with the same ordering _mAddToTree uses. With duplicate keys the match
                // nearest the root is returned, which need not be the first in the list.
                iRetReg = spSTRC.Data.mCompareIndex(RefIndexData);
                if (iRetReg > 0)
                {
                    spSTRC.mGetLeft(ref spSTRC);
                }
                else if (iRetReg < 0)
                {
                    spSTRC.mGetRight(ref spSTRC);
                }
                else
                {
                    break;
                }
            }

            // OutHdr is null when the walk ran off a leaf, yet S is still returned, so callers
            // test OutHdr rather than the code.
            OutHdr = spSTRC;
            return RET.S;
        }
        /// <summary>
        /// ビンリストからビンツリーを作成（非公開メソッド）
        /// </summary>
        /// <returns></returns>
        private int _mCreateTree()
        {
            // Nothing to build; treeroot is left as it is.
            if (this.iNodeNum <= 0)
            {
                return RET.S;
            }

            // Copies the list, in its current order, into an array and wipes each node's old tree
            // links so no stale pointer survives the rebuild. The list must hold exactly iNodeNum
            // nodes, and it must already be in sort order for the tree to come out balanced.
            this.treeroot = null;

            DataIndex spListHdr = this.head;
            DataIndex[] ppHdr = new DataIndex[this.iNodeNum];
            int iSp;

            for (int iWC1 = 0; iWC1 < ppHdr.Length; iWC1++)
            {
                spListHdr.mSetParent(null);
                spListHdr.mSetLeft(null);
                spListHdr.mSetRight(null);
                ppHdr[iWC1] = spListHdr;
                spListHdr.mGetNext(ref spListHdr);
            }

            DataIndex spParentHdr = null;

            // 再帰処理は回避し、スタックを使って区間の中央から順にビンツリーに追加する。
            int[] iaL = new int[QS_STACK_SIZE];			    // 左端
            // Each stack entry is an inclusive index range [iaL, iaR] still to be inserted. Ranges
            // are inserted middle-first without recursion, so each subtree's median becomes its
            // root and, for distinct keys, depth stays near log2 of the count.
            int[] iaR = new int[QS_STACK_SIZE];			    // 右端
	        System.Array.Clear(iaL, 0, iaL.Length);
	        System.Array.Clear(iaR, 0, iaR.Length);
	
	        int left, right;

            // One pending range covering the whole array to start.
            int iStackIndex = 1;
            iaL[0] = 0; 
            iaR[0] = ppHdr.Length - 1;
            // 同じキーが並ぶ区間では、昇順は先頭・降順は末尾の要素を根にして、ツリーの並びをリストの並びに揃える
            int iStep = (this.CurrentSortingOrder == SortOrder.Ascending) ? -1 : 1;
            while (iStackIndex > 0)
            {
                iStackIndex--;

                left = iaL[iStackIndex];
                right = iaR[iStackIndex];
		
		        while(true)
		        {	
			        // Takes the midpoint, then slides it across a run of equal keys, toward the
			        // front for Ascending (iStep -1) and toward the back for Descending (iStep
			        // +1), staying inside [left, right]. Example, Ascending keys 1,2,2,2,3 with
			        // left 0 and right 4: index 2 slides to 1, so the equal keys at 2 and 3 are
			        // inserted later and go right, matching the list.
			        iSp = (left + right) / 2;
			        while (left <= iSp + iStep && iSp + iStep <= right && ppHdr[iSp + iStep].Data.mCompareIndex(ppHdr[iSp].Data) == 0)
			        {
				        iSp += iStep;
			        }
	
			        // ビンツリーに追加
			        this._mAddToTree(ppHdr[iSp], ref spParentHdr);

                    // A one-element range is finished once its node is inserted.
                    if (left == right)
                    {
                        break;
                    }
	
			        // 右にぶら下がっている情報があれば積む
			        if (iSp < right)
			        {
				        iaL[iStackIndex] = iSp + 1;
				        iaR[iStackIndex] = right;
				        iStackIndex++;
				
				        // Running out of stack slots returns ERR, and the nodes not yet inserted
				        // stay outside the tree.
				        if (iStackIndex >= QS_STACK_SIZE)
				        {
					        return RET.ERR;
				        }
			        } 
	
			        // 左がなければ終了
			        if (left >= iSp) 
			        {
				        break;
			        }
	
			        right = (iSp - 1);		  
		        }
            }

            return RET.S;
        }
        //
        // ////////////////////////////////////////////////// 
        // クラスメイン関数                                   
        // ////////////////////////////////////////////////// 
        //
        /// <summary>
        /// ソート方式を設定
        /// </summary>
        /// <param name="Order"></param>
        /// <returns></returns>
        public int mSetSortOrder(SortOrder Order)
        {
            if (this.CurrentSortingOrder == Order)
            {
                return RET.S;
            }

            this.CurrentSortingOrder = Order;

            // Two or more nodes must be reversed in the list, so the structure is marked unsorted
            // with the counter saturated, forcing a full rebuild later. Zero or one node reads the
            // same in either order, so no work is done.
            if (this.iNodeNum >= 2)
            {
                this.bSorted = false;
                this.diNonOptimizeActCounter = Int64.MaxValue;
            }

            return RET.S;
        }
        /// <summary>
        /// ビンリストの先頭にデータを追加
        /// </summary>
        /// <param name="InData"></param>
        /// <returns></returns>
        public int mAddDataToHead(IDataNode InData)
        {
            // iNodeNum is an int, so this rejects only when the count already equals int.MaxValue
            // (2147483647), the single int above LISTNODE_MAXNUM; the increment below therefore
            // cannot overflow.
            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mAddDataToHead The List is Full.");
                return RET.ERR;
            }

            // ビンリストへ追加
            DataIndex spClump = new DataIndex();
            // The structure stores its own copy made by mCopyInstance, not the caller's object.
            spClump.Data = (IDataNode)InData.mCopyInstance();

            // An empty list gets the node as both head and tail.
            if (this.head != null)
            {
                this.head.mSetPrev(spClump);
            }
            else
            {
                this.tail = spClump;
            }

            spClump.mSetNext(this.head);
            
            this.head = spClump;            

            this.iNodeNum++;

            // An insert at an arbitrary end breaks sort order, and the node has no tree links, so
            // the tree is disabled until a full rebuild. The counter is saturated so that the
            // tolerance overload always rebuilds.
            this.bSorted = false;	
            this.diNonOptimizeActCounter = Int64.MaxValue;

            return RET.S;
        }
        /// <summary>
        /// ビンリストの末尾にデータを追加
        /// </summary>
        /// <param name="InData"></param>
        /// <returns></returns>
        public int mAddDataToTail(IDataNode InData)
        {
            // Same capacity rule as mAddDataToHead.
            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mAddDataToTail The List is Full.");
                return RET.ERR;
            }

            // ビンリストへ追加
            DataIndex spClump = new DataIndex();
            spClump.Data = (IDataNode)InData.mCopyInstance();

            // An empty list gets the node as both tail and head.
            if (this.tail != null)
            {
                this.tail.mSetNext(spClump);
            }
            else
            {
                this.head = spClump;
            }

            spClump.mSetPrev(this.tail);

            this.tail = spClump;

            this.iNodeNum++;

            // The new node has no tree links and may be out of order, so the tree is disabled and
            // a full rebuild forced.
            this.bSorted = false;
            this.diNonOptimizeActCounter = Int64.MaxValue;

            return RET.S;
        }
        /// <summary>
        /// ビンリストにデータを追加 （データ追加にソートをかける）
        /// </summary>
        /// <param name="InData"></param>
        /// <returns></returns>
        public int mAddDataWithSort(IDataNode InData)
        {
            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mAddDataWithSort The List is Full.");
                return RET.ERR;
            }

            // Incremental insertion needs a current tree and a list in tree order, so any pending
            // unsorted state is first resolved by a full sort.
            if (this.bSorted == false)
            {
                this.mSortAndOptimizeData();
            }

            DataIndex spClump = new DataIndex();
            spClump.Data = (IDataNode)InData.mCopyInstance();

            int iRetReg;
            DataIndex spRetParent = null;
            int iAddPos;

            // The tree insertion reports where the new leaf hangs; the chain below maps that
            // result one-to-one onto iAddPos, defaulting to the root case.
            iRetReg = _mAddToTree(spClump, ref spRetParent);
            if (iRetReg == PARENTPOS_TROOT)
            {
                iAddPos = PARENTPOS_TROOT;
            }
            else if (iRetReg == PARENTPOS_RIGHT)
            {
                iAddPos = PARENTPOS_RIGHT;
            }
            else if (iRetReg == PARENTPOS_LEFT)
            {
                iAddPos = PARENTPOS_LEFT;
            }
            else
            {
                iAddPos = PARENTPOS_TROOT;
            }

            bool bAscF = false;
            if (this.CurrentSortingOrder == SortOrder.Ascending)
            {
                bAscF = true;
            }

            DataIndex spNext = null;
            DataIndex spPrev = null;

            // Root case: the structure was empty, so the node will become both head and tail.
            if (iAddPos == PARENTPOS_TROOT)
            {
                spNext = null;
                spPrev = null;
            }
            else if  (iAddPos == PARENTPOS_RIGHT)
            {
                // The parent is the in-order successor, so in an ascending list the node goes just
                // before it, and in a descending list just after. Example: 5 added as the left
                // leaf of 7 lands between 7's predecessor and 7 when ascending.
                if (bAscF == true)
                {
                    spNext = spRetParent;
                    spRetParent.mGetPrev(ref spPrev);
                }
                else
                {
                    spPrev = spRetParent;
                    spRetParent.mGetNext(ref spNext);
                }
            }
            else if (iAddPos == PARENTPOS_LEFT)
            {
                // Mirror case: the parent is the in-order predecessor, so the node follows it when
                // ascending and precedes it when descending.
                if (bAscF == true)
                {
                    spPrev = spRetParent;
                    spRetParent.mGetNext(ref spNext);
                }
                else
                {
                    spNext = spRetParent;
                    spRetParent.mGetPrev(ref spPrev);
                }
            }

            // The node is spliced between spPrev and spNext; a missing neighbour means it becomes
            // the new head or tail.
            spClump.mSetNext(spNext);
            spClump.mSetPrev(spPrev);

            if (spPrev == null)
            {
                this.head = spClump;
            }
            else
            {
                spPrev.mSetNext(spClump);
            }

            if (spNext == null)
            {
                this.tail = spClump;
            }
            else
            {
                spNext.mSetPrev(spClump);
            }

            this.iNodeNum++;

            // The counter saturates at Int64.MaxValue, which also preserves the value the unsorted
            // paths set. Each sorted change adds one, so the tolerance overload can rebalance
            // after many unbalanced insertions.
            if (this.diNonOptimizeActCounter < Int64.MaxValue)
            {
                this.diNonOptimizeActCounter++;
            }

            return RET.S;
        }
        /// <summary>
        /// ビンリストにデータを追加 （データ追加にソートをかける＋キー既存上書き）
        /// </summary>
        /// <param name="InData"></param>
        /// <returns></returns>
        public int mAddDataWithSortOW(IDataNode InData)
        {
            // The capacity check runs before the lookup, so it applies even when only an overwrite
            // would happen.
            if (this.iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mAddDataWithSort The List is Full.");
                return RET.ERR;
            }

            // Both the lookup and the insertion below need the tree, so a pending unsorted state
            // is first resolved by a full sort.
            if (this.bSorted == false)
            {
                this.mSortAndOptimizeData();
            }

            // ここまで実行したことで、ビンツリーはソートされてるし、ビンリストもソートされてるぜ。

            DataIndex spRetHdr = null;

            ///////////////////////////////////////
            // 指定キー検索
            this._mGetHdrFromTree(InData, ref spRetHdr);

            ///////////////////////////////////////
            // 指定データヒットの場合。
            if (spRetHdr != null)
            {
                // キーがヒットする箇所を見つけたら、
                // そのリスト内に保持しているデータをいったん削除。
                if (spRetHdr.Data != null)
                {
                    // On a key match the stored payload is disposed and replaced by a fresh copy
                    // of InData. The node keeps its list and tree place, so the count and counter
                    // stay unchanged; with repeated keys only the match nearest the root is
                    // replaced.
                    spRetHdr.Data.Dispose();
                }

                // 入力されたデータに置き換える
                spRetHdr.Data = (IDataNode)InData.mCopyInstance();                
            }
            else
            {
                ///////////////////////////////////////
                // データキー先がヒットしなかった場合、

                DataIndex spClump = new DataIndex();
                // Without a match, the steps follow mAddDataWithSort exactly: tree insert, choose
                // list neighbours from the parent's side and the sort order, then splice.
                spClump.Data = (IDataNode)InData.mCopyInstance();

                int iRetReg;
                DataIndex spRetParent = null;
                int iAddPos;

                // 追加位置はここで取得できるね。
                iRetReg = _mAddToTree(spClump, ref spRetParent);
                if (iRetReg == PARENTPOS_TROOT)
                {
                    iAddPos = PARENTPOS_TROOT;
                }
                else if (iRetReg == PARENTPOS_RIGHT)
                {
                    iAddPos = PARENTPOS_RIGHT;
                }
                else if (iRetReg == PARENTPOS_LEFT)
                {
                    iAddPos = PARENTPOS_LEFT;
                }
                else
                {
                    iAddPos = PARENTPOS_TROOT;
                }

                bool bAscF = false;
                if ( this.CurrentSortingOrder == SortOrder.Ascending )
                {
                    bAscF = true;
                }

                DataIndex spNext = null;
                DataIndex spPrev = null;

                if ( iAddPos == PARENTPOS_TROOT )
                {
                    spNext = null;
                    spPrev = null;
                }
                else if  ( iAddPos == PARENTPOS_RIGHT )
                {
                    // 昇順の場合、親ノードがリストの次にあり
                    if ( bAscF == true )
                    {
                        spNext = spRetParent;
                        spRetParent.mGetPrev(ref spPrev);
                    }
                    // 降順の場合、親ノードがリストの前にあり
                    else
                    {
                        spPrev = spRetParent;
                        spRetParent.mGetNext(ref spNext);
                    }
                }
                else if ( iAddPos == PARENTPOS_LEFT )
                {
                    // 昇順の場合、親ノードがリストの前にあり
                    if ( bAscF == true )
                    {
                        spPrev = spRetParent;
                        spRetParent.mGetNext(ref spNext);
                    }
                    // 降順の場合、親ノードがリストの次にあり
                    else
                    {
                        spNext = spRetParent;
                        spRetParent.mGetPrev(ref spPrev);
                    }
                }

                // Splice into the list; a missing neighbour makes the node the head or tail.
                spClump.mSetNext(spNext);
                spClump.mSetPrev(spPrev);

                if (spPrev == null)
                {
                    this.head = spClump;
                }
                else
                {
                    spPrev.mSetNext(spClump);
                }

                if (spNext == null)
                {
                    this.tail = spClump;
                }
                else
                {
                    spNext.mSetPrev(spClump);
                }

                // リストデータ登録数 加算

                this.iNodeNum++;

                // 出力最適化されない操作回数 加算

                if (this.diNonOptimizeActCounter < Int64.MaxValue)
                {
                    // Counter saturates at Int64.MaxValue, as in mAddDataWithSort.
                    this.diNonOptimizeActCounter++;
                }
            }

            return RET.S;
        }
        /// <summary>
        /// リスト情報とツリー情報を両方最新に更新
        /// </summary>
        /// <returns></returns>
        public int mSortAndOptimizeData()
        {
            // Nothing pending: list and tree are unchanged since the last rebuild.
            if (this.bSorted == true && this.diNonOptimizeActCounter == 0)
            {
                return RET.S;
            }
            
            // Unsorted with a zero counter is treated as inconsistent, since the paths shown that
            // clear bSorted also saturate the counter. WARN prints nothing through Debug.
            if (this.bSorted != true && this.diNonOptimizeActCounter == 0)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataStructure.mSortAndOptimizeData Logical error.");
                return RET.ERR;
            }

            // 登録データ数が０のとき（登録データがないとき）は、削除した後なので、ここまで。
            if (this.iNodeNum <= 0)
            {
                // An empty structure is reset to the canonical empty state, which also clears any
                // leftover treeroot.
                return this.mDeleteAllData();
            }

            DataIndex spListHdr = this.head;
            DataIndex[] ppHdr = new DataIndex[this.iNodeNum];
            DataIndex spWorkHdr;

            int i;
            int k;
            int j;
            int iWLS;

            // Gathers list nodes into an array to sort; list links are rewritten afterward, not
            // during the sort.
            for (int iWC1 = 0; iWC1 < ppHdr.Length; iWC1++)
            {
                ppHdr[iWC1] = spListHdr;
                spListHdr.mGetNext(ref spListHdr);
            }

            iWLS = this.iNodeNum;

            // シェルソートで並べ替え
            i = 1;
            while (i < iWLS)
            {
                i = (i * 3) + 1;
            }

            while (i > 0)
            { 	
	            // Gapped insertion sort, ascending by mCompareIndex: larger elements shift up by
	            // the gap, and an equal key stops the shift, so equal keys are not swapped within
	            // one pass.
	            for (j = i; j < iWLS; j++)
	            {
		            spWorkHdr = ppHdr[j];
		            k = j - i;

		            while (k >= 0)
		            {
			            if (ppHdr[k].Data.mCompareIndex(spWorkHdr.Data) <= 0)
			            {
				            break;
			            }
			
			            ppHdr[k+i] = ppHdr[k];
			            k-=i;
		            }

		            ppHdr[k+i] = spWorkHdr;
	            } // End for(

	            i /= 3;
            }

            // The array is ascending. Ascending links it front to back, while Descending links it
            // back to front so the largest key becomes head. Head's Prev and tail's Next are
            // cleared because the new end nodes may have had neighbours before the sort.
            if (this.CurrentSortingOrder == SortOrder.Ascending)
            {
                for (int iWC1 = 0; iWC1 < (ppHdr.Length - 1); iWC1++)
                {
                    ppHdr[iWC1].mSetNext(ppHdr[iWC1 + 1]);
                    ppHdr[iWC1 + 1].mSetPrev(ppHdr[iWC1]);
                }

                this.head = ppHdr[0];
                this.head.mSetPrev(null);

                this.tail = ppHdr[ppHdr.Length - 1];
                this.tail.mSetNext(null);
            }
            else
            {
                for (int iWC1 = (ppHdr.Length - 2); iWC1 >= 0; iWC1--)
                {
                    ppHdr[iWC1 + 1].mSetNext(ppHdr[iWC1]);
                    ppHdr[iWC1].mSetPrev(ppHdr[iWC1 + 1]);
                }

                this.head = ppHdr[ppHdr.Length - 1];
                this.head.mSetPrev(null);

                this.tail = ppHdr[0];
                this.tail.mSetNext(null);
            }

            // The tree is built from the freshly linked list, so it sees the nodes in their new
            // order.
            this._mCreateTree();

            // Sorted with a zero counter marks both views as current and balanced.
            this.bSorted = true;
            this.diNonOptimizeActCounter = 0;

            return RET.S;
        }
        /// <summary>
        /// トレラント付きリスト情報とツリー情報を両方最新に更新
        /// </summary>
        /// <param name="iToleranceLevel"></param>
        /// <returns></returns>
        public int mSortAndOptimizeData(int iToleranceLevel)
        {
            // Rebuilds only when unsorted or when more than iToleranceLevel incremental changes
            // have built up. Example: with tolerance 100, the 101st sorted insert or delete since
            // the last rebuild triggers it; tolerance 0 rebuilds after any change.
            if (this.bSorted == false)
            {
                this.mSortAndOptimizeData();
            }
            else
            {
                if (this.diNonOptimizeActCounter > iToleranceLevel)
                {
                    this.mSortAndOptimizeData();
                }
            }

            return RET.S;
        }
        /// <summary>
        /// 指定キーのターゲットデータを取得
        /// </summary>
        /// <param name="RefIndexData"></param>
        /// <param name="OutData"></param>
        /// <returns></returns>
        public int mGetData(IDataNode RefIndexData, IDataNode OutData)
        {
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mGetData A RefIndexData is null.");
                return RET.S;
            }

            if (OutData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mGetData A OutData is null.");
                return RET.S;
            }

            IDataNode spHdrData = null;

            // spHdrData starts null because mGetDataHdr refuses a non-null out argument.
            this.mGetDataHdr(RefIndexData, ref spHdrData);

            if (spHdrData == null)
            {
                return RET.ARG1;
            }

            // The caller receives the contents through OutData.mCopyData, not the stored object
            // itself.
            OutData.mCopyData(spHdrData);

            return RET.S;
        }
        /// <summary>
        /// 指定キーのデータハンドラを取得
        /// </summary>
        /// <param name="RefIndexData"></param>
        /// <param name="OutHdrData"></param>
        /// <returns></returns>
        public int mGetDataHdr(IDataNode RefIndexData, ref IDataNode OutHdrData)
        {
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mGetDataHdr A RefIndexData is null.");
                return RET.ERR;
            }

            // OutHdrData must be null on entry; any other value is rejected with ERR.
            if (OutHdrData != null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructure.mGetDataHdr A OutHdrData is NOT null.");
                return RET.ERR;
            }

            DataIndex spHdrData;

            // Sorted: tree search, whose cost depends on tree depth rather than list length.
            if (this.bSorted == true)
            {
                spHdrData = null;

                this._mGetHdrFromTree(RefIndexData, ref spHdrData);

                if (spHdrData != null)
                {
                    // The stored IDataNode itself is handed out, not a copy; changing its key
                    // through this reference would leave the list and tree out of order.
                    OutHdrData = spHdrData.Data;
                    return RET.S;
                }

                return RET.ARG1;
            }

            // Unsorted: linear scan from head, returning the first match in list order.
            spHdrData = this.head;

            while (spHdrData != null)
            {
                if (spHdrData.Data.mCompareIndex(RefIndexData) == 0)
                {
                    break;
                }
                spHdrData.mGetNext( ref spHdrData);
            }

            if (spHdrData == null)
            {
                return RET.ARG1;
            }

            OutHdrData = spHdrData.Data;

            return RET.S;
        }
        /// <summary>
        /// 指定キーのターゲット情報を削除
        /// </summary>
        /// <param name="RefIndexData"></param>
        /// <returns></returns>
        public int mDeleteData(IDataNode RefIndexData)
        {
            DataIndex spTargHdr = null;
            DataIndex spPrev = null;

            // Finds the node and its list predecessor: by tree search when sorted, otherwise by
            // scanning while spPrev trails one node behind.
            if (this.bSorted == true)
            {
                spTargHdr = null;

                this._mGetHdrFromTree(RefIndexData, ref spTargHdr );

                if (spTargHdr != null)
                {
                    spTargHdr.mGetPrev(ref spPrev );
                }
            }
            else
            {
                ///////////////////////////////////////
                // ビンリストからターゲットを検索

                spTargHdr = this.head;

                while (spTargHdr != null)
                {
                    // ヒット
                    if (spTargHdr.Data.mCompareIndex(RefIndexData) == 0)
                    {        
                        break;
                    }

                    spPrev = spTargHdr;
                    spTargHdr.mGetNext(ref spTargHdr);
                }
            }

            if (spTargHdr == null)
            {
                return RET.ARG1;
            }

            ///////////////////////////////////////
            // ビンツリー側からターゲット情報を削除

            if (this.bSorted == true)
            {
                // The tree is updated only while sorted; otherwise it is ignored until the next
                // rebuild.
                this._mDeleteFromTree(spTargHdr);
            }

            ///////////////////////////////////////
            // ビンリスト側からターゲット情報を削除

            if (spTargHdr == this.head)
            {
                // Removing the head moves head to its successor; otherwise the predecessor skips
                // over the target.
                spTargHdr.mGetNext(ref this.head);
            }
            // 中間ならこっち
            else
            {
                DataIndex spNext = null;

                spTargHdr.mGetNext( ref spNext);

                spPrev.mSetNext(spNext);
            }

            // そしてお尻側ならこっち
            if (spTargHdr == this.tail)
            {
                // Removing the tail moves tail back to the predecessor; otherwise the successor's
                // Prev is pointed at spPrev. For a lone node both branches apply, leaving head and
                // tail null.
                spTargHdr.mGetPrev(ref this.tail);
            }
            // 中間ならこっち
            else
            {
                DataIndex spNext = null;

                spTargHdr.mGetNext( ref spNext);

                spNext.mSetPrev( spPrev );
            }

            ///////////////////////////////////////
            // Nodeを解放

            spTargHdr.Dispose();

            ///////////////////////////////////////
            // Manage情報を更新

            this.iNodeNum--;

            // 出力最適化されない操作回数 加算
            if (this.diNonOptimizeActCounter < Int64.MaxValue)
            {
                // Counter saturates at Int64.MaxValue, as in the sorted inserts.
                this.diNonOptimizeActCounter++;
            }

            ///////////////////////////////////////
            // データ数が１以下になったら
            // トレラントレベルに関係なくソート最新化を実施しておく

            if (this.iNodeNum <= 1)
            {
                // At one or zero nodes a full pass is cheap and restores a canonical state. Empty
                // resets through mDeleteAllData, and a single node becomes sorted with a one-node
                // tree.
                this.mSortAndOptimizeData();
            }

            return RET.S;
        }
        /// <summary>
        /// 全てのデータを削除
        /// </summary>
        /// <returns></returns>
        public int mDeleteAllData()
        {
            DataIndex spNext;

            {
                // Next is read before Dispose so the walk does not depend on the node's links
                // after disposal.
                DataIndex spTempHdr = this.head;
                while (spTempHdr != null)
                {
                    spNext = null;
                    spTempHdr.mGetNext(ref spNext);
                    spTempHdr.Dispose();
                    spTempHdr = spNext;
                }
            }

            // Restores the constructor's empty state. No separate tree walk is needed because
            // every tree node is also a list node.
            this.head = null;
            this.tail = null;
            this.treeroot = null;

            this.iNodeNum = 0;
            this.bSorted = true;
            this.diNonOptimizeActCounter = 0;

            return RET.S;
        }
        /// <summary>
        /// リスト要素の個数を検索
        /// </summary>
        /// <returns></returns>
        public int mGetDataNum()
        {
            return this.iNodeNum;
        }
        /// <summary>
        /// リストのヘッダハンドル取得
        /// </summary>
        /// <param name="OutHdr"></param>
        /// <returns></returns>
        public int mGetListHeadHdr(ref DataIndex OutHdr)
        {
            // Exposes the first list node so callers can walk the list with mGetNext; the order
            // matches CurrentSortingOrder only while the structure is sorted.
            OutHdr = this.head;

            return RET.S;
        }
    }
}
