/*
 * Stores a window's placement for saving to XML. WindowLocationStatus keeps position and size and
 * writes them as four integer attributes. WindowStatus pairs it with a Normal or Maximize flag and
 * writes a version attribute plus WindowState and WindowPosition child elements. It reads them
 * back only when the version matches. mUpdateWindowLocSize records a form's current state, and
 * mGetWindowLocSize hands it back for restoring.
 */
using System;

using System.Windows.Forms;


using Lorrabex.Tools;
using ExtServerLib.Tools;
using Lorrabex.Tools.XMLToolsAdv;
using System.Xml;

// ウィンドウ位置(関数)コールバックデリゲート宣言
namespace ActivitySchedule
{
    // ウィンドウ位置(関数)コールバック
    public class WindowLocationDelegete
    {
        /// <summary>
        /// Callback type that receives a WindowLocationStatus.
        /// </summary>
        public delegate void deleCallbackWithWindowLocation(WindowLocationStatus WindowLocation);
    }
}

// 共通主処理
namespace ActivitySchedule
{
    // ウィンドウ位置・サイズ格納用クラス
    public class WindowLocationStatus : IWindowLocationStatus
    {
        private Int32 iPositionX;
        private Int32 iPositionY;
        private Int32 iWindowWidth;
        private Int32 iWindowHeight;

        // XmlID
        private static class XmlId
        {
            public const string ID_PX = "px";
            public const string ID_PY = "py";
            public const string ID_WW = "ww";
            public const string ID_WH = "wh";
        }

        public WindowLocationStatus()
        {
            mInitialize();
        }

        public WindowLocationStatus(WindowLocationStatus Object)
        {
            mCopy(Object);
        }

        public void mCopy(WindowLocationStatus Object)
        {
            iPositionX = Object.iPositionX;
            iPositionY = Object.iPositionY;
            iWindowWidth = Object.iWindowWidth;
            iWindowHeight = Object.iWindowHeight;
        }

        public void mInitialize()
        {
            iPositionX = 0;
            iPositionY = 0;
            // Defaults are position 0,0 and size 50 by 50; these are also the values an attribute
            // missing from XML falls back to.
            iWindowWidth = 50;
            iWindowHeight = 50;
        }

        // 比較
        public bool mConfirmEqual(WindowLocationStatus Object)
        {
            // Compares the four fields one by one and returns false on the first difference.
            if (iPositionX != Object.iPositionX) return false;
            if (iPositionY != Object.iPositionY) return false;
            if (iWindowWidth != Object.iWindowWidth) return false;
            if (iWindowHeight != Object.iWindowHeight) return false;


            return true;
        }

        // IWindowStastData実装用
        public virtual string mGetStatusID()
        {
            // Fixed identifier, the same for every instance.
            return "Lorrabex.WindowLocationStatus";
        }

        // IWindowStastData実装用
        public virtual int mSetLocation(int iX, int iY)
        {
            iPositionX = iX;
            iPositionY = iY;
            return 0;

        }

        // IWindowStastData実装用
        public virtual int mGetLocation(ref int iX, ref int iY)
        {
            iX = iPositionX;
            iY = iPositionY;
            return 0;
        }

        // IWindowStastData実装用
        public virtual int mSetWindowSize(int iWidth, int iHeight)
        {
            iWindowWidth = iWidth;
            iWindowHeight = iHeight;
            return 0;
        }

        // IWindowStastData実装用
        public virtual int mGetWindowSize(ref int iWidth, ref int iHeight)
        {
            iWidth = iWindowWidth;
            iHeight = iWindowHeight;
            return 0;
        }

