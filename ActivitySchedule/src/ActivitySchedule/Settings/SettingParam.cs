/*
 * Holds the application's settings and moves them to and from XML: where data is saved (a file
 * path, or a server address and port), a user name and hash, a default number, a log flag and a
 * WindowStatus. mInitialize sets the defaults, and mCopy and the copy constructor duplicate
 * another instance. mComfirmEqual compares two instances field by field. mGetXmlElement writes a
 * version attribute plus "Settings" and "WindowStatus" child elements. mSetFromXmlElement reads
 * that same shape back and rejects any other version with an XmlDataVersionException.
 */
using Lorrabex.Tools;
using ExtServerLib.Tools;
using Lorrabex.Tools.XMLToolsAdv;
using System;
using System.Xml;

namespace ActivitySchedule.Settings
{
    class SettingParam
    {
        /// <summary>
        /// Names of the XML attributes and elements, used by both the writer and the reader;
        /// renaming one stops previously saved files from matching it.
        /// </summary>
        static class XmlId
        {
            static public string VersionID = "version";

            /// <summary>
            /// Stored in the version attribute by mGetXmlElement; mSetFromXmlElement accepts only
            /// an exact match.
            /// </summary>
            static public string Version_01 = "YoteiSettings01";

            static public string ParamsName = "Settings";
            static public string save_to = "save_to";
            static public string saving_file_path = "saving_file_path";
            static public string saving_server_addr = "saving_server_addr";
            static public string saving_server_port_no = "saving_server_port_no";
            static public string auth_username = "auth_username";
            static public string auth_hash = "auth_hash";
            static public string default_no = "default_no";
            static public string is_show_log = "is_show_log";

            static public string WindowStatusName = "WindowStatus";
        }

        /// <summary>
        /// Port number that mInitialize assigns as the server port default.
        /// </summary>
        public const int iDEFAULT_SERVER_PORT = 7545;

        YoteiDataSaveTo ydstSaveTo;
        string strSavingFilePath;
        string strSavingServerAddress;
        int iSavingServerPortNo;
        string strAuthUserName;
        string strAuthHash;
        int iDefaultNo;
        bool bIsShowLog;

        /// <summary>
        /// Created by mInitialize when missing and replaced by a fresh copy in mCopy; mComfirmEqual
        /// and both XML methods call into it directly, so it needs to be non-null when they run.
        /// </summary>
        WindowStatus wsWindowStatus;

        /// <summary>
        /// The field is cleared first so that mInitialize takes its branch that creates a new
        /// WindowStatus, rather than resetting an existing one.
        /// </summary>
        public SettingParam()
        {
            wsWindowStatus = null;
            mInitialize();
        }

        /// <summary>
        /// Does not call mInitialize; every field comes from Object, and the window status stays
        /// null if Object has none.
        /// </summary>
        public SettingParam(SettingParam Object)
        {
            mCopy(Object);
        }

        /// <summary>
        /// Value fields are assigned directly, while the window status is rebuilt with
        /// WindowStatus's copy constructor, so the two settings objects do not share one instance.
        /// </summary>
        public void mCopy(SettingParam Object)
        {
            ydstSaveTo = Object.ydstSaveTo;
            strSavingFilePath = Object.strSavingFilePath;
            strSavingServerAddress = Object.strSavingServerAddress;
            iSavingServerPortNo = Object.iSavingServerPortNo;
            strAuthUserName = Object.strAuthUserName;
            strAuthHash = Object.strAuthHash;
            iDefaultNo = Object.iDefaultNo;
            bIsShowLog = Object.bIsShowLog;
            if (wsWindowStatus != null)
            {
                wsWindowStatus = null;
            }
            if(Object.wsWindowStatus!=null)
            {
                wsWindowStatus = new WindowStatus(Object.wsWindowStatus);
            }
        }

