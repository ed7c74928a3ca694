/*
 * Keeps YoteiTemplate entries in a DataStructureNd ordered by their index, and saves them to or
 * loads them from an XML file. Callers address templates by index. mAddTemplate appends after the
 * last index, mDeleteTemplate removes one and renumbers the rest from 0, and mForwardTemplate and
 * mBackwardTemplate swap an entry with its neighbour by exchanging their indices. Lookups and
 * deletes pass a blank YoteiTemplate holding only the wanted index. mSaveToFile and mLoadFromFile
 * wrap the private XML methods and turn their exceptions into integer return codes.
 */
using ExtServerLib.Tools;
using Lorrabex.Tools;
using Lorrabex.Tools.XMLToolsAdv;
using System;
using System.Xml;

namespace ActivitySchedule.YoteiTemplate
{
    class YoteiTemplateList
    {
        static class XmlId
        {
            static public string VersionID = "version";

            /// <summary>
            /// Written to the root's version attribute; loading accepts only this exact value.
            /// </summary>
            static public string Version_01 = "yottemp01";

            static public string ParamsName = "YoteiTemplateData";
        }

        /// <summary>
        /// Enforced by mAddTemplate and reported by mGetMaxTemplateNum.
        /// </summary>
        private const int iMAX_TEMPLATE = 100;
        DataStructureNd dsYoteiTemplateList;

        public YoteiTemplateList()
        {
            dsYoteiTemplateList = null;
            mInitialize();
        }

        public int mInitialize()
        {
            dsYoteiTemplateList = null;
            dsYoteiTemplateList = new DataStructureNd();

            return (0);
        }

        /// <summary>
        /// Replaces the current list with one built by DataStructureNd's constructor from Object's
        /// list.
        /// </summary>
        public int mCopy(YoteiTemplateList Object)
        {
            dsYoteiTemplateList = null;

            dsYoteiTemplateList = new DataStructureNd(Object.dsYoteiTemplateList);

            return (0);
        }

        /// <summary>
        /// Walks from head to tail, renumbers the entries 0, 1, 2 in that order, then has the
        /// structure re-sort. After index 1 is deleted from 0..3, the remaining 0, 2, 3 become 0,
        /// 1, 2. The move methods rely on these gapless indices when they look up a neighbouring
        /// index.
        /// </summary>
        private int _mRefreshList()
        {
            int iIndexOrder = 0;

            DataIndexNd datSortPointer = null;

            dsYoteiTemplateList.mGetListHeadHdr(ref datSortPointer);
            while (datSortPointer != null)
            {
                YoteiTemplate ytTempData = (YoteiTemplate)datSortPointer.Data;
                ytTempData.mSetIndex(iIndexOrder++);

                datSortPointer.mGetNext(ref datSortPointer);
            }

            dsYoteiTemplateList.mSortAndOptimizeData();

            return (0);
        }

        /// <summary>
        /// Returns the index of the tail entry, or -1 when the list is empty; since the list is
        /// ordered by index, this is the highest index.
        /// </summary>
        private int _mGetLastIndex()
        {
            int iIndex = -1;
            DataIndexNd datSortPointer = null;

            dsYoteiTemplateList.mGetListHeadHdr(ref datSortPointer);
            while (datSortPointer != null)
            {
                YoteiTemplate ytTempData = (YoteiTemplate)datSortPointer.Data;
                iIndex = ytTempData.mGetIndex();

                datSortPointer.mGetNext(ref datSortPointer);
            }

            return (iIndex);
        }

        /// <summary>
        /// Writes the version onto OutElem, then adds one "YoteiTemplateData" child per entry in
        /// list order; YoteiTemplate adds its own element inside each one.
        /// </summary>
        private int _mGetXmlElement(XmlDocument DocHdr, XmlElement OutElem)
        {
            try
            {
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.VersionID, XmlId.Version_01);

                DataIndexNd dadDataParser = null;
                dsYoteiTemplateList.mGetListHeadHdr(ref dadDataParser);
                while (dadDataParser != null)
                {
                    YoteiTemplate ytTempData = (YoteiTemplate)dadDataParser.Data;

                    XmlElement NewElem = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.ParamsName);
                    ytTempData.mGetXmlElement(DocHdr, NewElem);

                    dadDataParser.mGetNext(ref dadDataParser);
                }
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplateList._mGetXmlElement Error -> {e.Message}");
                throw;
            }

