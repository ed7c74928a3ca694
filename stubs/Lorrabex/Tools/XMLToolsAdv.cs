// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：XMLの読み書き
using System;
using System.Xml;

namespace Lorrabex.Tools.XMLToolsAdv
{
    public static class XMLWrite
    {
        public static void mAddAttribute(XmlDocument DocHdr, XmlElement Elem, string strName, string strValue)
        {
            XmlAttribute Att = DocHdr.CreateAttribute(strName);
            Att.Value = strValue ?? "";
            Elem.Attributes.Append(Att);
        }

        public static void mAddAttribute(XmlDocument DocHdr, XmlElement Elem, string strName, int iValue)
        {
            mAddAttribute(DocHdr, Elem, strName, iValue.ToString());
        }

        public static void mAddAttribute(XmlDocument DocHdr, XmlElement Elem, string strName, bool bValue)
        {
            mAddAttribute(DocHdr, Elem, strName, bValue.ToString());
        }

        public static XmlElement mAddChildElement(XmlDocument DocHdr, XmlElement ParentElem, string strName)
        {
            XmlElement Elem = DocHdr.CreateElement(strName);
            ParentElem.AppendChild(Elem);
            return Elem;
        }
    }

    public static class XMLRead
    {
        // 属性が無い場合は既定値を返す
        public static string mGetXMLAttValue(XmlElement Elem, string strName, string strDefault)
        {
            return Elem.HasAttribute(strName) ? Elem.GetAttribute(strName) : strDefault;
        }

        // 属性が無いか読み取れない場合は既定値を返す
        public static int mGetXMLAttValue(XmlElement Elem, string strName, int iDefault)
        {
            int iValue;
            return int.TryParse(mGetXMLAttValue(Elem, strName, ""), out iValue) ? iValue : iDefault;
        }

        // 属性が無いか読み取れない場合は既定値を返す
        public static bool mGetXMLAttValue(XmlElement Elem, string strName, bool bDefault)
        {
            bool bValue;
            return bool.TryParse(mGetXMLAttValue(Elem, strName, ""), out bValue) ? bValue : bDefault;
        }

        // 最初の子要素（無い場合はnull）
        public static XmlElement mGetFirstChild(XmlElement Elem)
        {
            return mGetElement(Elem.FirstChild);
        }

        // 次の兄弟要素（無い場合はnull）
        public static XmlElement mGetNextSibling(XmlElement Elem)
        {
            return mGetElement(Elem.NextSibling);
        }

        public static string mGetXMLElementName(XmlElement Elem)
        {
            return Elem.Name;
        }

        private static XmlElement mGetElement(XmlNode Node)
        {
            while (Node != null && !(Node is XmlElement))
            {
                Node = Node.NextSibling;
            }
            return (XmlElement)Node;
        }
    }

    // XMLデータのバージョンが異なる場合の例外
    public class XmlDataVersionException : Exception
    {
        public XmlDataVersionException(string strMessage) : base(strMessage)
        {
        }
    }
}
