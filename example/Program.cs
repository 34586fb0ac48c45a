/*
 * Runs the document calls in order against one database: it adds three rows (the third through its
 * own DAO, to get the new key), lists them by conditions and order, then gets, edits, pages and
 * deletes. The key from the third insert carries through the get, the edit and the delete, so
 * those steps depend on the insert succeeding. One deliberately bad column shows a SqlException
 * reaching Main. SqlHelper.Execute writes such an exception with SysError.Log before rethrowing
 * it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

using WenKu.BLL;
using WenKu.DAL;
using WenKu.Model;

namespace WenKu.Example
{
    /// <summary>
    /// a DAL caller's own DAO, that adds a document and gets its new key back
    /// </summary>
    class WenKuDAO : DAOBaseClass<WenKu_Data>
    {
        public WenKuDAO() : base("WenKu") { }

        public int AddWenKuDataGetID(WenKu_Data dto)
        {
            // Passes true and returns the int as is; Main prints it as the new WID.
            return this.InsertTableData(dto, true);
        }
    }

    /// <summary>
    /// a front end's calls through WenKuBS, on the database that App.config names
    /// </summary>
    class Program
    {
        static void Main()
        {
            WenKuBS bs = new WenKuBS();
            Console.WriteLine("AddWenKuData: " + bs.AddWenKuData(new WenKu_Data(0, "数据库原理.pdf", "/upload/2014/12/12/数据库原理.pdf", "/files/2014/12/12/0001.pdf")));
            // The apostrophe in this name is used again below as an Equal search value.
            Console.WriteLine("AddWenKuData: " + bs.AddWenKuData(new WenKu_Data(0, "O'Reilly C# Notes.doc", "/upload/2014/12/12/csharp-notes.doc", "/files/2014/12/12/0002.doc")));
            int id = new WenKuDAO().AddWenKuDataGetID(new WenKu_Data(0, "软件工程.ppt", "/upload/2014/12/12/软件工程.ppt", "/files/2014/12/12/0003.ppt"));
            Console.WriteLine("InsertTableData(dto, true): new WID " + id);

            // The middle entry has no column or value; only its SearchType.OR sits between the two
            // Like conditions.
            List<SearchData> pdfOrPpt = new List<SearchData> {
                new SearchData("WName", ".pdf", SearchType.Like),
                new SearchData(null, null, SearchType.OR),
                new SearchData("WName", ".ppt", SearchType.Like)
            };
            List<OrderByData> newestFirst = new List<OrderByData> { new OrderByData("WID", OrderByType.DESC) };
            Print("ListWenKuData(WName Like .pdf OR .ppt, all, WID DESC)", bs.ListWenKuData(pdfOrPpt, -1, newestFirst));
            // The list starts with a null entry, the count is 1 and no order list is given.
            Print("ListWenKuData(null entry, WName = O'Reilly C# Notes.doc, top 1, no order list)",
                bs.ListWenKuData(new List<SearchData> { null, new SearchData("WName", "O'Reilly C# Notes.doc", SearchType.Equal) }, 1, null));

            WenKu_Data dto = bs.GetWenKuDataByID(id);
            Console.WriteLine("GetWenKuDataByID(" + id + "): " + dto.WID + " | " + dto.WName + " | " + dto.WUploadPath + " | " + dto.WSavePath);
            dto.WName = "软件工程（第二版）.ppt";
            Console.WriteLine("EditWenKuData: " + bs.EditWenKuData(dto) + "; now " + bs.GetWenKuDataByID(id).WName);

            int pageCount, recordCount;
            for (int pageIndex = 1; pageIndex <= 2; pageIndex++)
            {
                // The count and page index go in; the page count and record count come back
                // through the out arguments.
                DataSet page = bs.ListDataByPage(2, pageIndex, out pageCount, out recordCount);
                Print("ListDataByPage(2, " + pageIndex + "): page count " + pageCount + ", record count " + recordCount, page);
            }
            DataSet found = bs.ListWenKuDataByPage(1, 1, out pageCount, out recordCount, pdfOrPpt, newestFirst);
            Print("ListWenKuDataByPage(1, 1, WName Like .pdf OR .ppt, WID DESC): page count " + pageCount + ", record count " + recordCount, found);

            // The print reads WID from the result, so it needs GetWenKuDataByID to return an
            // object, not null, for a deleted key.
            Console.WriteLine("DeleteWenKuByID(" + id + "): " + bs.DeleteWenKuByID(id) + "; then GetWenKuDataByID gives WID " + bs.GetWenKuDataByID(id).WID);
            try
            {
                bs.ListWenKuData(new List<SearchData> { new SearchData("NoSuchColumn", "1", SearchType.Equal) }, -1, null);
            }
            catch (SqlException)
            {
                Console.WriteLine("SqlException, logged by SysError: " + SysError.ErrMsg);
            }
            Console.WriteLine("DeleteWenKu(WName Like .doc): " + bs.DeleteWenKu(new List<SearchData> { new SearchData("WName", ".doc", SearchType.Like) }));
            // The condition is passed as raw text, and 1>0 is true for every row.
            Console.WriteLine("DeleteWenKu(\"1>0\"): " + bs.DeleteWenKu("1>0"));
            // The cast gives the null a type, which picks the List<SearchData> overload.
            Print("ListWenKuData(no conditions)", bs.ListWenKuData((List<SearchData>)null, -1, null));
        }

        static void Print(string title, DataSet ds)
        {
            // Reads Tables[0], so every DataSet passed in must hold at least one table.
            Console.WriteLine(title + ": " + ds.Tables[0].Rows.Count + " row(s)");
            foreach (DataRow row in ds.Tables[0].Rows)
                Console.WriteLine("    " + string.Join(" | ", row.ItemArray));
        }
    }
}
