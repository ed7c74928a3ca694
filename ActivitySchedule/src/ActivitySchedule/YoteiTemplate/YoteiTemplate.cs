/*
 * Holds one template entry and supports copying, comparing and XML reading and writing. An entry
 * is an integer index plus three pairs of an inherit flag and a string (yotei, jikoku and bikou).
 * YoteiTemplateList stores entries in a DataStructureNd through the IDataNodeNd members. Because
 * mCompareIndex looks at the index alone, a blank instance with only the index set works as a
 * search key. mGetXmlElement writes a "YoteiTemplete" child under a given element, and
 * mSetFromXmlElement reads it back from that parent.
 */
using ExtServerLib.Tools;
using Lorrabex.Tools;
using Lorrabex.Tools.XMLToolsAdv;
using System;
using System.Xml;

namespace ActivitySchedule.YoteiTemplate
{
    class YoteiTemplate : IDataNodeNd
    {
        /// <summary>
        /// Element and attribute names shared by the writer and the reader; changing one stops
        /// previously saved files from matching it.
        /// </summary>
        static class XmlId
        {
            static public string ParamsName = "YoteiTemplete";
            static public string index = "index";
            static public string yotei_inherit = "yotei_inherit";
            static public string yotei = "yotei";
            static public string Jikoku_inherit = "Jikoku_inherit";
            static public string jikoku = "jikoku";
            static public string bikou_inherit = "bikou_inherit";
            static public string bikou = "bikou";
        }

        /// <summary>
        /// Position of the entry within YoteiTemplateList, which renumbers entries from 0 after
        /// deletions.
        /// </summary>
        private int iIndex;
        private bool bIsYoteiInherit;
        private string strYotei;
        private bool bIsJikokuInherit;
        private string strJikoku;
        private bool bIsBikouInherit;
        private string strBikou;
        public YoteiTemplate()
        {
            mInitialize();
        }

        /// <summary>
        /// Copies every field from Object, including the index.
        /// </summary>
        public YoteiTemplate(YoteiTemplate Object)
        {
            mCopy(Object);
        }

        public int mInitialize()
        {
            iIndex = 0;
            bIsYoteiInherit = false;
            strYotei = "";
            bIsJikokuInherit = false;
            strJikoku = "";
            bIsBikouInherit = false;
            strBikou = "";

            return (0);
        }

        public int mCopy(YoteiTemplate Object)
        {
            iIndex = Object.iIndex;
            bIsYoteiInherit = Object.bIsYoteiInherit;
            strYotei = Object.strYotei;
            bIsJikokuInherit = Object.bIsJikokuInherit;
            strJikoku = Object.strJikoku;
            bIsBikouInherit = Object.bIsBikouInherit;
            strBikou = Object.strBikou;

            return (0);
        }

        /// <summary>
        /// Orders by index only. With 3 here and 5 in CompareTo it returns -1, and with equal
        /// indices it returns 0 whatever the strings hold. CompareTo must be a YoteiTemplate, or
        /// the cast throws InvalidCastException.
        /// </summary>
        public int mCompareIndex(IDataNodeNd CompareTo)
        {
            YoteiTemplate ytCompdTemp = (YoteiTemplate)CompareTo;

            if (iIndex == ytCompdTemp.iIndex)
                return (0);
            if (iIndex < ytCompdTemp.iIndex)
                return (-1);

            return (1);
        }

        /// <summary>
        /// Same rule as mCompareIndex: Original must be a YoteiTemplate, or the cast throws.
        /// </summary>
        public void mCopyData(IDataNodeNd Original)
        {
            mCopy((YoteiTemplate)Original);
        }

        /// <summary>
        /// mCreateNewInstance returns a default entry and mCopyInstance returns a full copy; both
        /// are typed as object to fit the IDataNodeNd members.
        /// </summary>
        public object mCreateNewInstance()
        {
            return (new YoteiTemplate());
        }

        public object mCopyInstance()
        {
            return (new YoteiTemplate(this));
        }

