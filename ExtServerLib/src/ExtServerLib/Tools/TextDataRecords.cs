/*
 * Provides a table of text cells addressed by column and row. Rows are TextDataFields kept in an
 * ascending DataStructureNd keyed by row number, and each row holds its TextDataNode cells keyed
 * by column. mGetDataNode finds a cell in two lookups, first the row and then the column within
 * that row.
 */
using System;

namespace ExtServerLib.Tools
{
    public class TextDataRecords
    {
        DataStructureNd Records;

        public TextDataRecords()
        {
            Records = null;
            mInitialize();
        }

        public TextDataRecords(TextDataRecords Object)
        {
            Records = null;
            mCopy(Object);
        }

        public void mInitialize()
        {
            Records = new DataStructureNd();
            Records.mSetSortOrder(DataStructureNd.SortOrder.Ascending);
        }

        /// <summary>
        /// Fills the existing Records when there is one; from the copy constructor Records is null,
        /// so a new structure is built from Object.Records.
        /// </summary>
        public void mCopy(TextDataRecords Object)
        {
            if (Records != null)
            {
                Records.mCopy(Object.Records);
            }
            else
            {
                Records = new DataStructureNd(Object.Records);
            }
        }

        public Int32 mAddDataFields(TextDataFields InDFields)
        {
            if (InDFields == null)
            {
                Debug.mWriteComment(Debug.enSpace.ERR, "TextDataRecords.mAddDataFields InDFields is nullptr.");
                return 0 + 128;
            }

            Records.mAddDataToTail(InDFields);

            return 0;
        }

        public Int32 mSortDataFields()
        {
            Records.mSortAndOptimizeData();

            return 0;
        }

        public Int32 mDeleteAllDataFields()
        {
            Records.mDeleteAllData();

            return 0;
        }


        /// <summary>
        /// Returns an empty string when either the row or the column is missing, which a caller
        /// cannot tell apart from a cell whose text is empty. Example: column 2, row 5 first
        /// searches Records with a probe row whose iIndex is 5, then searches that row for iIndex
        /// 2.
        /// </summary>
        public string mGetDataNode(Int32 iColumn, Int32 iRow)
        {
            TextDataFields RefDF = new TextDataFields();
            RefDF.iIndex = iRow;

            TextDataFields OutDF;
            IDataNodeNd hDF = null;

            Int32 iRet = Records.mGetDataHdr(RefDF, ref hDF);
            if (iRet != 0)
            {
                return "";
            }
            OutDF = (TextDataFields)hDF;

            TextDataNode OutDN = new TextDataNode();

            iRet = OutDF.mGetDataNode(iColumn, OutDN);
            if (iRet == 0)
            {
                TextDataNode hOutDN = (TextDataNode)OutDN;
                return hOutDN.strTextData;
            }

            return "";
        }

        /// <summary>
        /// Gives the caller the head of the row list for walking the rows; always returns 0.
        /// </summary>
        public Int32 mGetHead(ref DataIndexNd OutHead)
        {
            Records.mGetListHeadHdr(ref OutHead);

            return 0;
        }
    }
}
