using System;
using System.Data;
using System.Reflection;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace WenKu.DAL
{
    /// <summary>
    /// Base for table access objects. Every operation calls a stored procedure whose name is built
    /// from the table name. DTO properties are matched to procedure parameters by name, as "@" plus
    /// the property name.
    /// </summary>
    public class DAOBaseClass<DTOName>
    {
        private string tableName = "";

        public DAOBaseClass(string _tableName)
        {
            tableName = _tableName;
        }

        /// <summary>
        /// With this constructor, TableName must be set before any operation. Every procedure name
        /// and the key lookup are built from it.
        /// </summary>
        public DAOBaseClass()
        {

        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        #region This is the table action Store-Procedures
        private string proc_Insert
        {
            // For example, a table name of "Book" gives "proc_Book_Insert". The same pattern
            // applies to Update, Select, Delete and GetRecordByPage.
            get { return "proc_" + tableName + "_Insert"; }
        }
        private string proc_Update
        {
            get { return "proc_" + tableName + "_Update"; }
        }
        private string proc_Select
        {
            get { return "proc_" + tableName + "_Select"; }
        }
        private string proc_Delete
        {
            get { return "proc_" + tableName + "_Delete"; }
        }

        /// <summary>
        /// 分页并可以排序。
        /// 如果排序，则直接在应用程序里面来生成字符串
        /// </summary>
        private string proc_GetList
        {
            get { return "proc_" + tableName + "_GetRecordByPage"; }
        }

        #endregion

        #region One---delete

        /// <summary>
        /// delete function for the routine that has only one key condition
        /// </summary>
        protected int DeleteTableData(int indexID)
        {
            // Builds a text condition such as "BookID=5" and passes it to the string overload. The
            // key column is looked up in the database on every call.
            return DeleteTableData(IndexKey + "=" + indexID);
        }

        /// <summary>
        /// delete functon for the complicated deletion 
        /// </summary>
        /// <param name="deleteConditions">
        /// the search conditions that select the rows to delete
        /// </param>
        protected int DeleteTableData(List<SearchData> deleteConditions)
        {
            return DeleteTableData(GetWhereListByCondition(deleteConditions));
        }

        /// <param name="deleteConditions">
        ///the form of deleteConditions like " column1=value and column2=value2 " 
        ///or " column1=value or column2=value2 "
        /// </param>
        protected int DeleteTableData(string deleteConditions)
        {
            SqlParameter[] parameters = new SqlParameter[]{
                SqlHelper.MakeInParam("@deleteConditions", SqlDbType.VarChar, -1,deleteConditions)
            };
            return SqlHelper.ExecuteNonQuery(CommandType.StoredProcedure, proc_Delete, parameters);
        }

        #endregion

        #region Two---Insert
        /// <summary>
        ///  insert function that leaves the key column out of the parameters.
        /// </summary>
        protected int InsertTableData(DTOName dto)
        {
            Type t = dto.GetType();
            PropertyInfo[] properties = t.GetProperties();

            // One slot fewer than there are properties. Exactly one property must be named like
            // the key column, or the loop writes past the end of the array.
            SqlParameter[] parameters = new SqlParameter[properties.Length - 1];

            int parameterIndex = 0;
            foreach (PropertyInfo pro in properties)
            {
                // ignore the `indexID` field
                if (pro.Name == IndexKey) continue;

                // Every public property needs a matching public field named property name plus
                // "_Length". If the field is missing, fi is null and reading it throws.
                FieldInfo fi = t.GetField(pro.Name + "_Length");
                int length = Convert.ToInt32(fi.GetValue(dto));

                // The length read here sets both the SQL type (16 on a string means NText) and the
                // parameter size.
                SqlDbType sqltype = FormatToSqlType(Type.GetTypeCode(pro.PropertyType), length);

                object value = pro.GetValue(dto, null);

                parameters[parameterIndex] = SqlHelper.MakeInParam("@" + pro.Name, sqltype, length, value);
                parameterIndex++;
            }

            return SqlHelper.ExecuteNonQuery(CommandType.StoredProcedure, proc_Insert, parameters);
        }

        /// <summary>
        ///  insert function for the tables that use both customed ID and auto increment ID .
        /// </summary>
        /// <param name="autoKey">if this value is true , then use auto increment to create the id number </param>
        protected int InsertTableData(DTOName dto, bool autoKey)
        {
            Type t = dto.GetType();

            PropertyInfo[] properties = t.GetProperties();

            SqlParameter[] parameters = new SqlParameter[properties.Length];

            int parameterIndex = 0;
            
            // Stays 0 unless autoKey is true, and is only read in that case.
            int keyParameterIndex = 0;
            foreach (PropertyInfo pro in properties)
            {
                if (autoKey && pro.Name == IndexKey)
                {
                    // In autoKey mode the key is sent as an Int output parameter and the procedure
                    // fills it in. The same insert procedure must therefore accept the key as
                    // output here and as input otherwise.
                    parameters[parameterIndex] = SqlHelper.MakeOutParam("@" + pro.Name, SqlDbType.Int, 4);

                    keyParameterIndex = parameterIndex;

                    parameterIndex++;

                    continue;
                }

                FieldInfo fi = t.GetField(pro.Name + "_Length");
                int length = Convert.ToInt32(fi.GetValue(dto));

                SqlDbType sqltype = FormatToSqlType(Type.GetTypeCode(pro.PropertyType), length);

                object value = pro.GetValue(dto, null);

                parameters[parameterIndex] = SqlHelper.MakeInParam("@" + pro.Name, sqltype, length, value);
                parameterIndex++;

            }

            // This returns the affected row count. With autoKey it is replaced by the generated
            // key, so the meaning of the return value depends on that flag.
            int id = SqlHelper.ExecuteNonQuery(CommandType.StoredProcedure, proc_Insert, parameters);

            if (autoKey)
            {
                // The output value can only be read after the command has run.
                id = Convert.ToInt32(parameters[keyParameterIndex].Value);
            }

            return id;
        }

        #endregion

        #region Three ---Update

        /// <summary>
        /// update the all data in an according indexID
        /// </summary>
        protected int UpdateTableData(DTOName dto)
        {
            Type t = dto.GetType();
            PropertyInfo[] properties = t.GetProperties();

            // Unlike the key-less insert, every property is sent, including the key. The update
            // procedure uses the key to pick the row.
            SqlParameter[] parameters = new SqlParameter[properties.Length];

            int parameterIndex = 0;
            foreach (PropertyInfo pro in properties)
            {
                FieldInfo fi = t.GetField(pro.Name + "_Length");
                int length = Convert.ToInt32(fi.GetValue(dto));

                SqlDbType sqltype = FormatToSqlType(Type.GetTypeCode(pro.PropertyType), length);

                object value = pro.GetValue(dto, null);

                parameters[parameterIndex] = SqlHelper.MakeInParam("@" + pro.Name, sqltype, length, value);
                parameterIndex++;
            }

            return SqlHelper.ExecuteNonQuery(CommandType.StoredProcedure, proc_Update, parameters);
        }

        #endregion

        #region Four ---Select

        /// <summary>
        ///  Get the data table according to the passed data
        /// </summary>
        /// <param name="searchData">
        /// such as a ColumnName=24, it look like:
        /// new SearchData("ColumnName", "Value",SearchType.Equal)
        /// </param>
        /// <param name="orderByData">
        /// such as ColumnName , it look like:
        /// new OrderByData("ColumnName",OrderByType.ASC);
        /// </param>
        /// <returns>a SqlDataReader</returns>
        protected SqlDataReader SelectTableDataOfDataReader( SearchData searchData, int topNum, OrderByData orderByData)
        {
            List<SearchData> searchConditions = new List<SearchData>();
            List<OrderByData> OrderDatas = new List<OrderByData>();
            searchConditions.Add(searchData);
            OrderDatas.Add(orderByData);

            // A null searchData is skipped and gives "1>0 ". A null orderByData makes GetOrderBys
            // throw.
            return SelectTableDataOfDataReader( searchConditions, topNum, OrderDatas);
        }

        /// <summary>
        /// Get the data table according to the passed data
        /// </summary>
        /// 
        /// <param name="searchCondotions">
        /// "As column1 eaqul value AND column2 in (value1,value2) OR column3 in Like value3,
        /// like this.</param>
        /// <param name="orderByDatas">
        /// how to order the result, each column-order is seperated by ","
        /// </param>
        /// <returns>a SqlDataReader</returns>
        protected SqlDataReader SelectTableDataOfDataReader( List<SearchData> searchCondotions, int topNum, List<OrderByData> orderByDatas)
        {
            return SelectTableDataOfDataReader( GetWhereListByCondition(searchCondotions), topNum, GetOrderBys(orderByDatas));
        }


       
        /// <summary>
        /// Get the data table according to the passed data
        /// </summary>
        /// 
        /// <param name="searchCondotions">
        /// "As column1 eaqul value AND column2 in (value1,value2) OR column3 in Like value3,
        /// like this.</param>
        /// <param name="orderBys">
        /// how to order the result, each column-order is seperated by ","
        /// </param>
        /// <returns>a SqlDataReader</returns>
        protected SqlDataReader SelectTableDataOfDataReader( string searchCondotions, int topNum , string orderBys )
        {
            return SqlHelper.ExecuteReader(CommandType.StoredProcedure, proc_Select, GetSqlParameters(searchCondotions, topNum, orderBys));
        }


        /// <summary>
        /// Get the data table according to the passed data
        /// </summary>
        /// 
        /// <param name="searchCondotions">
        /// "As column1 eaqul value AND column2 in (value1,value2) OR column3 in Like value3,
        /// like this.</param>
        /// 
        /// <param name="orderByDatas">
        /// how to order the result, each column-order is seperated by ","
        /// </param>
        protected DataSet SelectTableDataOfDataSet(string searchCondotions, int topNum, string orderByDatas)
        {
            return SqlHelper.ExecuteDataset(CommandType.StoredProcedure, proc_Select, GetSqlParameters(searchCondotions, topNum, orderByDatas));
        }

        /// <summary>
        /// Get the data table according to the passed data
        /// </summary>
        /// <param name="searchData">
        /// such as a ColumnName=24, it look like:
        /// new SearchData("ColumnName", "Value",SearchType.Equal)
        /// </param>
        /// <param name="orderByData">
        /// such as ColumnName , it look like:
        /// new OrderByData("ColumnName",OrderByType.ASC);
        /// </param>
        protected DataSet SelectTableDataOfDataSet( SearchData searchData, int topNum, OrderByData orderByData)
        {

            List<SearchData> searchConditions = new List<SearchData>();
            List<OrderByData> OrderDatas = new List<OrderByData>();
            searchConditions.Add(searchData);
            OrderDatas.Add(orderByData);
            return SelectTableDataOfDataSet(searchConditions, topNum, OrderDatas);
        }

        /// <summary>
        /// Get the data table according to the passed data
        /// </summary>
        /// 
        /// <param name="searchCondotions">
        /// "As column1 eaqul value AND column2 in (value1,value2) OR column3 in Like value3,
        /// like this.</param>
        /// 
        /// <param name="orderByDatas">
        /// how to order the result, each column-order is seperated by ","
        /// </param>
        protected DataSet SelectTableDataOfDataSet(List<SearchData> searchCondotions, int topNum, List<OrderByData> orderByDatas)
        {
            return SelectTableDataOfDataSet(GetWhereListByCondition(searchCondotions),topNum, GetOrderBys(orderByDatas) );
        }

        /// <summary>
        /// 根据SQL条件构造存储过程所需的参数数据
        /// </summary>
        public SqlParameter[] GetSqlParameters(string searchCondotions, int topNum, string orderByDatas)
        {
            // These parameter names, including the spelling "@searchCondotions", must match those
            // declared by the select procedure.
            SqlParameter[] parameters = new SqlParameter[3]{
                SqlHelper.MakeInParam("@searchCondotions", SqlDbType.VarChar, -1, searchCondotions),
                SqlHelper.MakeInParam("@topNum", SqlDbType.Int, 4, topNum==-1?100000:topNum),
                SqlHelper.MakeInParam("@orderBys", SqlDbType.VarChar, 200, orderByDatas )
            };

            return parameters;
        }

        /// <summary>
        ///  get one page of the data table
        /// </summary>
        protected DataSet SelectTableDataOfDataSetByPage(int pageSize, int pageIndex, out int pageCount, out int recordCount, List<SearchData> searchCondotions, List<OrderByData> orderByDatas)
        {
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@pageSize", SqlDbType.Int, 4),

                new SqlParameter("@pageIndex", SqlDbType.Int, 4),

                new SqlParameter("@pageCount", SqlDbType.Int, 4),

                new SqlParameter("@recordCount", SqlDbType.Int, 4),

                new SqlParameter("@searchCondotions",SqlDbType.VarChar, -1),

                new SqlParameter("@orderBys",SqlDbType.VarChar, 200)
            };

            parameters[0].Value = pageSize;
            parameters[1].Value = pageIndex;
            // pageCount and recordCount come back as output parameters. They are read only after
            // ExecuteDataset returns.
            parameters[2].Direction = ParameterDirection.Output;
            parameters[3].Direction = ParameterDirection.Output;
            // The WHERE and ORDER BY clauses are sent as text for the paging procedure to put into
            // its query.
            parameters[4].Value = GetWhereListByCondition(searchCondotions);
            parameters[5].Value = GetOrderBys(orderByDatas);

            DataSet ds = SqlHelper.ExecuteDataset(CommandType.StoredProcedure, proc_GetList, parameters);

            pageCount = Convert.ToInt32(parameters[2].Value);
            recordCount = Convert.ToInt32(parameters[3].Value);

            return ds;
        }



        #endregion

        #region Supporter


        /// <summary>
        /// to make the sqltype
        /// </summary>
        private SqlDbType FormatToSqlType(TypeCode typeCode, int length)
        {
            // Type codes not listed below, such as Boolean or Byte, fall through to VarChar.
            SqlDbType sqltype = SqlDbType.VarChar;

            #region formate the sqltype from typecode and length
            switch (typeCode)
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    sqltype = SqlDbType.Int;
                    break;
                case TypeCode.String:
                    // A declared length of 16 marks a string column as NText. Any other length
                    // maps to VarChar.
                    if (length == 16)
                        sqltype = SqlDbType.NText;
                    else
                        sqltype = SqlDbType.VarChar;
                    break;
                case TypeCode.DateTime:
                    sqltype = SqlDbType.DateTime;
                    break;
                case TypeCode.Double:
                    sqltype = SqlDbType.Float;
                    break;
                case TypeCode.Decimal:
                    sqltype = SqlDbType.Money;
                    break;
            }
            #endregion

            return sqltype;
        }

        /// <summary>
        /// get the primary key column of the table
        /// </summary>
        private string IndexKey
        {
            // Each read of this property runs the procedure again. The insert loops compare
            // against it once per property.
            get
            {
                // sp_pkeys returns the primary key columns of the named table. Only the first row
                // is read, so a table without a primary key makes Rows[0] throw.
                SqlParameter[] parameters = {
                SqlHelper.MakeInParam("@table_name",SqlDbType.VarChar,20,tableName)
            };

                DataSet ds = SqlHelper.ExecuteDataset(CommandType.StoredProcedure, "sp_pkeys", parameters);

                return ds.Tables[0].Rows[0]["COLUMN_NAME"].ToString();
            }
        }


        /// <summary>
        /// Get the condition text,constructed by a column,a seatch type and its value
        /// </summary>
        /// <param name="searchDatas">
        /// eg:
        /// List&lt;SearchData&gt; searchDatas = new List&lt;SearchData&gt;();
        /// searchDatas.Add(new SearchData("ColumnName", "Value",SearchType.Equal));
        /// </param>
        /// <returns>the condition text used in query eg:"And ColumnName='123'"</returns>
        public string GetWhereListByCondition(List<SearchData> searchDatas)
        {
            // For example, [Equal Name "a", Like Title "x"] gives "1>0 AND Name = 'a' AND Title
            // Like '%x%' ". The leading "1>0 " lets every clause start with AND. A null or empty
            // list gives just "1>0 ".
            string whereListText = "";

            if (searchDatas != null && searchDatas.Count > 0)
            {
                for (int i = 0; i < searchDatas.Count; i++)
                {
                    string relationStr = "";
                    string contentStr = "";
                    SearchData searchData = searchDatas[i];
                    // Null entries add nothing.
                    if (searchData != null)
                    {
                        // Single quotes are doubled so the value stays inside its SQL string
                        // literal. A null FieldValue becomes an empty string.
                        string quotedValue = ("" + searchData.FieldValue).Replace("'", "''");
                        contentStr = "'" + quotedValue + "'";
                        switch (searchData.SearchType)
                        {
                            case SearchType.Equal:
                                relationStr = "=";
                                break;

                            case SearchType.NotEqual:
                                relationStr = "!=";
                                break;

                            case SearchType.In:
                                relationStr = "in";
                                // For example, "1,2" becomes "('1','2') ". Each comma-separated
                                // item becomes its own quoted literal.
                                contentStr = "('" + quotedValue.Replace(",", "','") + "') ";
                                break;

                            case SearchType.Larger:
                                relationStr = ">";
                                break;

                            case SearchType.LargerOrEqual:
                                relationStr = ">=";
                                break;

                            case SearchType.Like:
                                relationStr = "Like";
                                contentStr = "'%" + quotedValue + "%'";
                                break;


                            case SearchType.NotIn:
                                relationStr = "Not In";
                                contentStr = "('" + quotedValue.Replace(",", "','") + "') ";
                                break;

                            case SearchType.NotLike:
                                relationStr = "Not Like";
                                contentStr = "'%" + quotedValue + "%'";
                                break;

                            case SearchType.Smaller:
                                relationStr = "<";
                                break;

                            case SearchType.SmallerOrEqual:
                                relationStr = "<=";
                                break;

                            // The entry's field and value are ignored. For example, [A Equal x,
                            // OR, B Equal y] gives "1>0 AND A = 'x'  OR 1>0 AND B = 'y' ". Because
                            // AND binds before OR, the conditions after each OR entry form a
                            // separate alternative.
                            case SearchType.OR:
                                relationStr = "OR";
                                whereListText += " OR 1>0 ";
                                continue;

                            // Search types not handled above are treated as Equal.
                            default:
                                relationStr = "=";
                                break;
                        }

                        // FieldName goes into the text unquoted, so it must be a plain column
                        // name.
                        whereListText += "AND " + searchData.FieldName + " " + relationStr + " " + contentStr + " ";
                    }
                }

                whereListText = "1>0 " + whereListText;
                return whereListText;
            }
            else
                return "1>0 ";
        }
        private string GetWhereListByCondition(SearchData searchData)
        {
            List<SearchData> searchDatas = new List<SearchData>();
            searchDatas.Add(searchData);

            return GetWhereListByCondition(searchDatas);
        }


        /// <summary>
        /// Get the order-by-text,it's usage is to execute the inner "order by"  of query text
        /// </summary>
        /// <param name="orderBys">
        /// List&lt;OrderByData&gt; orderBys = new List&lt;OrderByData&gt;();
        /// orderBys.Add(new OrderByData("ColumnName",OrderByType.ASC));
        /// </param>
        /// <returns>the order by text used in query text</returns>
        public string GetOrderBys(List<OrderByData> orderBys)
        {
            // Null gives an empty string, the same as an empty list.
            if (orderBys == null)
                return "";

            string orderByText = "";

            for (int i = 0; i < orderBys.Count; i++)
            {
                OrderByData orderBy = orderBys[i];

                // The enum name is used as the SQL keyword. For example, [Title ASC, ID DESC]
                // gives "Title ASC,ID DESC". A null entry in the list throws here.
                orderByText += orderBy.OrderFieldName + " " + orderBy.OrderByType.ToString() + ",";
            }

            // Removes the comma left after the last column.
            orderByText = orderByText.TrimEnd(',');

            return orderByText;
        }
        public string GetOrderBys(OrderByData orderByData)
        {
            List<OrderByData> orderBys = new List<OrderByData>();
            orderBys.Add(orderByData);
            return GetOrderBys(orderBys);
        }

        #endregion

    }
}
