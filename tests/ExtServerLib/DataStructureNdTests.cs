using System.Collections.Generic;
using ExtServerLib.Tools;
using Xunit;

namespace Tests.ServerLib
{
    public class DataStructureNdTests
    {
        private class Item : IDataNodeNd
        {
            public int Key;
            public string Text;
            public int mCompareIndex(IDataNodeNd CompareTo) { return Key.CompareTo(((Item)CompareTo).Key); }
            public void mCopyData(IDataNodeNd Original) { Key = ((Item)Original).Key; Text = ((Item)Original).Text; }
            public object mCreateNewInstance() { return new Item(); }
            public object mCopyInstance() { return new Item { Key = Key, Text = Text }; }
        }

        private static List<int> mWalk(DataStructureNd list)
        {
            var keys = new List<int>();
            DataIndexNd hdr = null;
            list.mGetListHeadHdr(ref hdr);
            while (hdr != null)
            {
                keys.Add(((Item)hdr.Data).Key);
                hdr.mGetNext(ref hdr);
            }
            return keys;
        }

        [Fact]
        public void KeepsItemsInOrder_GetsCopiesAndDeletes()
        {
            var list = new DataStructureNd();
            foreach (int key in new[] { 5, 1, 4, 2, 3 })
            {
                list.mAddDataWithSort(new Item { Key = key, Text = "t" + key });
            }
            list.mSortAndOptimizeData();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, mWalk(list));

            var found = new Item();
            Assert.Equal(0, list.mGetData(new Item { Key = 4 }, found));
            Assert.Equal("t4", found.Text);
            Assert.NotEqual(0, list.mGetData(new Item { Key = 9 }, new Item()));

            Assert.Equal(0, list.mDeleteData(new Item { Key = 3 }));
            Assert.Equal(new[] { 1, 2, 4, 5 }, mWalk(list));
            Assert.Equal(4, list.mGetDataNum());

            var copy = new DataStructureNd(list);
            list.mDeleteAllData();
            Assert.Equal(new[] { 1, 2, 4, 5 }, mWalk(copy));
        }

        [Fact]
        public void CsvText_RoundTrips_WithQuotesAndCommas()
        {
            string csv = "\"1\",\"a,b\"\r\n\"say \"\"hi\"\"\"\r\n\"x\",\"y\"";
            var records = new TextDataRecords();
            Assert.Equal(0, TextDataRecordTools.mGetTextDataRecordFromCSVText2(csv, records));
            Assert.Equal("a,b", records.mGetDataNode(2, 1));
            Assert.Equal("say \"hi\"", records.mGetDataNode(1, 2));

            string written = null;
            Assert.Equal(0, TextDataRecordTools.mGetCSVTextFromTextDataRecord(records, 2, 3, ref written));
            Assert.Equal(csv, written);
        }
    }
}