            return (0);
        }

        /// <summary>
        /// Reads the layout written by _mGetXmlElement. The list is cleared only once the version
        /// matches, so a version error leaves the current templates untouched, while an error after
        /// that point leaves the templates read so far. Each entry keeps the index stored in the
        /// file.
        /// </summary>
        private int _mSetFromXmlElement(XmlElement InElem)
        {
            try
            {
                string strVersion = "";
                strVersion = XMLRead.mGetXMLAttValue(InElem, XmlId.VersionID, strVersion);
                if (strVersion == XmlId.Version_01)
                {
                    mInitialize();

                    for (XmlElement Elem = XMLRead.mGetFirstChild(InElem); Elem != null; Elem = XMLRead.mGetNextSibling(Elem))
                    {
                        if (XMLRead.mGetXMLElementName(Elem) == XmlId.ParamsName)
                        {
                            YoteiTemplate ytTempData = new YoteiTemplate();

                            ytTempData.mSetFromXmlElement(Elem);

                            // Each entry is inserted by index and the structure is re-sorted after
                            // every insert, the same way mAddTemplate does it.
                            dsYoteiTemplateList.mAddDataWithSort(ytTempData);
                            dsYoteiTemplateList.mSortAndOptimizeData(10);
                        }
                    }
                }
                else
                {
                    Debug.mWriteComment(Debug.enSpace.Settings, "YoteiTemplateList._mSetFromXmlElement Version error.");
                    throw (new XmlDataVersionException("YoteiTemplateList : バージョンが異なります"));
                }
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplateList._mSetFromXmlElement XML Error. ->{e.Message}");
                throw;
            }
            return (0);
        }

        public int mGetTemplateNum()
        {
            return (dsYoteiTemplateList.mGetDataNum());
        }

        public int mGetMaxTemplateNum()
        {
            return (iMAX_TEMPLATE);
        }

        /// <summary>
        /// The probe carries only the index. The result is ytOutTemp, a new object made here rather
        /// than the stored entry. Null is returned when mGetData reports a nonzero result.
        /// </summary>
        public YoteiTemplate mGetTemplate(int iIndex)
        {
            YoteiTemplate ytSrcTemp = new YoteiTemplate();
            ytSrcTemp.mSetIndex(iIndex);

            YoteiTemplate ytOutTemp = new YoteiTemplate();
            if (dsYoteiTemplateList.mGetData(ytSrcTemp, ytOutTemp) != 0)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, "YoteiTemplateList.mGetTemplate mGetData Error.");
                ytOutTemp = null;
                return (null);
            }
            return (ytOutTemp);
        }

        /// <summary>
        /// Returns 1 without adding anything once 100 entries exist. The caller's object is copied
        /// and given the index after the current last one: with entries 0..2 the new one gets 3,
        /// and an empty list yields 0 (-1 + 1). The index already set on the caller's object is
        /// ignored.
        /// </summary>
        public int mAddTemplate(YoteiTemplate ytInTemplate)
        {
            if (dsYoteiTemplateList.mGetDataNum() >= iMAX_TEMPLATE)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, "YoteiTemplateList.mAddTemplate Template num is over.");
                return (1);
            }

            int iIndex = _mGetLastIndex();
            YoteiTemplate ytTempData = new YoteiTemplate(ytInTemplate);
            ytTempData.mSetIndex(++iIndex);

            dsYoteiTemplateList.mAddDataWithSort(ytTempData);
            dsYoteiTemplateList.mSortAndOptimizeData(10);

            return (0);
        }

        /// <summary>
        /// Returns 1 if the structure reports that nothing was deleted. On success the remaining
        /// entries are renumbered so the indices stay gapless.
        /// </summary>
        public int mDeleteTemplate(int iIndex)
        {
            YoteiTemplate ytDelTemp = new YoteiTemplate();
            ytDelTemp.mSetIndex(iIndex);
            if (dsYoteiTemplateList.mDeleteData(ytDelTemp) != 0)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, "YoteiTemplateList.mDeleteTemplate mDeleteData Error.");
                return (1);
            }
            _mRefreshList();

            return (0);
        }

        /// <summary>
        /// Moves the entry at iIndex one place toward the front by swapping indices with its
        /// predecessor. Returns 1 for an empty list, 2 for an index outside 0..last, and 0 both
        /// after a swap and when the entry is already first.
        /// </summary>
        public int mForwardTemplate(int iIndex)
        {
            int iLastTempIndex = _mGetLastIndex();

            if(iLastTempIndex<0)
            {
                return (1);
            }

            if (iIndex<0 || iLastTempIndex< iIndex)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, "YoteiTemplateList.mForwardTemplate index out of range.");
                return (2);
            }
            if (iIndex == 0)
            {
                return (0);
            }

            // With iIndex 3, the entry at 2 is copied and removed, then the entry at 3; the copies
            // get indices 3 and 2 and are re-added. One probe object serves both lookups by
            // changing its index. Each stored entry is copied before it is deleted, and the copies
            // are what get re-added.
            int iNewIndex = iIndex - 1;
            YoteiTemplate ytOldIndTemp = new YoteiTemplate();
            ytOldIndTemp.mSetIndex(iNewIndex);
            IDataNodeNd mgSrcData= null;
            dsYoteiTemplateList.mGetDataHdr(ytOldIndTemp, ref mgSrcData);
            YoteiTemplate oldIndTemp = new YoteiTemplate(( YoteiTemplate)mgSrcData);
            dsYoteiTemplateList.mDeleteData(ytOldIndTemp);

            ytOldIndTemp.mSetIndex(iIndex);
            IDataNodeNd mgSrcData2 = null;
            dsYoteiTemplateList.mGetDataHdr(ytOldIndTemp, ref mgSrcData2);
            YoteiTemplate oldCurTemp = new YoteiTemplate((YoteiTemplate)mgSrcData2);
            dsYoteiTemplateList.mDeleteData(ytOldIndTemp);

            oldIndTemp.mSetIndex(iIndex);
            oldCurTemp.mSetIndex(iNewIndex);

            dsYoteiTemplateList.mAddDataWithSort(oldIndTemp);
            dsYoteiTemplateList.mAddDataWithSort(oldCurTemp);
            dsYoteiTemplateList.mSortAndOptimizeData(10);

            return (0);
        }

        /// <summary>
        /// Mirror of mForwardTemplate: swaps the entry with its successor, uses the same return
        /// codes, and does nothing when the entry is already last.
        /// </summary>
        public int mBackwardTemplate(int iIndex)
        {
            int iLastTempIndex = _mGetLastIndex();

            if (iLastTempIndex < 0)
            {
                return (1);
            }

            if (iIndex < 0 || iLastTempIndex < iIndex)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, "YoteiTemplateList.mBackwardTemplate index out of range.");
                return (2);
            }
            if (iIndex == iLastTempIndex)
            {
                return (0);
            }

            // With iIndex 1 and a last index of 3, the entries at 2 and 1 are removed and re-added
            // as 1 and 2.
            int iNewIndex = iIndex + 1;
            YoteiTemplate ytOldIndTemp = new YoteiTemplate();
            ytOldIndTemp.mSetIndex(iNewIndex);
            IDataNodeNd mgSrcData = null;
            dsYoteiTemplateList.mGetDataHdr(ytOldIndTemp, ref mgSrcData);
            YoteiTemplate oldIndTemp = new YoteiTemplate((YoteiTemplate)mgSrcData);
            dsYoteiTemplateList.mDeleteData(ytOldIndTemp);

            ytOldIndTemp.mSetIndex(iIndex);
            IDataNodeNd mgSrcData2 = null;
            dsYoteiTemplateList.mGetDataHdr(ytOldIndTemp, ref mgSrcData2);
            YoteiTemplate oldCurTemp = new YoteiTemplate((YoteiTemplate)mgSrcData2);
            dsYoteiTemplateList.mDeleteData(ytOldIndTemp);

            oldIndTemp.mSetIndex(iIndex);
            oldCurTemp.mSetIndex(iNewIndex);

            dsYoteiTemplateList.mAddDataWithSort(oldIndTemp);
            dsYoteiTemplateList.mAddDataWithSort(oldCurTemp);
            dsYoteiTemplateList.mSortAndOptimizeData(10);

            return (0);
        }


        /// <summary>
        /// Returns 0 on success, and 1 when the file cannot be read or parsed or its content fails
        /// to load. Returns 2 when its version is not the expected one. The version catch has to
        /// precede the general catch, which would otherwise also take that exception.
        /// </summary>
        public int mLoadFromFile(string strTemplateFilePath)
        {
            XmlDocument xdTemplateXmlDoc = new XmlDocument();

            try
            {
                xdTemplateXmlDoc.Load(strTemplateFilePath);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.File, $"YoteiTemplateList.mLoadFromFile Loading Error -> {e.Message}");
                xdTemplateXmlDoc = null;
                return (1);
            }
            XmlElement xeRootElm = xdTemplateXmlDoc.DocumentElement;

            try
            {
                _mSetFromXmlElement(xeRootElm);
            }
            catch (XmlDataVersionException e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplateList.mLoadFromFile File version error -> {e.Message}");
                xdTemplateXmlDoc = null;
                return (2);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplateList.mLoadFromFile File loading error -> {e.Message}");
                xdTemplateXmlDoc = null;
                return (1);
            }

            xdTemplateXmlDoc = null;

            return (0);
        }

        /// <summary>
        /// Builds an XML document whose declaration names UTF-8, with a "YoteiTemplateList" root,
        /// fills it through _mGetXmlElement and saves it to the path. The root is attached only
        /// after filling succeeds. A failure in either step is logged and returns 1, and success
        /// returns 0.
        /// </summary>
        public int mSaveToFile(string strTemplateFilePath)
        {
            XmlDocument xdCurXmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xdCurXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xdCurXmlDoc.AppendChild(xmldecl);

            XmlElement xeRootElm = xdCurXmlDoc.CreateElement("YoteiTemplateList");

            try
            {
                _mGetXmlElement(xdCurXmlDoc, xeRootElm);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplateList::mSaveToFile mGetXmlElement error -> {e.Message}");
                xdCurXmlDoc = null;
                return (1);
            }

            xdCurXmlDoc.AppendChild(xeRootElm);

            try
            {
                xdCurXmlDoc.Save(strTemplateFilePath);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"YoteiTemplateList::mSaveToFile File saving error -> {e.Message}");
                xdCurXmlDoc = null;
                return (1);
            }

            xdCurXmlDoc = null;

            return (0);
        }
    }
}
