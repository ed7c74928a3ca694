/*
 * Keeps IDataNodeNd items in a doubly linked list whose nodes also act as the nodes of a binary
 * search tree ordered by mCompareIndex. Items added at the head or tail only join the list and
 * mark the container unsorted. mSortAndOptimizeData then Shell-sorts the list, relinks it
 * ascending or descending and builds a balanced tree over the same nodes. While the sorted flag
 * holds, lookups, sorted inserts and deletes walk the tree and splice the list next to the tree
 * neighbour, and a counter of these changes lets callers ask for a rebuild past a tolerance. When
 * unsorted, lookups and deletes fall back to a linear list scan.
 */
using System;

namespace ExtServerLib.Tools
{
    public class DataStructureNd
    {
        /// <summary>
        /// SortOrder selects only the list direction; the tree always keeps smaller keys to the
        /// left, so a Descending list runs in reverse of the tree's in-order sequence.
        /// </summary>
        public enum SortOrder
        {
            Ascending = 0,
            Descending
        };

        /// <summary>
        /// The add methods refuse a new item only when iNodeNum exceeds this, i.e. once the count
        /// has reached Int32.MaxValue.
        /// </summary>
        const Int32 LISTNODE_MAXNUM = (Int32.MaxValue - 1);
        /// <summary>
        /// Capacity of each of the two pending-range stacks used by _mCreateTree; reaching it makes
        /// the build return 128.
        /// </summary>
        const Int32 QS_STACK_SIZE = (10000);
        /// <summary>
        /// The sorted-insert methods number iParentPos this way, translating the _mAddToTree result
        /// 1 (new node is a left child) to 2 and 2 (right child) to 1.
        /// </summary>
        const Int32 PARENTPOS_TROOT = 0;
        const Int32 PARENTPOS_RIGHT = 1;
        const Int32 PARENTPOS_LEFT = 2;

        /// <summary>
        /// head and tail bound the list of every stored node; in sorted state, walking from head
        /// gives the items in CurrentSortingOrder.
        /// </summary>
        DataIndexNd head;
        DataIndexNd tail;

        /// <summary>
        /// Root of a search tree made of the same DataIndexNd objects as the list, joined through
        /// their parent, left and right links; it is only read while bSorted is true.
        /// </summary>
        DataIndexNd treeroot;

        /// <summary>
        /// Number of nodes in the list; _mCreateTree and mSortAndOptimizeData size their node
        /// arrays from it, so it must match the list length.
        /// </summary>
        Int32 iNodeNum;

        DataStructureNd.SortOrder CurrentSortingOrder;
        /// <summary>
        /// True when the list is in sorted order and treeroot indexes every node; head or tail
        /// additions and a sort-order change clear it.
        /// </summary>
        Boolean bSorted;
        /// <summary>
        /// Counts tree-based inserts and deletes since the last rebuild, stopping at
        /// Int64.MaxValue; every place that clears bSorted also sets it to Int64.MaxValue, so an
        /// unsorted container never shows 0 here.
        /// </summary>
        Int64 diNonOptimizeActCounter;

        /// <summary>
        /// An empty container counts as sorted with an empty tree, so the first mAddDataWithSort
        /// needs no sort pass.
        /// </summary>
        public DataStructureNd()
        {
            head = null;
            tail = null;

            treeroot = null;

            iNodeNum = 0;

            CurrentSortingOrder = DataStructureNd.SortOrder.Ascending;
            bSorted = true;
            diNonOptimizeActCounter = 0;
        }

        public DataStructureNd(DataStructureNd Object)
        {
            mCopy(Object);
        }

        /// <summary>
        /// Replaces this instance's contents with a node-by-node duplicate of Object's list; a null
        /// Object is only logged and leaves the current contents as they are.
        /// </summary>
        public void mCopy(DataStructureNd Object)
        {
            if (Object == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mCopy The Source Instance is not prepared.");
            }
            else
            {
                mDeleteAllData();

                if (Object.head != null)
                {
                    head = new DataIndexNd(Object.head);

                    DataIndexNd TempFrom = null;
                    // The head was copied above, so the walk starts at the source's second node
                    // while TempTo trails on the last copied node.
                    Object.head.mGetNext(ref TempFrom);
                    DataIndexNd TempTo = head;
                    while (TempFrom != null)
                    {
                        DataIndexNd NewHdr = new DataIndexNd(TempFrom);
                        TempTo.mSetNext(NewHdr);
                        NewHdr.mSetPrev(TempTo);

                        TempFrom.mGetNext(ref TempFrom);
                        TempTo.mGetNext(ref TempTo);
                    }

                    // After the loop TempTo is the last new node; with a one-node source it is
                    // still head, so head and tail coincide.
                    tail = TempTo;
                }

                iNodeNum = Object.iNodeNum;

                CurrentSortingOrder = Object.CurrentSortingOrder;
                bSorted = Object.bSorted;
                diNonOptimizeActCounter = Object.diNonOptimizeActCounter;

                // The tree is rebuilt over the new nodes rather than taken from the source, so
                // treeroot links only this instance's nodes.
                if (bSorted)
                {
                    _mCreateTree();
                }
            }
        }

