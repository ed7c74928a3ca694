/*
 * Round-trips YoteiData and WindowStatus through XML elements and checks the version guard. Each
 * test builds a fresh XmlDocument with a single root element. The object writes itself into that
 * root with mGetXmlElement, and a new instance reads it back with mSetFromXmlElement so the
 * getters can be compared. A root carrying an unknown version attribute must make both readers
 * throw XmlDataVersionException.
 */
using System.Windows.Forms;
using System.Xml;
using ActivitySchedule;
using ActivitySchedule.Yotei;
using Lorrabex.Tools.XMLToolsAdv;
using Xunit;

namespace Tests.YoteiCommon
{
    public class XmlStateTests
    {
        /// <summary>
        /// Creates an element named root and appends it as the document element; both writers fill
        /// it and both readers parse it.
        /// </summary>
        private static XmlElement mNewRoot(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("root");
            doc.AppendChild(root);
            return root;
        }

        [Fact]
        public void YoteiData_WrittenToXmlAndReadBack()
        {
            var yotei = new YoteiData();
            yotei.mSetNo(7);
            yotei.mSetNamae("山田");
            yotei.mSetNamaePlateSide(NamaePlateSide.SideB);
            yotei.mSetYotei("出張");
            yotei.mSetJikoku("15:00");
            // The note holds a comma and double quotes, which must come back unchanged.
            yotei.mSetBikou("大阪, \"本社\"");

            var doc = new XmlDocument();
            XmlElement root = mNewRoot(doc);
            Assert.Equal(0, yotei.mGetXmlElement(doc, root));

            var read = new YoteiData();
            // Reading from a new document parsed from OuterXml makes the values pass through
            // serialized text instead of the in-memory nodes.
            Assert.Equal(0, read.mSetFromXmlElement((XmlElement)new XmlDocument { InnerXml = doc.OuterXml }.DocumentElement));
            Assert.Equal(7, read.mGetNo());
            Assert.Equal("山田", read.mGetNamae());
            Assert.Equal(NamaePlateSide.SideB, read.mGetNamaePlateSide());
            Assert.Equal("出張", read.mGetYotei());
            Assert.Equal("15:00", read.mGetJikoku());
            Assert.Equal("大阪, \"本社\"", read.mGetBikou());
        }

        [Fact]
        public void WindowStatus_WrittenToXmlAndReadBack()
        {
            var status = new WindowStatus();
            status.mUpdateWindowLocSize(FormWindowState.Normal, 10, 20, 300, 400);
            // The maximized update passes zeros. The read-back expects the state to be Maximized
            // while the bounds stay 10, 20, 300, 400 from the normal update.
            status.mUpdateWindowLocSize(FormWindowState.Maximized, 0, 0, 0, 0);

            var doc = new XmlDocument();
            status.mGetXmlElement(doc, mNewRoot(doc));

            var read = new WindowStatus();
            read.mSetFromXmlElement(doc.DocumentElement);
            FormWindowState state = FormWindowState.Normal;
            int x = 0, y = 0, w = 0, h = 0;
            read.mGetWindowLocSize(ref state, ref x, ref y, ref w, ref h);
            Assert.Equal(FormWindowState.Maximized, state);
            Assert.Equal(new[] { 10, 20, 300, 400 }, new[] { x, y, w, h });
            // mConfirmEqual must also report the restored status as equal to the original.
            Assert.True(read.mConfirmEqual(status));
        }

        [Fact]
        public void UnknownVersion_RaisesXmlDataVersionException()
        {
            var doc = new XmlDocument();
            XmlElement root = mNewRoot(doc);
            // 99 is a version that both readers are expected to reject.
            root.SetAttribute("version", "99");
            Assert.Throws<XmlDataVersionException>(() => new YoteiData().mSetFromXmlElement(root));
            Assert.Throws<XmlDataVersionException>(() => new WindowStatus().mSetFromXmlElement(root));
        }
    }
}