        public int mSetIndex(int iInIndex)
        {
            iIndex = iInIndex;
            return (0);
        }

        public int mGetIndex()
        {
            return (iIndex);
        }

        /// <summary>
        /// Each flag and string pair is set and read together; the getters hand the values back
        /// through ref parameters and return 0.
        /// </summary>
        public int mSetYotei(bool bInIsInherit, string strInYotei)
        {
            bIsYoteiInherit = bInIsInherit;
            strYotei = strInYotei;
            return (0);
        }
        public int mGetYotei(ref bool bOutIsInherit, ref string strOutYotei)
        {
            bOutIsInherit = bIsYoteiInherit;
            strOutYotei = strYotei;
            return (0);
        }

        public int mSetJikoku(bool bInIsInherit, string strInJikoku)
        {
            bIsJikokuInherit = bInIsInherit;
            strJikoku = strInJikoku;
            return (0);
        }
        public int mGetJikoku(ref bool bOutIsInherit, ref string strOutJikokou)
        {
            bOutIsInherit = bIsJikokuInherit;
            strOutJikokou = strJikoku;
            return (0);
        }

        public int mSetBikou(bool bInIsInherit, string strInBikou)
        {
            bIsBikouInherit = bInIsInherit;
            strBikou = strInBikou;
            return (0);
        }
        public int mGetBikou(ref bool bOutIsInherit, ref string strOutBikou)
        {
            bOutIsInherit = bIsBikouInherit;
            strOutBikou = strBikou;
            return (0);
        }

        /// <summary>
        /// Adds one "YoteiTemplete" child to OutElem, holding all seven values as attributes;
        /// errors are logged and rethrown.
        /// </summary>
        public int mGetXmlElement(XmlDocument DocHdr, XmlElement OutElem)
        {
            try
            {
                XmlElement Elem = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.ParamsName);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.index, iIndex);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.yotei_inherit, bIsYoteiInherit);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.yotei, strYotei);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.Jikoku_inherit, bIsJikokuInherit);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.jikoku, strJikoku);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.bikou_inherit, bIsBikouInherit);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.bikou, strBikou);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplate.mGetXmlElement Error -> {e.Message}");
                throw;
            }

            return (0);
        }

        /// <summary>
        /// InElem is the parent passed to mGetXmlElement, not the "YoteiTemplete" element itself,
        /// and no version is checked here. Values start from mInitialize's defaults, so a missing
        /// attribute keeps its default. Each matching child is applied in turn, so a later one
        /// overrides values an earlier one set.
        /// </summary>
        public int mSetFromXmlElement(XmlElement InElem)
        {
            try
            {
                mInitialize();

                for (XmlElement Elem = XMLRead.mGetFirstChild(InElem); Elem != null; Elem = XMLRead.mGetNextSibling(Elem))
                {
                    if (XMLRead.mGetXMLElementName(Elem) == XmlId.ParamsName)
                    {
                        iIndex = XMLRead.mGetXMLAttValue(Elem, XmlId.index, iIndex);
                        bIsYoteiInherit = XMLRead.mGetXMLAttValue(Elem, XmlId.yotei_inherit, bIsYoteiInherit);
                        strYotei = XMLRead.mGetXMLAttValue(Elem, XmlId.yotei, strYotei);
                        bIsJikokuInherit = XMLRead.mGetXMLAttValue(Elem, XmlId.Jikoku_inherit, bIsJikokuInherit);
                        strJikoku = XMLRead.mGetXMLAttValue(Elem, XmlId.jikoku, strJikoku);
                        bIsBikouInherit = XMLRead.mGetXMLAttValue(Elem, XmlId.bikou_inherit, bIsBikouInherit);
                        strBikou = XMLRead.mGetXMLAttValue(Elem, XmlId.bikou, strBikou);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplate.mSetFromXmlElement XML Error. ->{e.Message}");
                throw;
            }

            return (0);
        }

    }
}
