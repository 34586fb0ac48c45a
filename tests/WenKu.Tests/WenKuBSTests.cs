/*
 * Runs WenKuBS's calls against the server that the shared SqlServer collection fixture starts, and
 * checks the rows, counts and keys that come back. xUnit builds a new WenKuBSTests for each test,
 * so the constructor first empties the WenKu table, and each test then adds its own rows through
 * WenKuDAO and keeps the WIDs they get. Results are read back as arrays of WID, so every
 * expectation is written in terms of those kept ids, by index or by value.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using Xunit;

using WenKu.BLL;
using WenKu.DAL;
using WenKu.Model;

namespace WenKu.Tests
{
    /// <summary>
    /// a DAL caller's own DAO, for the insert that hands back the new key
    /// </summary>
    class WenKuDAO : DAOBaseClass<WenKu_Data>
    {
        public WenKuDAO() : base("WenKu") { }

        public int AddWenKuDataGetID(WenKu_Data dto)
        {
            // The tests expect this call, made with true, to return the WID the table gave the new
            // row; AddWenKuData, by contrast, is expected to return 1.
            return this.InsertTableData(dto, true);
        }
    }

    /// <summary>
    /// each public call of WenKuBS, on an emptied WenKu table
    /// </summary>
    [Collection("SqlServer")]
    public class WenKuBSTests
    {
        readonly WenKuBS bs = new WenKuBS();

        public WenKuBSTests()
        {
            // The condition 1>0 holds for every row, so each test starts from an empty table and
            // its counts depend only on the rows it adds itself.
            bs.DeleteWenKu("1>0");
        }

        static WenKu_Data Doc(string name)
        {
            // WID 0 is passed because the database assigns the key; both paths end in the name, so
            // the name alone tells which row an assertion expects.
            return new WenKu_Data(0, name, "/upload/2014/12/12/" + name, "/files/2014/12/12/" + name);
        }

        /// <summary>adds the documents and gives their new WIDs, in order</summary>
        static int[] Add(params string[] names)
        {
            return names.Select(name => new WenKuDAO().AddWenKuDataGetID(Doc(name))).ToArray();
        }

        static int[] WIDs(DataSet ds)
        {
            // Takes the WID of each row of the first table in the order the server sent them, so
            // callers can compare the order exactly.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(row => (int)row["WID"]).ToArray();
        }

        int[] AllWIDs()
        {
            // No conditions, topNum -1 and no order: every row is expected back, with no limit on
            // the count.
            return WIDs(bs.ListWenKuData((List<SearchData>)null, -1, null));
        }

        [Fact]
        public void AddWenKuData_StoresTheWholeRowUnderANewWID()
        {
            // The name holds Chinese characters and full-width brackets, so the assertions below
            // also check that the text comes back unchanged.
            Assert.Equal(1, bs.AddWenKuData(Doc("数据库系统原理（第四版）.pdf")));

            DataRow row = bs.ListWenKuData((List<SearchData>)null, -1, null).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.True((int)row["WID"] > 0);
            Assert.Equal("数据库系统原理（第四版）.pdf", row["WName"]);
            Assert.Equal("/upload/2014/12/12/数据库系统原理（第四版）.pdf", row["WUploadPath"]);
            Assert.Equal("/files/2014/12/12/数据库系统原理（第四版）.pdf", row["WSavePath"]);
        }

        [Fact]
        public void InsertTableData_WithAutoKey_ReturnsTheNewWID()
        {
            int first = new WenKuDAO().AddWenKuDataGetID(Doc("一.pdf"));
            int second = new WenKuDAO().AddWenKuDataGetID(Doc("二.pdf"));

            Assert.True(second > first);
            // Without any order the two rows are expected in the order they were inserted.
            Assert.Equal(new[] { first, second }, AllWIDs());
            Assert.Equal("二.pdf", bs.GetWenKuDataByID(second).WName);
        }

        [Fact]
        public void EditWenKuData_ChangesTheRowOfItsWID()
        {
            int[] ids = Add("旧.doc", "别的.doc");

            Assert.Equal(1, bs.EditWenKuData(new WenKu_Data(ids[0], "新.doc", "/upload/2014/12/13/新.doc", "/files/2014/12/13/新.doc")));

            WenKu_Data edited = bs.GetWenKuDataByID(ids[0]);
            Assert.Equal("新.doc", edited.WName);
            Assert.Equal("/upload/2014/12/13/新.doc", edited.WUploadPath);
            Assert.Equal("/files/2014/12/13/新.doc", edited.WSavePath);
            Assert.Equal("别的.doc", bs.GetWenKuDataByID(ids[1]).WName);
        }

        [Fact]
        public void DeleteWenKuByID_RemovesThatRowOnly()
        {
            int[] ids = Add("a.pdf", "b.pdf");

            Assert.Equal(1, bs.DeleteWenKuByID(ids[0]));

            Assert.Equal(new[] { ids[1] }, AllWIDs());
        }

        [Fact]
        public void DeleteWenKu_RemovesTheMatchingRowsOnly()
        {
            int[] ids = Add("报告一.doc", "报告二.doc", "论文.pdf", "笔记.txt");

            // Like matches a part of the name, so 报告 hits the first two rows; the next call passes
            // a raw condition text instead of a list.
            Assert.Equal(2, bs.DeleteWenKu(new List<SearchData> { new SearchData("WName", "报告", SearchType.Like) }));
            Assert.Equal(1, bs.DeleteWenKu("WID=" + ids[3]));
            // several conditions, whose text is longer than 200 characters
            WenKu_Data exam = Doc("2014年下半年全国计算机等级考试二级C语言程序设计真题及答案解析.doc");
            Add(exam.WName);
            Assert.Equal(1, bs.DeleteWenKu(new List<SearchData> { new SearchData("WName", exam.WName, SearchType.Equal),
                new SearchData("WUploadPath", exam.WUploadPath, SearchType.Equal), new SearchData("WSavePath", exam.WSavePath, SearchType.Equal) }));

            Assert.Equal(new[] { ids[2] }, AllWIDs());
        }

        [Fact]
        public void GetWenKuDataByID_FillsTheDocument_OrGivesAnEmptyOne()
        {
            int id = Add("软件工程.ppt")[0];

            WenKu_Data dto = bs.GetWenKuDataByID(id);
            Assert.Equal(id, dto.WID);
            Assert.Equal("软件工程.ppt", dto.WName);
            Assert.Equal("/upload/2014/12/12/软件工程.ppt", dto.WUploadPath);
            Assert.Equal("/files/2014/12/12/软件工程.ppt", dto.WSavePath);

            // The table holds only the row just added, so id + 1 matches nothing, and a document
            // with WID 0 is expected rather than null or an exception.
            Assert.Equal(0, bs.GetWenKuDataByID(id + 1).WID);
        }

        [Fact]
        public void ListWenKuData_GivesTheMatchingRows_InOrder_AtMostTopNum()
        {
            int[] ids = Add("a.pdf", "b.doc", "c.pdf", "d.pdf");
            SearchData pdf = new SearchData("WName", ".pdf", SearchType.Like);

            // Like .pdf matches a, c and d; ordered by WID DESC and cut to two rows, this gives d,
            // then c.
            Assert.Equal(new[] { ids[3], ids[2] }, WIDs(bs.ListWenKuData(pdf, 2, new OrderByData("WID", OrderByType.DESC))));
            // topNum -1 means no limit, so all three .pdf rows come back, in name order.
            Assert.Equal(new[] { ids[0], ids[2], ids[3] }, WIDs(bs.ListWenKuData(new List<SearchData> { pdf }, -1,
                new List<OrderByData> { new OrderByData("WName", OrderByType.ASC) })));
            Assert.Equal(new[] { ids[1] }, WIDs(bs.ListWenKuData("WName = 'b.doc'", 10, "WID DESC")));
        }

        [Theory]
        [InlineData(SearchType.Equal, "WName", "报告.pdf", new[] { 2 })]
        [InlineData(SearchType.NotEqual, "WName", "报告.pdf", new[] { 0, 1 })]
        [InlineData(SearchType.In, "WID", "{0},{2}", new[] { 0, 2 })]
        [InlineData(SearchType.NotIn, "WID", "{0},{2}", new[] { 1 })]
        [InlineData(SearchType.In, "WName", "文档一.pdf,报告.pdf", new[] { 0, 2 })]
        [InlineData(SearchType.Larger, "WID", "{1}", new[] { 2 })]
        [InlineData(SearchType.LargerOrEqual, "WID", "{1}", new[] { 1, 2 })]
        [InlineData(SearchType.Smaller, "WID", "{1}", new[] { 0 })]
        [InlineData(SearchType.SmallerOrEqual, "WID", "{1}", new[] { 0, 1 })]
        [InlineData(SearchType.Like, "WName", "文档", new[] { 0, 1 })]
        [InlineData(SearchType.NotLike, "WName", "文档", new[] { 2 })]
        public void ListWenKuData_EachSearchType_GivesExactlyTheMatchingRows(SearchType searchType, string fieldName, string value, int[] expected)
        {
            int[] ids = Add("文档一.pdf", "文档二.doc", "报告.pdf");
            // The placeholders take the new WIDs by index: with ids 7, 8 and 9, {0},{2} becomes
            // 7,9 and {1} becomes 8; expected holds indices that are turned into WIDs the same
            // way.
            string fieldValue = string.Format(value, ids.Cast<object>().ToArray());

            // Ordering by WID lets the result be compared with expected element by element.
            DataSet ds = bs.ListWenKuData(new List<SearchData> { new SearchData(fieldName, fieldValue, searchType) }, -1,
                new List<OrderByData> { new OrderByData("WID", OrderByType.ASC) });

            Assert.Equal(expected.Select(i => ids[i]).ToArray(), WIDs(ds));
        }

        [Fact]
        public void ListWenKuData_OR_JoinsTheConditionsOnEitherSide()
        {
            int[] ids = Add("文档一.pdf", "文档二.doc", "报告.pdf");
            // The OR entry carries no column and no value; the test expects it to join the
            // conditions before and after it with OR instead of AND, so rows 0 and 2 both match.
            List<SearchData> conditions = new List<SearchData> {
                new SearchData("WName", "文档一", SearchType.Like),
                new SearchData(null, null, SearchType.OR),
                new SearchData("WName", "报告", SearchType.Like)
            };

            Assert.Equal(new[] { ids[0], ids[2] }, WIDs(bs.ListWenKuData(conditions, -1, new List<OrderByData> { new OrderByData("WID", OrderByType.ASC) })));
        }

        [Fact]
        public void ListWenKuData_HarmlessMistakes_AreHandled()
        {
            int[] ids = Add("O'Reilly.pdf", "other.pdf");

            // No order is given, so the WIDs are sorted before comparing; an empty list and null
            // are both expected to mean no condition at all.
            Assert.Equal(ids, WIDs(bs.ListWenKuData(new List<SearchData>(), -1, null)).OrderBy(id => id));
            Assert.Equal(ids, WIDs(bs.ListWenKuData((List<SearchData>)null, -1, null)).OrderBy(id => id));
            // A null entry in the list is expected to be skipped, and the apostrophe in the value
            // to be handled so that the name matches exactly.
            Assert.Equal(new[] { ids[0] }, WIDs(bs.ListWenKuData(new List<SearchData> { null, new SearchData("WName", "O'Reilly.pdf", SearchType.Equal) }, -1, null)));
        }

        [Fact]
        public void ListWenKuDataByPage_GivesThePageAndTheCounts()
        {
            int[] ids = Add("1.pdf", "2.doc", "3.pdf", "4.pdf", "5.pdf", "6.pdf");
            int pageCount, recordCount;

            // Five names end in .pdf; by WID DESC they are ids[5], ids[4], ids[3], ids[2], ids[0],
            // so page 2 of size 2 holds ids[3] and ids[2], and pageCount is (5 + 2 - 1) / 2 = 3.
            DataSet page = bs.ListWenKuDataByPage(2, 2, out pageCount, out recordCount,
                new List<SearchData> { new SearchData("WName", ".pdf", SearchType.Like) }, new List<OrderByData> { new OrderByData("WID", OrderByType.DESC) });

            Assert.Equal(new[] { ids[3], ids[2] }, WIDs(page));
            Assert.Equal(3, pageCount);
            Assert.Equal(5, recordCount);
        }

        [Fact]
        public void ListDataByPage_LastPageHoldsTheRest()
        {
            int[] ids = Add("1.pdf", "2.pdf", "3.pdf", "4.pdf", "5.pdf");
            int pageCount, recordCount;

            // With page size 2 and page 3 only the fifth row is left; page size 3 with page 2
            // would give two rows, so the expected single row shows that the page size comes
            // first.
            DataSet page = bs.ListDataByPage(2, 3, out pageCount, out recordCount);

            Assert.Equal(new[] { ids[4] }, WIDs(page));
            Assert.Equal(3, pageCount);
            Assert.Equal(5, recordCount);
        }

        [Fact]
        public void RefusedCall_IsLoggedBySysError_AndThrown()
        {
            // An unknown column makes the server refuse the call; the test expects the
            // SqlException to reach the caller, with its message kept in SysError.ErrMsg and
            // written to the log file read below.
            SqlException e = Assert.Throws<SqlException>(() =>
                bs.ListWenKuData(new List<SearchData> { new SearchData("NoSuchColumn", "1", SearchType.Equal) }, -1, null));

            Assert.Contains("NoSuchColumn", e.Message);
            Assert.Equal(e.Message, SysError.ErrMsg);
            Assert.Contains(e.Message, File.ReadAllText(@"c:\SqlErrorLog.txt"));
        }
    }
}
