/*
 * Holds a single text cell: an integer key iIndex paired with its text. Cells are ordered by
 * iIndex alone, so DataStructureNd can sort and search them by column.
 */
using System;

namespace ExtServerLib.Tools
{
    public class TextDataNode : IDataNodeNd
    {
        public Int32 iIndex;
        public string strTextData;

        public TextDataNode()
        {
            mInitialize();
        }

        public TextDataNode(TextDataNode Object)
        {
            mCopy(Object);
        }

        /// <summary>
        /// Copies the key and the string reference; strings are immutable, so changing one node's
        /// text leaves the other node unchanged.
        /// </summary>
        public void mCopy(TextDataNode Object)
        {
            iIndex = Object.iIndex;
            strTextData = Object.strTextData;
        }

        public void mInitialize()
        {
            iIndex = 0;
            strTextData = "";
        }

        public virtual Int32 mCompareIndex(IDataNodeNd CompareTo)
        {
            // Text is ignored here: two cells with the same iIndex compare equal whatever their
            // strTextData holds. An argument that is not a TextDataNode makes the cast throw.
            TextDataNode Obj2 = (TextDataNode)CompareTo;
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
            mCopy((TextDataNode)Original);
        }

        public virtual object mCreateNewInstance()
        {
            return new TextDataNode();
        }

        public virtual object mCopyInstance()
        {
            return new TextDataNode(this);
        }

        public void mSetData(Int32 iInIndex, string strInTextData)
        {
            iIndex = iInIndex;
            strTextData = strInTextData;
        }

    }

}