        /// <summary>
        /// Plain unbalanced search-tree insert: from the root it goes left when the current key is
        /// greater and right otherwise, so an equal key goes right of each equal key on its path.
        /// Returns 0 with ParentHdr null when the tree was empty, otherwise 1 or 2 for attachment
        /// as left or right child, with ParentHdr set to the new parent.
        /// </summary>
        Int32 _mAddToTree(DataIndexNd AddHdr, ref DataIndexNd ParentHdr)
        {
            if (treeroot == null)
            {
                AddHdr.mSetParent(null);
                AddHdr.mSetLeft(null);
                AddHdr.mSetRight(null);

                treeroot = AddHdr;

                ParentHdr = null;

                return PARENTPOS_TROOT;
            }

            // The loop ends with tempparenthdr on the last node visited, which becomes the parent;
            // the comparison is repeated afterwards to pick the side.
            DataIndexNd tempparenthdr, cursorhdr;
            cursorhdr = treeroot;
            tempparenthdr = null;
            while (cursorhdr != null)
            {
                tempparenthdr = cursorhdr;
                if (cursorhdr.Data.mCompareIndex(AddHdr.Data) > 0)
                {
                    cursorhdr.mGetLeft(ref cursorhdr);
                }
                else
                {
                    cursorhdr.mGetRight(ref cursorhdr);
                }
            }

            AddHdr.mSetParent(tempparenthdr);

            if (tempparenthdr.Data.mCompareIndex(AddHdr.Data) > 0)
            {
                tempparenthdr.mSetLeft(AddHdr);

                AddHdr.mSetLeft(null);
                AddHdr.mSetRight(null);

                ParentHdr = tempparenthdr;
                return 1;
            }
            else
            {
                tempparenthdr.mSetRight(AddHdr);

                AddHdr.mSetLeft(null);
                AddHdr.mSetRight(null);

                ParentHdr = tempparenthdr;
                return 2;
            }
        }

        /// <summary>
        /// Puts m, possibly null, in n's place under n's parent or as treeroot, then detaches n.
        /// Only the parent's link to n is redirected, so callers pass an n whose only child, if
        /// any, is m.
        /// </summary>
        void _mSub_Replace(DataIndexNd n, DataIndexNd m)
        {   // only CEHCK relation TO lchild, rchild, trochild
            DataIndexNd p = null;
            n.mGetParent(ref p);

            if (m != null)
            {
                m.mSetParent(p);
            }

            // For the root p is null, so the parent's child links are touched only in the else
            // branch.
            if (n == treeroot)
            {
                treeroot = m;
            }
            else
            {
                DataIndexNd p2 = null;
                p.mGetLeft(ref p2);
                if (p2 == n)
                {
                    p.mSetLeft(m);
                }
                else
                {
                    p.mSetRight(m);
                }
            }

            n.mSetParent(null);
            n.mSetLeft(null);
            n.mSetRight(null);
        }