        /// <summary>
        /// Resets every field to its default: CSV file storage, empty strings, the default port, 1
        /// as the default number and logging on. An existing WindowStatus is reset in place, so a
        /// reference already obtained from mGetWindowSizeLocHdr stays attached to this object.
        /// </summary>
        public void mInitialize()
        {
            ydstSaveTo = YoteiDataSaveTo.CsvFile;
            strSavingFilePath = "";
            strSavingServerAddress = "";
            iSavingServerPortNo= iDEFAULT_SERVER_PORT;
            strAuthUserName = "";
            strAuthHash = "";
            iDefaultNo = 1;
            bIsShowLog = true;
            if(wsWindowStatus==null)
            {
                wsWindowStatus = new WindowStatus();
            }
            else
            {
                wsWindowStatus.mInitialize();
            }
        }

        /// <summary>
        /// Returns false at the first field that differs and compares the window status last,
        /// through its own mConfirmEqual; the strings are compared by value.
        /// </summary>
        public bool mComfirmEqual(SettingParam Object)
        {
            if (ydstSaveTo != Object.ydstSaveTo)
                return (false);
            if (strSavingFilePath != Object.strSavingFilePath)
                return (false);
            if (strSavingServerAddress != Object.strSavingServerAddress)
                return (false);
            if (iSavingServerPortNo != Object.iSavingServerPortNo)
                return (false);
            if (strAuthUserName != Object.strAuthUserName)
                return (false);
            if (strAuthHash != Object.strAuthHash)
                return (false);
            if (iDefaultNo != Object.iDefaultNo)
                return (false);
            if (bIsShowLog != Object.bIsShowLog)
                return (false);

            if (!wsWindowStatus.mConfirmEqual(Object.wsWindowStatus))
                return (false);

            return (true);
        }


        /// <summary>
        /// Each setter in this group stores its argument unchanged and returns 0.
        /// </summary>
        public int mSetSaveTo(YoteiDataSaveTo ydstInSaveTo)
        {
            ydstSaveTo = ydstInSaveTo;
            return (0);
        }
        public YoteiDataSaveTo mGetSaveTo()
        {
            return (ydstSaveTo);
        }

        public int mSetSavingFilePath(string strInSavingFilePath)
        {
            strSavingFilePath = strInSavingFilePath;
            return (0);
        }
        public string mGetSavingFilePath()
        {
            return (strSavingFilePath);
        }

        public int mSetSavingServerAddr(string strInSavingServerAddr)
        {
            strSavingServerAddress = strInSavingServerAddr;
            return (0);
        }
        public string mGetSavingServerAddr()
        {
            return (strSavingServerAddress);
        }

        public int mSetSavingServerPort(int iInSavingServerPortNo)
        {
            iSavingServerPortNo = iInSavingServerPortNo;
            return (0);
        }
        public int mGetSavingServerPort()
        {
            return (iSavingServerPortNo);
        }

        public int mSetAuthUsername(string strInAuthUserName)
        {
            strAuthUserName = strInAuthUserName;
            return (0);
        }
        public string mGetAuthUsername()
        {
            return (strAuthUserName);
        }

        public int mSetAuthHash(string strInAuthHash)
        {
            strAuthHash = strInAuthHash;
            return (0);
        }
        public string mGetAuthHash()
        {
            return (strAuthHash);
        }

        public int mSetDefaultNo(int iInDefaultNo)
        {
            iDefaultNo = iInDefaultNo;
            return (0);
        }
        public int mGetDefaultNo()
        {
            return (iDefaultNo);
        }

        public bool mGetLogStatus()
        {
            return (bIsShowLog);
        }
        public int mSetLogStatus(bool bInIsShowLog)
        {
            bIsShowLog = bInIsShowLog;

            return (0);
        }

        /// <summary>
        /// Returns the held instance itself, so any change the caller makes becomes part of these
        /// settings and is written out by mGetXmlElement.
        /// </summary>
        public WindowStatus mGetWindowSizeLocHdr()
        {
            return (wsWindowStatus);
        }


