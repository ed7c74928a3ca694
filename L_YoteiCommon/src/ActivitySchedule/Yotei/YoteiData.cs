/*
 * Holds one schedule entry (number, name, plate side, schedule text, time text and remark) and
 * moves it to and from XML. mGetXmlElement stamps a version attribute on the caller's element and
 * adds one child element carrying every field as an attribute. mSetFromXmlElement checks that
 * version, resets the fields, then reads them back from each child element with the matching name.
 * mCopy and the copy constructor duplicate an entry, and mComfirmEqual compares every field.
 */
using System;

using ActivitySchedule;

using Lorrabex.Tools;
using ExtServerLib.Tools;
using Lorrabex.Tools.XMLToolsAdv;

namespace ActivitySchedule.Yotei
{
    // 予定格納クラス
    public class YoteiData
    {
        // XmlID
        private static class XmlId
        {
            /// <summary>
            /// The reader accepts only this version value and throws for any other, so data stamped
            /// with a different version string will not load here.
            /// </summary>
            public const string VersionID = "version";
            public const string Version_01 = "01";

            /// <summary>
            /// Name of the child element that carries the field attributes; the reader ignores
            /// children with any other name.
            /// </summary>
            public const String ParamsName = "YoteiData";
            public const String no = "no";                // no
            public const String namae = "namae";                        // 名前
            public const String namae_side = "namae_side";              // 名前プレート断面
            public const String yotei = "yotei";                  // 予定
            public const String jikoku = "jikoku";      // 時刻
            public const String bikou = "bikou";
        }

        private int iNo;                                    // 番号
        private String strNamae;                            // 名前
        /// <summary>
        /// Saved to XML as its integer value, so the enum's numbering must stay stable for saved
        /// data to read back as the same side.
        /// </summary>
        private NamaePlateSide npsNamaePlateSide;           // 名前プレート断面
        private String strYotei;                            // 予定
        private String strJikoku;                           // 時刻
        private String strBikou;                            // 備考


        //
        // クラスメンバくん
        //
        public YoteiData()
        {
            // Strings start as "" rather than null, so the getters on a new object never return
            // null unless a setter stores one.
            mInitialize();
        }

        public YoteiData(YoteiData Object)
        {
            // Reads the argument's fields directly, so a null argument throws
            // NullReferenceException.
            mCopy(Object);
        }

        // 
        // メンバメソッド
        //

        // メンバ初期化
        public void mInitialize()
        {
            iNo = 0;                                                        // 番号
            strNamae = "";                                                  // 名前
            npsNamaePlateSide = NamaePlateSide.SideA;                       // 名前プレート断面
            strYotei = "";                                                  // 予定
            strJikoku = "";                                                 // 時刻
            strBikou = "";                                                  // 備考
        }

        // データコピー
        public void mCopy(YoteiData Object)
        {
            // Strings are immutable, so sharing the references still leaves the two objects
            // independent: a later setter on either one does not change the other.
            iNo = Object.iNo;                                                 // 番号
            strNamae = Object.strNamae;                                     // 名前
            npsNamaePlateSide = Object.npsNamaePlateSide;                   // 名前プレート断面
            strYotei = Object.strYotei;                                     // 予定
            strJikoku = Object.strJikoku;                                   // 時刻
            strBikou = Object.strBikou;                                     // 備考 
        }

        // 一致確認
        public bool mComfirmEqual(YoteiData Object)
        {
            // Checks every field, with string comparison by value, so "" and null count as
            // different. For example, two entries that differ only in remark pass five checks and
            // return false at the last one.
            if (iNo != Object.iNo) return false;
            if (strNamae != Object.strNamae) return false;
            if (npsNamaePlateSide != Object.npsNamaePlateSide) return false;
            if (strYotei != Object.strYotei) return false;
            if (strJikoku != Object.strJikoku) return false;
            if (strBikou != Object.strBikou) return false;

            return true;
        }

        //==============//
        // 個別データ : //
        //==============//
        #region _個別アクセッサ

        // Write 番号
        public int mSetNo(int iInNo)
        {
            // Like every setter here, this stores the value unchecked (negative numbers and null
            // strings included) and always returns 0.
            iNo = iInNo;
            return 0;
        }

        // Read 番号
        public int mGetNo()
        {
            return iNo;
        }

        // Write 名前
        public int mSetNamae(String strInNamae)
        {
            strNamae = strInNamae;
            return 0;
        }

        // Read 名前
        public String mGetNamae()
        {
            return strNamae;
        }

        // Write 名前プレート断面
        public int mSetNamaePlateSide(NamaePlateSide npsInNamaePlateSide)
        {
            npsNamaePlateSide = npsInNamaePlateSide;
            return 0;
        }

        // Read 名前プレート断面
        public NamaePlateSide mGetNamaePlateSide()
        {
            return npsNamaePlateSide;
        }