        /// <summary>
        /// Unlinks DelHdr from the tree only; the caller handles the list links. Returns 1 without
        /// change when the container is unsorted or DelHdr is null, otherwise 0.
        /// </summary>
        Int32 _mDeleteFromTree(DataIndexNd DelHdr)
        {
            if (bSorted == false)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataStructureNd._mDeleteFromTree The DataTree is not sorted.");
                return 2 - 1;
            }
            else
            {
                if (DelHdr == null)
                {
                    Debug.mWriteComment(Debug.enSpace.WARN, "DataStructureNd._mDeleteFromTree The DataTree DelHdr is null.");
                    return 2 - 1;
                }
                else
                {
                    DataIndexNd tempreplacehdr, lchild, rchild;
                    lchild = null;
                    rchild = null;

                    DelHdr.mGetLeft(ref lchild);
                    DelHdr.mGetRight(ref rchild);

                    // With at most one child, that child (or null) simply takes DelHdr's place.
                    if (lchild == null)
                    {
                        _mSub_Replace(DelHdr, rchild);
                    }
                    else if (rchild == null)
                    {
                        _mSub_Replace(DelHdr, lchild);
                    }
                    else
                    {
                        // With two children, the in-order successor (leftmost node of the right
                        // subtree) is moved into DelHdr's position. The node itself moves, not its
                        // data, because each tree node is also a list node and the caller then
                        // unlinks DelHdr itself from the list.
                        DataIndexNd p, parrenthdr;
                        p = null;
                        parrenthdr = null;
                        for (p = rchild; p != null; p.mGetLeft(ref p))
                        {
                            parrenthdr = p;
                        }

                        // The successor has no left child, so _mSub_Replace can lift its right
                        // subtree into its place.
                        DataIndexNd pp = parrenthdr;
                        DataIndexNd ppright = null;
                        pp.mGetRight(ref ppright);
                        _mSub_Replace(pp, ppright);

                        DataIndexNd delhdrparent, delhdrleft, delhdrright;
                        delhdrparent = null;
                        delhdrleft = null;
                        delhdrright = null;
                        // DelHdr's links are read only after the splice: if the successor was
                        // DelHdr's own right child, the splice has already replaced it there with
                        // the successor's right subtree, so pp does not become its own child.
                        DelHdr.mGetParent(ref delhdrparent);
                        DelHdr.mGetLeft(ref delhdrleft);
                        DelHdr.mGetRight(ref delhdrright);

                        pp.mSetParent(delhdrparent);
                        pp.mSetLeft(delhdrleft);
                        pp.mSetRight(delhdrright);

                        DataIndexNd DelHdrP, DelHdrPLeft, DelHdrPRight;
                        DelHdrP = null;
                        DelHdrPLeft = null;
                        DelHdrPRight = null;
                        if (delhdrparent != null)
                        {
                            delhdrparent.mGetLeft(ref DelHdrPLeft);
                            delhdrparent.mGetRight(ref DelHdrPRight);
                        }

                        // The parent's link is chosen by comparing with its left child; for the
                        // root DelHdrPLeft stays null, but the first test catches that case.
                        if (DelHdr == treeroot)
                        {
                            treeroot = pp;
                        }
                        else if (DelHdrPLeft == DelHdr)
                        {
                            delhdrparent.mSetLeft(pp);
                        }
                        else
                        {
                            delhdrparent.mSetRight(pp);
                        }

                        // Both subtrees now hang from pp, so their parent links must point to it.
                        if (delhdrleft != null)
                        {
                            delhdrleft.mSetParent(pp);
                        }

                        if (delhdrright != null)
                        {
                            delhdrright.mSetParent(pp);
                        }

                        DelHdr.mSetParent(null);
                        DelHdr.mSetLeft(null);
                        DelHdr.mSetRight(null);
                    }

                }
            }

            return 0;
        }

        /// <summary>
        /// Searches the tree for a key comparing equal to RefIndexData and stops at the first such
        /// node on the path from the root. Returns 128 for a null key, 1 with OutHdr null when
        /// unsorted, and 0 otherwise; a miss shows only as OutHdr being null.
        /// </summary>
        Int32 _mGetHdrFromTree(IDataNodeNd RefIndexData, ref DataIndexNd OutHdr)
        {
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd._mGetHdrFromTree The RefIndexData is null.");
                return 0 + 128;
            }

