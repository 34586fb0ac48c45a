using System;
using System.IO;
using System.Data.SqlClient;
using Xunit;

using SqlServerStandIn;
using WenKu.DAL;

namespace WenKu.Tests
{
    /// <summary>
    /// starts the SQL Server stand-in on the port of the connection string in App.config, once for all tests
    /// </summary>
    public class SqlServerFixture
    {
        public SqlServerFixture()
        {
            string dataSource = new SqlConnectionStringBuilder(SqlHelper.ConnectionString).DataSource;
            int port = int.Parse(dataSource.Substring(dataSource.IndexOf(',') + 1));
            new StandInServer(Path.Combine(AppContext.BaseDirectory, "WenKu.sql")).Start(port);
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
