/*
 * Tests the library's three list types, DataStructureNd, DataHdrStructure and DataStructure, using
 * small node classes compared by an integer Key. Each mWalk overload starts at mGetListHeadHdr and
 * follows mGetNext until null, collecting keys in list order so a test can compare order directly.
 * The tests cover sorted inserts, lookups, deletion and copying. They also cover sorted inserts
 * after a list was emptied or filled unsorted, descending order, and the CSV reader and writer in
 * TextDataRecordTools.
 */
using System.Collections.Generic;
using ExtServerLib.Tools;
using Xunit;

namespace Tests.ServerLib
{
    public class DataStructureNdTests
    {
        /// <summary>
        /// Node for DataStructureNd; ordering uses Key only, so Text shows which stored node a
        /// lookup copied back.
        /// </summary>
        private class Item : IDataNodeNd
        {
            public int Key;
            public string Text;
            /// <summary>
            /// Casts the other node to Item, so a list of these must hold Items only.
            /// </summary>
            public int mCompareIndex(IDataNodeNd CompareTo) { return Key.CompareTo(((Item)CompareTo).Key); }
            /// <summary>
            /// Copies both fields into this instance; mGetData relies on it, which is why
            /// found.Text becomes "t4" in the first test.
            /// </summary>
            public void mCopyData(IDataNodeNd Original) { Key = ((Item)Original).Key; Text = ((Item)Original).Text; }
            public object mCreateNewInstance() { return new Item(); }
            public object mCopyInstance() { return new Item { Key = Key, Text = Text }; }
        }

        /// <summary>
        /// Key-only node for DataHdrStructure, which needs no copy or instance members.
        /// </summary>
        private class HdrItem : IDataHdrNode
        {
            public int Key;
            public int mCompareIndex(IDataHdrNode CompareTo) { return Key.CompareTo(((HdrItem)CompareTo).Key); }
        }

        /// <summary>
        /// Node for DataStructure, which also requires Dispose; there is nothing to release here.
        /// </summary>
        private class ListItem : IDataNode
        {
            public int Key;
            public int mCompareIndex(IDataNode CompareTo) { return Key.CompareTo(((ListItem)CompareTo).Key); }
            public void mCopyData(IDataNode Original) { Key = ((ListItem)Original).Key; }
            public object mCreateNewInstance() { return new ListItem(); }
            public object mCopyInstance() { return new ListItem { Key = Key }; }
            public void Dispose() { }
        }

        private static List<int> mWalk(DataHdrStructure list)
        {
            var keys = new List<int>();
            DataHdrIndex hdr = null;
            list.mGetListHeadHdr(ref hdr);
            // mGetNext moves hdr to the following index and leaves it null after the tail, which
            // ends the loop.
            for (; hdr != null; hdr.mGetNext(ref hdr)) keys.Add(((HdrItem)hdr.Data).Key);
            return keys;
        }

        private static List<int> mWalk(DataStructure list)
        {
            var keys = new List<int>();
            DataIndex hdr = null;
            list.mGetListHeadHdr(ref hdr);
            for (; hdr != null; hdr.mGetNext(ref hdr)) keys.Add(((ListItem)hdr.Data).Key);
            return keys;
        }

