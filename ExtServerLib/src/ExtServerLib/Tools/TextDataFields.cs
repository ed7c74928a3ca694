/*
 * Models one row of text cells and keeps its TextDataNode cells in a DataStructureNd set to
 * ascending order. The row itself is keyed by iIndex, which TextDataRecords uses as the row
 * number. Cells are appended with mAddDataNode and reordered by mSortDataNode. mGetDataNode looks
 * a cell up by column, searching with a probe node that carries only the wanted key.
 */
using System;

namespace ExtServerLib.Tools
{
    public class TextDataFields : IDataNodeNd
    {
        DataStructureNd Fields;
        /// <summary>
        /// Row key compared by mCompareIndex; it is 0 after mInitialize.
        /// </summary>
        public Int32 iIndex;

        public TextDataFields()
        {
            Fields = null;
            mInitialize();
        }

        public TextDataFields(TextDataFields Object)
        {
            Fields = null;
            mCopy(Object);
        }

        /// <summary>
        /// Fills the existing Fields structure when there is one and otherwise builds a new one
        /// from Object.Fields; the copy constructor clears Fields first, so it always takes the
        /// second path.
        /// </summary>
        public void mCopy(TextDataFields Object)
        {
            if (Fields != null)
            {
                Fields.mCopy(Object.Fields);
            }
            else
            {
                Fields = new DataStructureNd(Object.Fields);
            }

            iIndex = Object.iIndex;
        }

        public void mInitialize()
        {
            Fields = new DataStructureNd();
            Fields.mSetSortOrder(DataStructureNd.SortOrder.Ascending);
            iIndex = 0;
        }

        public virtual Int32 mCompareIndex(IDataNodeNd CompareTo)
        {
            // The cast throws InvalidCastException when the other node is not a TextDataFields.
            // Example: iIndex 3 against iIndex 5 gives -1, and 5 against 5 gives 0.
            TextDataFields Obj2 = (TextDataFields)CompareTo;
            if (iIndex < Obj2.iIndex)
            {
                return -1;
            }
            else if (iIndex > Obj2.iIndex)
            {
                return 1;
            }

            return 0;
        }

        public virtual void mCopyData(IDataNodeNd Original)
        {
            mCopy((TextDataFields)Original);
        }

        public virtual object mCreateNewInstance()
        {
            return new TextDataFields();
        }

        public virtual object mCopyInstance()
        {
            return new TextDataFields(this);
        }

        /// <summary>
        /// Returns 128 for a null node and 0 after appending the node to the tail of Fields.
        /// </summary>
        public Int32 mAddDataNode(TextDataNode InDNode)
        {
            if (InDNode == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "TextDataFields.mAddDataNode InDNode is nullptr.");
                return 0 + 128;
            }

            Fields.mAddDataToTail(InDNode);

            return 0;
        }

        public Int32 mSortDataNode()
        {
            Fields.mSortAndOptimizeData();

            return 0;
        }

        public Int32 mDeleteAllDataNode()
        {
            Fields.mDeleteAllData();

            return 0;
        }

        /// <summary>
        /// The iIndex parameter is the column key and hides the row field of the same name. Returns
        /// 128 when no output node is supplied, 1 when mGetDataHdr finds no match, and 0 after
        /// copying the found cell's key and text into OutDNode.
        /// </summary>
        public Int32 mGetDataNode(Int32 iIndex, TextDataNode OutDNode)
        {
            if (OutDNode == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "TextDataFields.mGetDataNode OutDNode is not prepared.");
                return 0 + 128;
            }

            TextDataNode RefDN = new TextDataNode();
            RefDN.iIndex = iIndex;

            IDataNodeNd hDN = null;
            Int32 iRet = Fields.mGetDataHdr(RefDN, ref hDN);
            if (iRet == 0)
            {
                TextDataNode hOutDN = (TextDataNode)hDN;
                OutDNode.mCopy(hOutDN);
            }
            else
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Gives the caller the head of the cell list for walking the cells; always returns 0.
        /// </summary>
        public Int32 mGetHead(ref DataIndexNd OutHead)
        {
            Fields.mGetListHeadHdr(ref OutHead);

            return 0;
        }


    }

}
