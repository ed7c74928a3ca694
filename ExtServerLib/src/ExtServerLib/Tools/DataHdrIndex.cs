/*
 * Wraps one IDataHdrNode payload in a node that can sit in a doubly linked list through prev and
 * next and in a binary tree through parent, left and right at the same time. Ordering is delegated
 * to the payload's own mCompareIndex. The link accessors let outside code rewire the node, and
 * each getter hands the link back through a ref parameter.
 */
using System;

namespace ExtServerLib.Tools
{
    public class DataHdrIndex
    {
        /// <summary>
        /// List links; null marks an end of the list or a node that is not yet linked.
        /// </summary>
        DataHdrIndex prev = null;
        DataHdrIndex next = null;

        /// <summary>
        /// Tree links, kept apart from the list links so the same node can be reached through
        /// either structure.
        /// </summary>
        DataHdrIndex parent = null;
        DataHdrIndex left = null;
        DataHdrIndex right = null;

        public IDataHdrNode Data = null;

        public DataHdrIndex()
        {
            Data = null;
            prev = null;
            next = null;
            parent = null;
            left = null;
            right = null;
        }

        public DataHdrIndex(DataHdrIndex Object)
        {
            mCopy(Object);
        }

        /// <summary>
        /// Shares the Data reference with Object but resets every link to null, so the copy starts
        /// detached from whatever list or tree holds the original.
        /// </summary>
        public void mCopy(DataHdrIndex Object)
        {
            Data = Object.Data;
            prev = null;
            next = null;
            parent = null;
            left = null;
            right = null;
        }

        /// <summary>
        /// A null argument, or a missing payload on either side, is logged as an error and returned
        /// as 0, the same value that equal keys give.
        /// </summary>
        public Int32 mCompareIndex(DataHdrIndex CompareTo)
        {
            if (CompareTo == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrIndex.mCompareIndex The CompareTo is null.");
                return 0;
            }

            if ((Data != null) && (CompareTo.Data != null))
            {
                return this.Data.mCompareIndex(CompareTo.Data);
            }

            Debug.mWriteComment(Debug.enSpace.ERR, "DataHdrIndex.mCompareIndex The Data is null.");
            return 0;
        }

        public void mSetNext(DataHdrIndex nexthdr)
        {
            next = nexthdr;
        }

        public void mGetNext(ref DataHdrIndex nexthdr)
        {
            nexthdr = this.next;
        }

        public void mSetPrev(DataHdrIndex prevhdr)
        {
            prev = prevhdr;
        }

        public void mGetPrev(ref DataHdrIndex prevhdr)
        {
            prevhdr = this.prev;
        }

        public void mSetParent(DataHdrIndex parenthdr)
        {
            parent = parenthdr;
        }

        public void mGetParent(ref DataHdrIndex parenthdr)
        {
            parenthdr = this.parent;
        }

        public void mSetLeft(DataHdrIndex lefthdr)
        {
            left = lefthdr;
        }

        public void mGetLeft(ref DataHdrIndex lefthdr)
        {
            lefthdr = this.left;
        }

        public void mSetRight(DataHdrIndex righthdr)
        {
            right = righthdr;
        }

        public void mGetRight(ref DataHdrIndex righthdr)
        {
            righthdr = this.right;
        }

    }

}