            if (bSorted == false)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataStructureNd._mGetHdrFromTree The DataTree is not sorted.");
                OutHdr = null;
                return 2 - 1;
            }

            Int32 Ret = 0;
            DataIndexNd Curpoint = treeroot;
            while (Curpoint != null)
            {
                Ret = Curpoint.Data.mCompareIndex(RefIndexData);
                if (Ret > 0)
                {
                    Curpoint.mGetLeft(ref Curpoint);
                }
                else if (Ret < 0)
                {
                    Curpoint.mGetRight(ref Curpoint);
                }
                else
                {
                    break;
                }
            }

            OutHdr = Curpoint;

            return 0;
        }

        /// <summary>
        /// Builds a tree over the list, balanced because the list is in sorted order when called.
        /// Nodes are copied into an array in list order, and each range is split at its middle,
        /// which is inserted through _mAddToTree before the nodes of its two halves. An explicit
        /// stack of pending ranges replaces recursion. An empty list returns 0 without touching
        /// treeroot.
        /// </summary>
        Int32 _mCreateTree()
        {
            if (iNodeNum <= 0)
            {
                return 0;
            }
            else
            {
                treeroot = null;

                DataIndexNd TempCursor = head;
                DataIndexNd[] ArrayNode = new DataIndexNd[iNodeNum];
                for (Int32 i = 0; i < ArrayNode.Length; i++)
                {
                    TempCursor.mSetParent(null);
                    TempCursor.mSetLeft(null);
                    TempCursor.mSetRight(null);
                    ArrayNode[i] = TempCursor;
                    TempCursor.mGetNext(ref TempCursor);
                }

                DataIndexNd ParentHdr = null;
                Int32 iParentPos;
                Int32[] intqs_stack_top, intqs_stack_last;
                Int32 iBasePosOffset, i_i, i_j, i_top;
                Int32 Size = ArrayNode.Length;
                intqs_stack_top = new Int32[QS_STACK_SIZE];
                intqs_stack_last = new Int32[QS_STACK_SIZE];

                Array.Clear(intqs_stack_top, 0, intqs_stack_top.Length);
                Array.Clear(intqs_stack_last, 0, intqs_stack_last.Length);

                // The first pending range is the whole array.
                intqs_stack_top[0] = 0;
                intqs_stack_last[0] = Size - 1;
                i_top = 1;
                // Among equal keys, the first (Asc) or last (Desc) one in the list becomes the root,
                // so that the tree order stays the list order.
                Int32 iStep = (CurrentSortingOrder == DataStructureNd.SortOrder.Ascending) ? -1 : 1;

                while (i_top > 0)
                {
                    i_top--;
                    i_i = intqs_stack_top[i_top];
                    i_j = intqs_stack_last[i_top];
                    while (1 != 0)
                    {
                        // Example for range 0..4 with ascending keys 1,2,2,2,3: the middle is
                        // index 2, index 1 also holds 2 so the offset moves there, index 0 holds 1
                        // so it stops; the first 2 becomes this subtree's root, range 2..4 is
                        // pushed and 0..0 is handled next.
                        iBasePosOffset = (i_i + i_j) / 2;
                        while ((i_i <= iBasePosOffset + iStep) && (iBasePosOffset + iStep <= i_j)
                            && (ArrayNode[iBasePosOffset + iStep].Data.mCompareIndex(ArrayNode[iBasePosOffset].Data) == 0))
                        {
                            iBasePosOffset += iStep;
                        }

                        iParentPos = _mAddToTree(ArrayNode[iBasePosOffset], ref ParentHdr);

                        if (i_i == i_j)
                        {
                            break;
                        }

                        // The right half waits on the stack while the left half is handled by this
                        // same inner loop, so each left descent adds at most one stack entry.
                        if (iBasePosOffset < i_j)
                        {
                            intqs_stack_top[i_top] = iBasePosOffset + 1;
                            intqs_stack_last[i_top] = i_j;
                            i_top++;
                            if (i_top >= QS_STACK_SIZE)
                            {
                                return 0 + 128;
                            }
                        }

                        // No elements lie left of the chosen node, so this range is finished.
                        if (i_i >= iBasePosOffset)
                        {
                            break;
                        }

                        i_j = iBasePosOffset - 1;
                    }

                }
            }

            return 0;
        }

        /// <summary>
        /// With two or more nodes, changing the order forces a full resort on the next sorted
        /// operation; with fewer the list reads the same either way, so the flags stay. Always
        /// returns 0.
        /// </summary>
        public Int32 mSetSortOrder(DataStructureNd.SortOrder Order)
        {
            if (CurrentSortingOrder == Order)
            {
                return 0;
            }
            else
            {
                CurrentSortingOrder = Order;
                if (iNodeNum >= 2)
                {
                    bSorted = false;
                    diNonOptimizeActCounter = Int64.MaxValue;
                }
            }

            return 0;
        }

        /// <summary>
        /// Stores a copy made by InData.mCopyInstance at the front. The tree is not updated, so the
        /// container turns unsorted and lookups scan linearly until mSortAndOptimizeData runs.
        /// Returns 128 when full, else 0.
        /// </summary>
        public Int32 mAddDataToHead(IDataNodeNd InData)
        {
            if (iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mAddDataToHead The List is Full.");
                return 0 + 128;
            }

            DataIndexNd TempHdr = new DataIndexNd();
            TempHdr.Data = (IDataNodeNd)InData.mCopyInstance();

            // With an empty list the new node is also the tail.
            if (head != null)
            {
                head.mSetPrev(TempHdr);
            }
            else
            {
                tail = TempHdr;
            }

            TempHdr.mSetNext(head);
            head = TempHdr;

            iNodeNum++;

            bSorted = false;
            diNonOptimizeActCounter = Int64.MaxValue;
            return 0;
        }

        /// <summary>
        /// Same as mAddDataToHead at the other end; an empty list makes the new node head as well.
        /// </summary>
        public Int32 mAddDataToTail(IDataNodeNd InData)
        {
            if (iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mAddDataToTail The List is Full.");
                return 0 + 128;
            }

            DataIndexNd TempHdr = new DataIndexNd();
            TempHdr.Data = (IDataNodeNd)InData.mCopyInstance();

            if (tail != null)
            {
                tail.mSetNext(TempHdr);
            }
            else
            {
                head = TempHdr;
            }

            TempHdr.mSetPrev(tail);
            tail = TempHdr;

            iNodeNum++;

            bSorted = false;
            diNonOptimizeActCounter = Int64.MaxValue;
            return 0;
        }

        /// <summary>
        /// Keeps the list sorted: an unsorted container is first fully sorted, then the new copy
        /// becomes a tree leaf and is spliced into the list beside its tree parent. A leaf left
        /// child comes right before its parent in ascending order and a right child right after it;
        /// a Descending list swaps the two. Since equal keys go right, the new item lands after the
        /// equal keys on its path when ascending and before them when descending.
        /// </summary>
        public Int32 mAddDataWithSort(IDataNodeNd InData)
        {
            if (iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mAddDataWithSort The List is Full.");
                return 0 + 128;
            }

            if (bSorted == false)
            {
                mSortAndOptimizeData();
            }

            DataIndexNd TempHdr = new DataIndexNd();
            TempHdr.Data = (IDataNodeNd)InData.mCopyInstance();

            DataIndexNd Parenthdr = null;
            Int32 iParentPos = 0;
            Int32 iRet = _mAddToTree(TempHdr, ref Parenthdr);
            if (iRet == 0)
            {   // Parent == Root
                iParentPos = 0;
            }
            else if (iRet == 1)
            {   // Parent is Left
                iParentPos = 2;
            }
            else if (iRet == 2)
            {   // Parent is Right
                iParentPos = 1;
            }

            bool bAscending = false;
            if (CurrentSortingOrder == DataStructureNd.SortOrder.Ascending)
            {
                bAscending = true;
            }

            DataIndexNd InsertPrevHdr = null;
            DataIndexNd InsertNextHdr = null;
            // Root case means the tree, and so the list, was empty, so the node becomes both head
            // and tail below.
            if (iParentPos == 0)
            {   // Parent == Root
                InsertPrevHdr = null;
                InsertNextHdr = null;
            }
            else if (iParentPos == 2)
            {   // Parent is Left
                // Example, ascending, list 10,20 with 10 the root and 20 its right child: 15 goes
                // right at 10 and left at 20, becomes 20's left child, and is linked between 20's
                // previous node 10 and 20.
                if (bAscending == true)
                {   // Asc
                    InsertNextHdr = Parenthdr;
                    Parenthdr.mGetPrev(ref InsertPrevHdr);
                }
                else
                {   // Desc
                    InsertPrevHdr = Parenthdr;
                    Parenthdr.mGetNext(ref InsertNextHdr);
                }
            }
            else if (iParentPos == 1)
            {   // Parent is Right
                if (bAscending == true)
                {   // Asc
                    InsertPrevHdr = Parenthdr;
                    Parenthdr.mGetNext(ref InsertNextHdr);
                }
                else
                {   // Desc
                    InsertNextHdr = Parenthdr;
                    Parenthdr.mGetPrev(ref InsertPrevHdr);
                }
            }

            TempHdr.mSetNext(InsertNextHdr);
            TempHdr.mSetPrev(InsertPrevHdr);

            if (InsertPrevHdr == null)
            {
                head = TempHdr;
            }
            else
            {
                InsertPrevHdr.mSetNext(TempHdr);
            }

            if (InsertNextHdr == null)
            {
                tail = TempHdr;
            }
            else
            {
                InsertNextHdr.mSetPrev(TempHdr);
            }

            iNodeNum++;

            // Each tree-based change is counted, stopping at Int64.MaxValue, so
            // mSortAndOptimizeData(iToleranceLevel) can rebuild a tree that leaf inserts have left
            // lopsided.
            if (diNonOptimizeActCounter < Int64.MaxValue)
            {
                diNonOptimizeActCounter++;
            }

            return 0;
        }

        /// <summary>
        /// Insert-or-overwrite: if an item with an equal key exists, that node's Data is replaced
        /// in place by a copy of InData, leaving the list, tree, count and change counter as they
        /// were; otherwise it inserts exactly as mAddDataWithSort. The in-place swap keeps the
        /// order valid because the keys compare equal.
        /// </summary>
        public Int32 mAddDataWithSortOW(IDataNodeNd InData)
        {
            if (iNodeNum > LISTNODE_MAXNUM)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mAddDataWithSort The List is Full.");
                return 0 + 128;
            }

            if (bSorted == false)
            {
                mSortAndOptimizeData();
            }

            DataIndexNd FoundHdr = null;
            _mGetHdrFromTree(InData, ref FoundHdr);
            if (FoundHdr != null)
            {
                FoundHdr.Data = (IDataNodeNd)InData.mCopyInstance();
            }
            else
            {
                DataIndexNd TempHdr = new DataIndexNd();
                TempHdr.Data = (IDataNodeNd)InData.mCopyInstance();

                DataIndexNd Parenthdr = null;
                Int32 iParentPos = 0;
                Int32 iRet = _mAddToTree(TempHdr, ref Parenthdr);
                if (iRet == 0)
                {   // Parent == Root
                    iParentPos = 0;
                }
                else if (iRet == 1)
                {   // Parent is Left
                    iParentPos = 2;
                }
                else if (iRet == 2)
                {   // Parent is Right
                    iParentPos = 1;
                }

                bool bAscending = false;
                if (CurrentSortingOrder == DataStructureNd.SortOrder.Ascending)
                {
                    bAscending = true;
                }

                DataIndexNd InsertPrevHdr = null;
                DataIndexNd InsertNextHdr = null;
                if (iParentPos == 0)
                {   // Parent == Root
                    InsertPrevHdr = null;
                    InsertNextHdr = null;
                }
                else if (iParentPos == 2)
                {   // Parent is Left
                    if (bAscending == true)
                    {   // Asc
                        InsertNextHdr = Parenthdr;
                        Parenthdr.mGetPrev(ref InsertPrevHdr);
                    }
                    else
                    {   // Desc
                        InsertPrevHdr = Parenthdr;
                        Parenthdr.mGetNext(ref InsertNextHdr);
                    }
                }
                else if (iParentPos == 1)
                {   // Parent is Right
                    if (bAscending == true)
                    {   // Asc
                        InsertPrevHdr = Parenthdr;
                        Parenthdr.mGetNext(ref InsertNextHdr);
                    }
                    else
                    {   // Desc
                        InsertNextHdr = Parenthdr;
                        Parenthdr.mGetPrev(ref InsertPrevHdr);
                    }
                }

                TempHdr.mSetNext(InsertNextHdr);
                TempHdr.mSetPrev(InsertPrevHdr);

                if (InsertPrevHdr == null)
                {
                    head = TempHdr;
                }
                else
                {
                    InsertPrevHdr.mSetNext(TempHdr);
                }

                if (InsertNextHdr == null)
                {
                    tail = TempHdr;
                }
                else
                {
                    InsertNextHdr.mSetPrev(TempHdr);
                }

                iNodeNum++;

                if (diNonOptimizeActCounter < Int64.MaxValue)
                {
                    diNonOptimizeActCounter++;
                }
            }

            return 0;
        }

        /// <summary>
        /// Full rebuild. Returns at once when sorted with no tree-based changes, returns 128 if
        /// unsorted with a zero counter, and resets through mDeleteAllData when no nodes remain.
        /// Otherwise the nodes are Shell-sorted ascending in an array, relinked in
        /// CurrentSortingOrder and given a fresh balanced tree.
        /// </summary>
        public Int32 mSortAndOptimizeData()
        {
            if ((bSorted == true) && (diNonOptimizeActCounter == 0))
            {
                return 0;
            }
            else if ((bSorted == false) && (diNonOptimizeActCounter == 0))
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "DataStructureNd.mSortAndOptimizeData Logical error.");
                return 0 + 128;
            }
            else if (iNodeNum <= 0)
            {
                return mDeleteAllData();
            }
            else
            {   // Do sort
                DataIndexNd TempCursor = head;
                DataIndexNd[] ArrayNode = new DataIndexNd[iNodeNum];
                for (Int32 n = 0; n < ArrayNode.Length; n++)
                {
                    ArrayNode[n] = TempCursor;
                    TempCursor.mGetNext(ref TempCursor);
                }

                DataIndexNd temp;
                Int32 i, h, j, Size;
                Size = ArrayNode.Length;
                // The empty loop finds the first gap of the sequence 1, 4, 13, 40... not below
                // Size; for Size 10 it stops at 13, which gives no pass, so the passes use gaps 4
                // and 1.
                for (h = 1; h < Size; h = 3 * h + 1)
                {
                }

                for (i = h; i > 0; i /= 3)
                {
                    for (j = i; j < Size; j++)
                    {
                        temp = ArrayNode[j];
                        Int32 k;
                        // Strict > stops equal keys from passing each other within one insertion
                        // step, but across gaps Shell sort need not keep their earlier order; it
                        // does leave them adjacent, which the equal-key scan in _mCreateTree uses.
                        for (k = j - i; k >= 0 && ArrayNode[k].Data.mCompareIndex(temp.Data) > 0; k -= i)
                        {
                            ArrayNode[k + i] = ArrayNode[k];
                        }

                        ArrayNode[k + i] = temp;
                    }

                }

                if (CurrentSortingOrder == DataStructureNd.SortOrder.Ascending)
                {
                    for (i = 0; i < ArrayNode.Length - 1; i++)
                    {
                        ArrayNode[i].mSetNext(ArrayNode[i + 1]);
                        ArrayNode[i + 1].mSetPrev(ArrayNode[i]);
                    }

                    head = ArrayNode[0];
                    head.mSetPrev(null);
                    tail = ArrayNode[ArrayNode.Length - 1];
                    tail.mSetNext(null);
                }
                else
                {
                    // For Descending the array is linked from its last element back to its first,
                    // so head holds the largest key.
                    for (i = ArrayNode.Length - 2; i >= 0; i--)
                    {
                        ArrayNode[i + 1].mSetNext(ArrayNode[i]);
                        ArrayNode[i].mSetPrev(ArrayNode[i + 1]);
                    }

                    head = ArrayNode[ArrayNode.Length - 1];
                    head.mSetPrev(null);
                    tail = ArrayNode[0];
                    tail.mSetNext(null);
                }

                // The tree is built after relinking because _mCreateTree reads the nodes in list
                // order.
                _mCreateTree();
            }

            bSorted = true;
            diNonOptimizeActCounter = 0;

            return 0;
        }

        /// <summary>
        /// Rebuilds only when needed: always when unsorted, and when sorted only after more than
        /// iToleranceLevel tree-based changes, e.g. tolerance 100 triggers at the 101st. Returns 0
        /// whatever the inner call returns.
        /// </summary>
        public Int32 mSortAndOptimizeData(Int32 iToleranceLevel)
        {
            if (bSorted == false)
            {
                mSortAndOptimizeData();
            }
            else
            {
                if (diNonOptimizeActCounter > iToleranceLevel)
                {
                    mSortAndOptimizeData();
                }
            }

            return 0;
        }

        /// <summary>
        /// Copies the stored item matching RefIndexData into the caller's OutData through
        /// mCopyData. Returns 1 if nothing matches and 0 after a copy; a null argument is logged
        /// and returns 0 with OutData untouched.
        /// </summary>
        public Int32 mGetData(IDataNodeNd RefIndexData, IDataNodeNd OutData)
        {
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mGetData A RefIndexData is null.");
                return 0;
            }

            if (OutData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mGetData A OutData is null.");
                return 0;
            }

            IDataNodeNd TempData = null;

            mGetDataHdr(RefIndexData, ref TempData);
            if (TempData == null)
            {
                return 0 + 1;
            }

            OutData.mCopyData(TempData);

            return 0;
        }

        /// <summary>
        /// Hands out the stored IDataNodeNd object itself, not a copy, so changes made through it
        /// affect the container's item. OutHdrData must be null on entry, else 128. Sorted
        /// containers search the tree; otherwise the list is scanned from head and the first match
        /// in list order wins. Returns 1 on a miss.
        /// </summary>
        public Int32 mGetDataHdr(IDataNodeNd RefIndexData, ref IDataNodeNd OutHdrData)
        {
            if (RefIndexData == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mGetDataHdr A RefIndexData is null.");
                return 0 + 128;
            }

            if (OutHdrData != null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataStructureNd.mGetDataHdr A OutHdrData is NOT null.");
                return 0 + 128;
            }

            if (bSorted == true)
            {
                DataIndexNd FoundHdr = null;
                _mGetHdrFromTree(RefIndexData, ref FoundHdr);
                if (FoundHdr != null)
                {
                    OutHdrData = FoundHdr.Data;

                    return 0; // Found
                }
                else
                {
                    return 0 + 1;
                }
            }
            else
            {
                DataIndexNd TempCursor = head;

                while (TempCursor != null)
                {
                    if (TempCursor.Data.mCompareIndex(RefIndexData) == 0)
                    {
                        break;
                    }

                    TempCursor.mGetNext(ref TempCursor);
                }

                if (TempCursor == null)
                {
                    return 0 + 1;
                }

                OutHdrData = TempCursor.Data;

                return 0;
            }
        }

        /// <summary>
        /// Removes one item matching RefIndexData and returns 1 if none matches. When sorted, the
        /// node is found and removed through the tree and its predecessor is its prev link; when
        /// unsorted, a linear scan tracks the predecessor. The node is then unlinked from the list
        /// without any resort.
        /// </summary>
        public Int32 mDeleteData(IDataNodeNd RefIndexData)
        {
            DataIndexNd TempCursor = null;
            DataIndexNd TempBeforeCursor = null;

            if (bSorted == true)
            {
                DataIndexNd FoundHdr = null;
                _mGetHdrFromTree(RefIndexData, ref FoundHdr);
                TempCursor = FoundHdr;
                if (TempCursor != null)
                {
                    TempCursor.mGetPrev(ref TempBeforeCursor);
                }
            }
            else
            {
                TempCursor = head;

                while (TempCursor != null)
                {
                    if (TempCursor.Data.mCompareIndex(RefIndexData) == 0)
                    {
                        break;
                    }

                    TempBeforeCursor = TempCursor;
                    TempCursor.mGetNext(ref TempCursor);
                }
            }

            if (TempCursor == null)
            {
                return 0 + 1;
            }

            // Only a sorted container has a tree to update; the node must leave it before the list
            // splice.
            if (bSorted == true)
            {
                _mDeleteFromTree(TempCursor);

            }

            // Removing the only node sets both head and tail to null through these two branches.
            if (TempCursor == head)
            {
                TempCursor.mGetNext(ref head);
            }
            else
            {
                DataIndexNd TempNext = null;
                TempCursor.mGetNext(ref TempNext);
                TempBeforeCursor.mSetNext(TempNext);
            }

            if (TempCursor == tail)
            {
                TempCursor.mGetPrev(ref tail);
            }
            else
            {
                DataIndexNd TempNext;
                TempNext = null;
                TempCursor.mGetNext(ref TempNext);
                TempNext.mSetPrev(TempBeforeCursor);
            }

            iNodeNum--;

            if (diNonOptimizeActCounter < Int64.MaxValue)
            {
                diNonOptimizeActCounter++;
            }

            if (iNodeNum <= 1)
            {   // When Op == 0 or 1 (or less than ListsizeChange to 1),
                // Tree flag must be cleared. So optimize is ran.
                mSortAndOptimizeData();
            }

            return 0;
        }

        /// <summary>
        /// Empties the container; treeroot goes with the list, and the empty state counts as sorted
        /// with a zero counter, as for a new instance.
        /// </summary>
        public Int32 mDeleteAllData()
        {
            DataIndexNd TempCursor = head;
            while (TempCursor != null)
            {
                DataIndexNd TempHoldNext = null;
                TempCursor.mGetNext(ref TempHoldNext);
                TempCursor = TempHoldNext;
            }

            head = null;
            tail = null;

            treeroot = null;

            iNodeNum = 0;

            bSorted = true;
            diNonOptimizeActCounter = 0;

            return 0;
        }

        public Int32 mGetDataNum()
        {
            return iNodeNum;
        }

        /// <summary>
        /// Gives callers the first node for walking the list with mGetNext; the order is sorted
        /// only while the container is sorted, otherwise it reflects the head and tail additions
        /// since the last sort.
        /// </summary>
        public Int32 mGetListHeadHdr(ref DataIndexNd OutHdr)
        {
            OutHdr = head;
            return 0;
        }
    }
}