        /// <summary>
        /// Same walk as the other two overloads, differing only in the index and node types.
        /// </summary>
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
                // Inserted in the order 5, 1, 4, 2, 3; the walk afterwards must read 1 to 5.
                list.mAddDataWithSort(new Item { Key = key, Text = "t" + key });
            }
            list.mSortAndOptimizeData();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, mWalk(list));

            var found = new Item();
            // The lookup matches on Key 4 and copies the stored node into found; the missing key 9
            // gives a nonzero result.
            Assert.Equal(0, list.mGetData(new Item { Key = 4 }, found));
            Assert.Equal("t4", found.Text);
            Assert.NotEqual(0, list.mGetData(new Item { Key = 9 }, new Item()));

            Assert.Equal(0, list.mDeleteData(new Item { Key = 3 }));
            Assert.Equal(new[] { 1, 2, 4, 5 }, mWalk(list));
            Assert.Equal(4, list.mGetDataNum());

            // The copy keeps its four keys after the original is emptied, so the two lists do not
            // share nodes.
            var copy = new DataStructureNd(list);
            list.mDeleteAllData();
            Assert.Equal(new[] { 1, 2, 4, 5 }, mWalk(copy));
        }

        [Fact]
        public void SortedInsert_AfterTheListWasEmptiedUnsorted_StartsAFreshTree()
        {
            var hdrs = new DataHdrStructure();
            IDataHdrNode picked = null;
            // Add 1 at the tail and pick it, leaving the list empty. A sorted insert of 6 is then
            // picked too, so the final sorted insert of 3 starts from an empty list and the walk
            // reads only [3].
            hdrs.mAddDataHdrToTail(new HdrItem { Key = 1 });
            hdrs.mPickTailDataHdr(ref picked);
            hdrs.mAddDataHdrWithSort(new HdrItem { Key = 6 });
            hdrs.mPickTailDataHdr(ref picked);
            hdrs.mAddDataHdrWithSort(new HdrItem { Key = 3 });
            Assert.Equal(new[] { 3 }, mWalk(hdrs));

            var nodes = new DataStructureNd();
            // Same sequence through deletes instead of picks; the walks are checked after all
            // three lists are built.
            nodes.mAddDataToTail(new Item { Key = 1 });
            nodes.mDeleteData(new Item { Key = 1 });
            nodes.mAddDataWithSort(new Item { Key = 6 });
            nodes.mDeleteData(new Item { Key = 6 });
            nodes.mAddDataWithSort(new Item { Key = 3 });

            var list = new DataStructure();
            list.mAddDataToTail(new ListItem { Key = 1 });
            list.mDeleteData(new ListItem { Key = 1 });
            list.mAddDataWithSort(new ListItem { Key = 6 });
            list.mDeleteData(new ListItem { Key = 6 });
            list.mAddDataWithSort(new ListItem { Key = 3 });
            Assert.Equal(new[] { 3 }, mWalk(nodes));
            Assert.Equal(new[] { 3 }, mWalk(list));
        }

        [Fact]
        public void TreeRebuiltFromEqualKeys_KeepsSortedInsertsInOrder()
        {
            var hdrs = new DataHdrStructure();
            var nodes = new DataStructureNd();
            var list = new DataStructure();
            var descending = new DataStructureNd();
            descending.mSetSortOrder(DataStructureNd.SortOrder.Descending);
            // Three equal keys go in at the tail, unsorted, in each of the four lists.
            for (int i = 0; i < 3; i++)
            {
                hdrs.mAddDataHdrToTail(new HdrItem { Key = 5 });
                nodes.mAddDataToTail(new Item { Key = 5 });
                list.mAddDataToTail(new ListItem { Key = 5 });
                descending.mAddDataToTail(new Item { Key = 5 });
            }
            // 未ソートのリストへのソート挿入でツリーが作り直される
            hdrs.mAddDataHdrWithSort(new HdrItem { Key = 3 });
            nodes.mAddDataWithSort(new Item { Key = 3 });
            list.mAddDataWithSort(new ListItem { Key = 3 });
            // In descending order 7 comes before the 5s, giving 7, 5, 5, 5, while the ascending
            // lists put 3 first.
            descending.mAddDataWithSort(new Item { Key = 7 });
            Assert.Equal(new[] { 3, 5, 5, 5 }, mWalk(hdrs));
            Assert.Equal(new[] { 3, 5, 5, 5 }, mWalk(nodes));
            Assert.Equal(new[] { 3, 5, 5, 5 }, mWalk(list));
            Assert.Equal(new[] { 7, 5, 5, 5 }, mWalk(descending));
        }

        [Fact]
        public void CsvText_RoundTrips_WithQuotesAndCommas()
        {
            // Three records: "1" and "a,b"; say "hi" written with doubled quotes; then "x" and
            // "y".
            string csv = "\"1\",\"a,b\"\r\n\"say \"\"hi\"\"\"\r\n\"x\",\"y\"";
            var records = new TextDataRecords();
            // mGetDataNode takes column then row, both from 1: (2,1) is the quoted "a,b" with its
            // comma kept, and (1,2) has its doubled quotes reduced to one.
            Assert.Equal(0, TextDataRecordTools.mGetTextDataRecordFromCSVText2(csv, records));
            Assert.Equal("a,b", records.mGetDataNode(2, 1));
            Assert.Equal("say \"hi\"", records.mGetDataNode(1, 2));

            // 最後の行が「,」で終わり改行がない
            var lastComma = new TextDataRecords();
            // A trailing comma with no line break still yields "x" at column 1, row 2.
            Assert.Equal(0, TextDataRecordTools.mGetTextDataRecordFromCSVText2("\"1\"\r\n\"x\",", lastComma));
            Assert.Equal("x", lastComma.mGetDataNode(1, 2));

            string written = null;
            // 2 and 3 match the widest record and the record count. The result equals the input,
            // so the one-field second record stays one field and the quotes are doubled again.
            Assert.Equal(0, TextDataRecordTools.mGetCSVTextFromTextDataRecord(records, 2, 3, ref written));
            Assert.Equal(csv, written);
        }
    }
}