        // XML有効化
        // Getにする際は、そとにXmlホルダーとつくってね?
        public int mGetXmlElement(XmlDocument DocHdr, XmlElement OutElem)
        {
            // Writes px, py, ww and wh as attributes on the element the caller created; any error
            // is logged and rethrown.
            try {
                // WindowState_LOC属性追加
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.ID_PX, iPositionX);
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.ID_PY, iPositionY);
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.ID_WW, iWindowWidth);
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.ID_WH, iWindowHeight);
            } catch (Exception e) {
                Debug.mWriteComment(Debug.enSpace.Error, "WindowLocationStatus.mGetXmlElement Error -> " + e.Message);
                throw;
            }

            return 0;
        }

        // XMLを解析し,構造体に挿入する
        public int mSetFromXmlElement(XmlElement InElem)
        {
            // Resetting first makes each read below use the just-reset field as its fallback. An
            // element lacking ww, for instance, yields a width of 50.
            mInitialize();      //ここで初期化する

            try {
                // 読み込み
                iPositionX = XMLRead.mGetXMLAttValue(InElem, XmlId.ID_PX, iPositionX);
                iPositionY = XMLRead.mGetXMLAttValue(InElem, XmlId.ID_PY, iPositionY);
                iWindowWidth = XMLRead.mGetXMLAttValue(InElem, XmlId.ID_WW, iWindowWidth);
                iWindowHeight = XMLRead.mGetXMLAttValue(InElem, XmlId.ID_WH, iWindowHeight);
            } catch (Exception e) {
                Debug.mWriteComment(Debug.enSpace.Error, "WindowLocationStatus.mSetFromXmlElement XML Error. ->" + e.Message);
                throw;
            }


            return 0;
        }

    }

    // ウィンドウステータス格納用クラス
    public class WindowStatus
    {
        /// <summary>
        /// Normal or Maximize; the bounds in wsWindowStatus are kept separately.
        /// </summary>
        private WindowLocationStatus_WindowState wssWindowSizeStatus;
        private WindowLocationStatus wsWindowStatus;

        // XmlID
        private static class XmlId
        {
            public const string VersionID = "version";
            /// <summary>
            /// Only elements carrying this version value are accepted by mSetFromXmlElement.
            /// </summary>
            public const string Version_01 = "wst01";

            public const String WindowState = "WindowState";
            public const String wst = "wst";

            public const String WindowPosition = "WindowPosition";
        }

        public WindowStatus()
        {
            // Set to null first, so mInitialize creates a fresh location object instead of
            // resetting one.
            wsWindowStatus = null;
            mInitialize();
        }

        public WindowStatus(WindowStatus Object)
        {
            wsWindowStatus = null;
            mCopy(Object);
        }

        public void mCopy(WindowStatus Object)
        {
            // The state flag is a value copy, while the location object is duplicated through its
            // copy constructor. A source with a null location leaves this one null.
            wssWindowSizeStatus = Object.wssWindowSizeStatus;

            if (wsWindowStatus != null) {
                wsWindowStatus = null;
            }
            if (Object.wsWindowStatus != null) {
                wsWindowStatus = new WindowLocationStatus(Object.wsWindowStatus);
            }
        }


        public void mInitialize()
        {
            wssWindowSizeStatus = WindowLocationStatus_WindowState.Normal;

            if (wsWindowStatus == null) {
                wsWindowStatus = new WindowLocationStatus();
            }else {
                wsWindowStatus.mInitialize();
            }

            // A fresh status reports location -1,-1 and size -1,-1, overriding the 50 by 50
            // defaults of WindowLocationStatus.
            wsWindowStatus.mSetLocation(-1, -1);
            wsWindowStatus.mSetWindowSize(-1, -1);
        }

        public bool mConfirmEqual(WindowStatus Object)
        {
            if (wssWindowSizeStatus != Object.wssWindowSizeStatus) return false;

            if (wsWindowStatus.mConfirmEqual(Object.wsWindowStatus) == false) return false;

            return true;
        }

        // 場所のみ更新
        public int mUpdateWindowLocSize(System.Windows.Forms.FormWindowState WindowState, int iPosX, int iPosY, int iWidth, int iHeight)
        {
            // Normal stores both the flag and the bounds. Maximized stores only the flag and keeps
            // the last normal bounds, and any other state, such as Minimized, changes nothing. For
            // example, Normal at 100,50 with size 800 by 600 followed by Maximized restores as
            // Maximized with those earlier bounds.
            if (WindowState == FormWindowState.Normal) {
                // 最大サイズ保存しない
                wssWindowSizeStatus = WindowLocationStatus_WindowState.Normal;
                wsWindowStatus.mSetLocation(iPosX, iPosY);
                wsWindowStatus.mSetWindowSize(iWidth, iHeight);

            } else if (WindowState == FormWindowState.Maximized) {
                // 最大サイズのみ保存
                wssWindowSizeStatus = WindowLocationStatus_WindowState.Maximize;
            }

            return 0;
        }

        public int mGetWindowLocSize(ref System.Windows.Forms.FormWindowState WindowState, ref int iPosX, ref int iPosY, ref int iWidth, ref int iHeight)
        {
            // Any stored value other than Maximize, including an unknown integer read from XML,
            // restores as Normal.
            switch (wssWindowSizeStatus) {
                case WindowLocationStatus_WindowState.Maximize:
                    WindowState = FormWindowState.Maximized;
                    break;
                default:
                case WindowLocationStatus_WindowState.Normal:
                    WindowState = FormWindowState.Normal;
                    break;
            }

            wsWindowStatus.mGetLocation(ref iPosX, ref iPosY);
            wsWindowStatus.mGetWindowSize(ref iWidth, ref iHeight);

            return 0;
        }

        // XML有効化
        // Getにする際は、そとにXmlホルダーとつくってね?
        public int mGetXmlElement(XmlDocument DocHdr, XmlElement OutElem)
        {
            // Version
            // WindowState_Status 内部変数保存
            try {
                // The version attribute goes on the caller's element, followed by the two child
                // elements.
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.VersionID, XmlId.Version_01);

                XmlElement wxeWindowState = null;
                wxeWindowState = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.WindowState);
                // The state is written as its integer value.
                XMLWrite.mAddAttribute(DocHdr, wxeWindowState, XmlId.wst, (Int32)wssWindowSizeStatus);

                // WindowState_Loc 内部変数保存
                wxeWindowState = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.WindowPosition);
                wsWindowStatus.mGetXmlElement(DocHdr, wxeWindowState);
            } catch (Exception e) {
                Debug.mWriteComment(Debug.enSpace.Error, "WindowStatus.mGetXmlElement Error -> " + e.Message);
                throw;
            }

            return 0;
        }

        // XMLを解析し,構造体に挿入する
        public int mSetFromXmlElement(XmlElement InElem)
        {
            try {
                //Version解析
                String strVersion = "";
                // Read with an empty fallback. Any value other than wst01 throws
                // XmlDataVersionException, which the catch block logs again and rethrows.
                strVersion = XMLRead.mGetXMLAttValue(InElem, XmlId.VersionID, strVersion);

                if (strVersion == XmlId.Version_01) {
                    // Reset before the children are read, so an absent child keeps the defaults;
                    // children with other names are ignored.
                    mInitialize();      //ここで初期化する

                    // 下位要素
                    for (XmlElement cxe = XMLRead.mGetFirstChild(InElem); cxe != null; cxe = XMLRead.mGetNextSibling(cxe)) {
                        // 名前を確認
                        String strXMLElementName = XMLRead.mGetXMLElementName(cxe);

                        if (strXMLElementName == XmlId.WindowState) {
                            // Any integer is cast as is; one outside the enum later restores as
                            // Normal in mGetWindowLocSize.
                            wssWindowSizeStatus = (WindowLocationStatus_WindowState)XMLRead.mGetXMLAttValue(cxe, XmlId.wst, (Int32)wssWindowSizeStatus);

                        } else if (strXMLElementName == XmlId.WindowPosition) {
                            // The location object resets itself to 0,0 and 50 by 50 before
                            // reading, so a WindowPosition element with no attributes replaces the
                            // -1 values with those.
                            wsWindowStatus.mSetFromXmlElement(cxe);

                        }
                    }
                } else {
                    Debug.mWriteComment(Debug.enSpace.Error, "WindowStatus.mGetXmlElement Version error.");
                    throw new Lorrabex.Tools.XMLToolsAdv.XmlDataVersionException("WindowStatus : バージョンが異なります");
                }
            } catch (Exception e) {
                Debug.mWriteComment(Debug.enSpace.Error, "WindowStatus.mSetFromXmlElement XML Error. ->" + e.Message);
                throw;
            }


            return 0;
        }

    }

}