        /// <summary>
        /// OutElem must already belong to DocHdr. The version goes on OutElem itself and the values
        /// go on a new "Settings" child, with the save target stored as its integer enum value. The
        /// window status is written by WindowStatus into a second child. Any exception is logged
        /// and rethrown; otherwise the method returns 0.
        /// </summary>
        public int mGetXmlElement(XmlDocument DocHdr, XmlElement OutElem)
        {
            try
            {
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.VersionID, XmlId.Version_01);

                XmlElement Elem = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.ParamsName);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.save_to, (int)ydstSaveTo);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.saving_file_path, strSavingFilePath);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.saving_server_addr, strSavingServerAddress);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.saving_server_port_no, iSavingServerPortNo);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.auth_username, strAuthUserName);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.auth_hash, strAuthHash);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.default_no, iDefaultNo);
                XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.is_show_log, bIsShowLog);

                Elem = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.WindowStatusName);
                wsWindowStatus.mGetXmlElement(DocHdr, Elem);
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"SettingParam.mGetXmlElement Error -> {e.Message}");
                throw;
            }

            return (0);
        }

        /// <summary>
        /// Reads the shape written by mGetXmlElement. Child elements are matched by name in any
        /// order, and unknown ones are skipped.
        /// </summary>
        public int mSetFromXmlElement(XmlElement InElem)
        {
            try
            {
                string strVersion = "";
                strVersion = XMLRead.mGetXMLAttValue(InElem, XmlId.VersionID, strVersion);
                // On a version mismatch nothing is changed. The exception thrown below is also
                // logged by the outer catch and then rethrown with its type intact, so callers can
                // handle it separately from other errors.
                if (strVersion == XmlId.Version_01)
                {
                    // Resetting first means any attribute or child missing from the file leaves
                    // the default value, because each read passes the current field as its
                    // fallback.
                    mInitialize();
                    for (XmlElement Elem = XMLRead.mGetFirstChild(InElem); Elem != null; Elem = XMLRead.mGetNextSibling(Elem))
                    {
                        string strParamName = XMLRead.mGetXMLElementName(Elem);
                        if (strParamName == XmlId.ParamsName)
                        {
                            // The integer written by mGetXmlElement is cast back to
                            // YoteiDataSaveTo.
                            ydstSaveTo = (YoteiDataSaveTo)XMLRead.mGetXMLAttValue(Elem, XmlId.save_to, (int)ydstSaveTo);
                            strSavingFilePath = XMLRead.mGetXMLAttValue(Elem, XmlId.saving_file_path, strSavingFilePath);
                            strSavingServerAddress = XMLRead.mGetXMLAttValue(Elem, XmlId.saving_server_addr, strSavingServerAddress);
                            iSavingServerPortNo = XMLRead.mGetXMLAttValue(Elem, XmlId.saving_server_port_no, iSavingServerPortNo);
                            strAuthUserName = XMLRead.mGetXMLAttValue(Elem, XmlId.auth_username, strAuthUserName);
                            strAuthHash = XMLRead.mGetXMLAttValue(Elem, XmlId.auth_hash, strAuthHash);
                            iDefaultNo = XMLRead.mGetXMLAttValue(Elem, XmlId.default_no, iDefaultNo);
                            bIsShowLog = XMLRead.mGetXMLAttValue(Elem, XmlId.is_show_log, bIsShowLog);
                        }
                        else if (strParamName == XmlId.WindowStatusName)
                        {
                            wsWindowStatus.mSetFromXmlElement(Elem);
                        }
                    }
                }
                else
                {
                    Debug.mWriteComment(Debug.enSpace.Settings, "SettingParam.mGetXmlElement Version error.");
                    throw (new XmlDataVersionException("SettingParam : バージョンが異なります"));
                }
            }
            catch (Exception e)
            {
                Debug.mWriteComment(Debug.enSpace.Settings, $"SettingParam.mSetFromXmlElement XML Error. ->{e.Message}");
                throw;
            }
            return (0);
        }
    }
}
