using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;

namespace WenKu.DAL
{
    /// <summary>
    /// Class Name:  SqlHelper
    /// Functional description: runs the commands on the database that the calling program's
    /// config file names in its connectionStrings section, as "WenKu";
    /// each SQL error is written by SysError.Log and then thrown on to the caller
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// the connection string, read from the config file of the calling program
        /// </summary>
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["WenKu"].ConnectionString; }
        }

        #region parameters

        /// <summary>
        /// make an input parameter
        /// </summary>
        /// <param name="paramName">the name, with "@"</param>
        /// <param name="dbType">the sql type</param>
        /// <param name="size">the size; for NText it is the length of the text pointer, so the text is not cut to it</param>
        /// <param name="value">the value, null is sent as NULL</param>
        public static SqlParameter MakeInParam(string paramName, SqlDbType dbType, int size, object value)
        {
            SqlParameter param = MakeParam(paramName, dbType, size, ParameterDirection.Input);
            param.Value = value == null ? DBNull.Value : value;
            return param;
        }

        /// <summary>
        /// make an output parameter
        /// </summary>
        public static SqlParameter MakeOutParam(string paramName, SqlDbType dbType, int size)
        {
            return MakeParam(paramName, dbType, size, ParameterDirection.Output);
        }

        private static SqlParameter MakeParam(string paramName, SqlDbType dbType, int size, ParameterDirection direction)
        {
            SqlParameter param = new SqlParameter(paramName, dbType);
            if (dbType != SqlDbType.NText)
                param.Size = size;
            param.Direction = direction;
            return param;
        }

        #endregion

        #region execute

        /// <summary>
        /// execute a command that returns no rows
        /// </summary>
        /// <returns>the count of the rows it changed</returns>
        public static int ExecuteNonQuery(CommandType cmdType, string cmdText, SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return Execute(conn, cmdType, cmdText, commandParameters, cmd => cmd.ExecuteNonQuery());
            }
        }

        /// <summary>
        /// execute a command and fill a DataSet with its rows
        /// </summary>
        public static DataSet ExecuteDataset(CommandType cmdType, string cmdText, SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return Execute(conn, cmdType, cmdText, commandParameters, cmd =>
                {
                    DataSet ds = new DataSet();
                    new SqlDataAdapter(cmd).Fill(ds);
                    return ds;
                });
            }
        }

        /// <summary>
        /// execute a command and read its rows; closing the reader closes its connection
        /// </summary>
        public static SqlDataReader ExecuteReader(CommandType cmdType, string cmdText, SqlParameter[] commandParameters)
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            try
            {
                return Execute(conn, cmdType, cmdText, commandParameters, cmd => cmd.ExecuteReader(CommandBehavior.CloseConnection));
            }
            catch
            {
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// open the connection and run the command on it, writing a SQL error to the log
        /// </summary>
        private static T Execute<T>(SqlConnection conn, CommandType cmdType, string cmdText, SqlParameter[] commandParameters, Func<SqlCommand, T> run)
        {
            SqlCommand cmd = new SqlCommand(cmdText, conn);
            cmd.CommandType = cmdType;
            if (commandParameters != null)
                cmd.Parameters.AddRange(commandParameters);
            try
            {
                conn.Open();
                return run(cmd);
            }
            catch (SqlException e)
            {
                SysError.Log(e.Message);
                throw;
            }
        }

        #endregion
    }
}
