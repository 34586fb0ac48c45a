/*
 * Provides the data operations for the "WenKu" table on WenKu_Data records: insert, update,
 * delete, list and paged queries. Most methods forward straight to helpers inherited from
 * DAOBaseClass, so this class mainly fixes the table name and the record type. Two methods do
 * their own work. GetWenKuDataByID reads the first row of a data reader by hand. ListDataByPage
 * calls a stored procedure through SqlHelper and returns its two output parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

using WenKu.Model;
using WenKu.DAL;

namespace WenKu.BLL
{
    /// <summary>
    /// 文档类业务处理类
    /// </summary>
    public sealed class WenKuBS : DAOBaseClass<WenKu_Data>
    {
        #region 构造函数

        /// <summary>
        ///  文档类业务处理类构造函数
        /// </summary>
        public WenKuBS()
        {
            // The table name is set in the constructor, so it is already in place before any
            // inherited helper is called on a new instance.
            this.TableName = "WenKu";
        }

        #endregion

        #region 增加方法

        /// <summary>
        /// 增加文件信息
        /// </summary>
        /// <param name="dto">数据体实例</param>
        /// <returns>执行影响条数</returns>
        public int AddWenKuData(WenKu_Data dto)
        {
            // Returns whatever row count the inherited insert helper reports.
            return this.InsertTableData(dto);
        }

        #endregion

        #region 修改方法

        #region 无附件数据更改

        /// <summary>
        /// 编辑文件信息(以主键ID作为修改条件)
        /// </summary>
        /// <param name="dto">数据体实例</param>
        /// <returns>执行影响条数</returns>
        public int EditWenKuData(WenKu_Data dto)
        {
            return this.UpdateTableData(dto);
        }

        #endregion

        #endregion

        #region 删除方法

        /// <summary>
        /// 根据ID删除文件
        /// </summary>
        /// <param name="id">文件ID</param>
        /// <returns>执行影响条数</returns>
        public int DeleteWenKuByID(int id)
        {
            // The delete overloads differ only in how the condition is given: a key value, a list
            // of SearchData, or a ready-made condition string passed through unchanged.
            return this.DeleteTableData(id);
        }

        /// <summary>
        /// 根据条件删除文件
        /// </summary>
        /// <param name="deleteConditions">条件集合</param>
        /// <returns>执行影响条数</returns>
        public int DeleteWenKu(List<SearchData> deleteConditions)
        {
            return this.DeleteTableData(deleteConditions);
        }

        /// <summary>
        /// 根据条件删除文件
        /// </summary>
        /// <param name="deleteConditions">条件字符串</param>
        /// <returns>执行影响条数</returns>
        public int DeleteWenKu(string deleteConditions)
        {
            return this.DeleteTableData(deleteConditions);
        }

        #endregion

        #region 查询方法

        #region 单个数据获取方法

        #region 获取文件信息

        /// <summary>
        ///  根据文件ID获取文件信息
        /// </summary>
        /// <param name="id">文件ID</param>
        /// <returns>获取的查询结果</returns>
        public WenKu_Data GetWenKuDataByID(int id)
        {
            // The condition is built by appending the integer to the column name, so id 42 gives
            // "WID=42". The top count of 10 and the descending order matter little here, because
            // only the first row read below is used.
            SqlDataReader reader = this.SelectTableDataOfDataReader("WID=" + id, 10, "WID DESC");
            // The record is created before reading, so when no row matches, the caller gets a
            // default instance instead of null.
            WenKu_Data dto = new WenKu_Data();
            if (reader.Read())
            {
                // Only WID is checked for a database null, and it falls back to 0. The three
                // string columns are read directly.
                dto.WID = reader.IsDBNull(reader.GetOrdinal("WID")) ? 0 : reader.GetInt32(reader.GetOrdinal("WID"));
                dto.WName = reader.GetString(reader.GetOrdinal("WName"));
                dto.WUploadPath = reader.GetString(reader.GetOrdinal("WUploadPath"));
                dto.WSavePath = reader.GetString(reader.GetOrdinal("WSavePath"));
            }
            // The reader is opened by the inherited helper and handed back open, so this method
            // closes and disposes it once mapping is done.
            reader.Close();
            reader.Dispose();
            return dto;
        }

        #endregion

        #endregion

        #region 多个数据获取方法

        #region 获取文件信息

        /// <summary>
        ///  查询文件信息列表
        /// </summary>
        /// <param name="searchConditions">条件集合</param>
        /// <param name="topNum">前多少条记录</param>
        /// <param name="orderByDatas">排序集合</param>
        /// <returns>获取的查询结果</returns>
        public DataSet ListWenKuData(List<SearchData> searchConditions, int topNum, List<OrderByData> orderByDatas)
        {
            // The three list overloads pass the same top count and ordering to the inherited
            // helper, in list, single-instance or raw-string form.
            return this.SelectTableDataOfDataSet(searchConditions, topNum, orderByDatas);
        }

        /// <summary>
        ///  查询文件信息列表
        /// </summary>
        /// <param name="searchData">条件实例</param>
        /// <param name="topNum">前多少条记录</param>
        /// <param name="orderByData">排序实例</param>
        /// <returns>获取的查询结果</returns>
        public DataSet ListWenKuData(SearchData searchData, int topNum, OrderByData orderByData)
        {
            return this.SelectTableDataOfDataSet(searchData, topNum, orderByData);
        }

        /// <summary>
        ///  查询文件信息列表
        /// </summary>
        /// <param name="searchConditions">条件字符串</param>
        /// <param name="topNum">前多少条记录</param>
        /// <param name="orderByDatas">排序字符串</param>
        /// <returns>获取的查询结果</returns>
        public DataSet ListWenKuData(string searchConditions, int topNum, string orderByDatas)
        {
            return this.SelectTableDataOfDataSet(searchConditions, topNum, orderByDatas);
        }

        #endregion

        #endregion

        #region 分页数据获取方法

        #region 获取记录

        #region 基本的分页处理

        /// <summary>
        /// 数据分页方案
        /// </summary>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageCount">总页数</param>
        /// <param name="recordCount">总记录数</param>
        /// <returns>获取的查询结果</returns>
        public DataSet ListDataByPage(int pageSize, int pageIndex, out int pageCount, out int recordCount)
        {
            // The array order matters: indexes 0 and 1 are the inputs, and indexes 2 and 3 are
            // read back as outputs after the call. Each is declared as a 4-byte Int.
            SqlParameter[] parameters = new SqlParameter[]{    
                    new SqlParameter("@pageSize",SqlDbType.Int, 4),
                    new SqlParameter("@pageIndex", SqlDbType.Int, 4),
                    new SqlParameter("@pageCount", SqlDbType.Int, 4),
                    new SqlParameter("@recordCount", SqlDbType.Int, 4)
            };
            parameters[0].Value = pageSize;
            parameters[1].Value = pageIndex;
            // Only the page count and record count are marked as output; the page size and index
            // keep the default input direction.
            parameters[2].Direction = ParameterDirection.Output;
            parameters[3].Direction = ParameterDirection.Output;

            // The procedure name is fixed, so this method pages the whole procedure result and
            // takes no search or order conditions.
            DataSet ds = SqlHelper.ExecuteDataset(CommandType.StoredProcedure, "proc_WenKu_GetRecordByPage", parameters);
            // Output parameter values are only filled once the execute call has returned, so they
            // are read after it.
            pageCount = Convert.ToInt32(parameters[2].Value);
            recordCount = Convert.ToInt32(parameters[3].Value);

            return ds;
        }

        /// <summary>
        ///  分页查询文件信息列表
        /// </summary>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageCount">总页数</param>
        /// <param name="recordCount">总记录数</param>
        /// <param name="searchConditions">条件集合</param>
        /// <param name="orderByDatas">排序集合</param>
        /// <returns>获取的查询结果</returns>
        public DataSet ListWenKuDataByPage(int pageSize, int pageIndex, out int pageCount, out int recordCount, List<SearchData> searchConditions, List<OrderByData> orderByDatas)
        {
            // Unlike ListDataByPage, this version forwards conditions and ordering to the
            // inherited paging helper, and the out values come from that helper.
            return this.SelectTableDataOfDataSetByPage(pageSize, pageIndex, out pageCount, out recordCount, searchConditions, orderByDatas);
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