        // Write 予定
        public int mSetYotei(String strInYotei)
        {
            strYotei = strInYotei;
            return 0;
        }

        // Read 予定
        public String mGetYotei()
        {
            return strYotei;
        }

        // Write 時刻
        public int mSetJikoku(String strInJikoku)
        {
            strJikoku = strInJikoku;
            return 0;
        }

        // Read 時刻
        public String mGetJikoku()
        {
            return strJikoku;
        }

        // Write 備考
        public int mSetBikou(String strInBikou)
        {
            strBikou = strInBikou;
            return 0;
        }

        // Read 備考
        public String mGetBikou()
        {
            return strBikou;
        }

        #endregion


        // XMLを生成する
        public int mGetXmlElement(System.Xml.XmlDocument DocHdr, System.Xml.XmlElement OutElem)
        {
            try {
                // バージョン
                XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.VersionID, XmlId.Version_01);

                // 予定書き込み
                System.Xml.XmlElement wxe = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.ParamsName);
                // The fields go on the new child element, while OutElem only gets the version.
                // Each call adds another child, so writing twice into one element leaves two
                // YoteiData children.
                XMLWrite.mAddAttribute(DocHdr, wxe, XmlId.no, iNo);
                XMLWrite.mAddAttribute(DocHdr, wxe, XmlId.namae, strNamae);
                // Written as the enum's integer value; the reader casts the integer back.
                XMLWrite.mAddAttribute(DocHdr, wxe, XmlId.namae_side, (int)npsNamaePlateSide);
                XMLWrite.mAddAttribute(DocHdr, wxe, XmlId.yotei, strYotei);
                XMLWrite.mAddAttribute(DocHdr, wxe, XmlId.jikoku, strJikoku);
                XMLWrite.mAddAttribute(DocHdr, wxe, XmlId.bikou, strBikou);
            } catch (Exception e) {
                Debug.mWriteComment(Debug.enSpace.Error, "ActivitySchedule.Yotei.mGetXmlElement Error -> " + e.Message);
                // A bare throw rethrows the exception with its original type and stack after
                // logging, so callers still see the failure.
                throw;
            }

            // Only success returns, and every failure throws, so the result carries no error code.
            return 0;

        }

        // XMLを解析し予定に挿入する
        public int mSetFromXmlElement(System.Xml.XmlElement InElem)
        {
            try {
                //Version解析
                String strVersion = "";
                // Any value other than "01", including a missing attribute, leads to the else
                // branch and an exception.
                strVersion = XMLRead.mGetXMLAttValue(InElem, XmlId.VersionID, strVersion);

                if (strVersion == XmlId.Version_01) {
                    // The reset runs only after the version check passes, so a version mismatch
                    // leaves the previous values intact. Each read below passes the field's
                    // current value as its fallback argument.
                    mInitialize();      //ここで初期化する

                    // 下位要素
                    for (System.Xml.XmlElement cxe = XMLRead.mGetFirstChild(InElem); cxe != null; cxe = XMLRead.mGetNextSibling(cxe)) {

                        // Every child is visited. When there are several YoteiData children, the
                        // last one's reads run last.
                        String strXMLElementName = XMLRead.mGetXMLElementName(cxe);

                        // 予定 読み込み
                        if (strXMLElementName == XmlId.ParamsName) {
                            // 読み込み
                            iNo = XMLRead.mGetXMLAttValue(cxe, XmlId.no, iNo);
                            strNamae = XMLRead.mGetXMLAttValue(cxe, XmlId.namae, strNamae);
                            // The cast does no range check, so an integer outside the enum's
                            // members gives an undefined enum value rather than an error.
                            npsNamaePlateSide = (NamaePlateSide)XMLRead.mGetXMLAttValue(cxe, XmlId.namae_side, (int)npsNamaePlateSide);
                            strYotei = XMLRead.mGetXMLAttValue(cxe, XmlId.yotei, strYotei);
                            strJikoku = XMLRead.mGetXMLAttValue(cxe, XmlId.jikoku, strJikoku);
                            strBikou = XMLRead.mGetXMLAttValue(cxe, XmlId.bikou, strBikou);
                        }
                    }
                } else {
                    Debug.mWriteComment(Debug.enSpace.Error, "ActivitySchedule.Yotei.mGetXmlElement Version error.");
                    // Thrown inside the try, so the catch below logs this failure a second time
                    // before rethrowing it.
                    throw new Lorrabex.Tools.XMLToolsAdv.XmlDataVersionException("ActivitySchedule.Yotei : バージョンが異なります");
                }


            } catch (Exception e) {
                // The rethrow keeps the exception type, so callers can tell
                // XmlDataVersionException apart from other read errors.
                Debug.mWriteComment(Debug.enSpace.Error, "ActivitySchedule.Yotei.mSetFromXmlElement XML Error. ->" + e.Message);
                throw;
            }


            return 0;
        }

    }

}
