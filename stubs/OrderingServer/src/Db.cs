// stubs/OrderingServer: the connections of the ordering web services (web.config).
using System.Configuration;
using System.Data.SqlClient;

namespace OrderingServer
{
    /// <summary>
    /// Opens SqlConnections by web.config connection-string name, already open; StoreId parses
    /// appSettings storeId.
    /// </summary>
    internal static class Db
    {
        /// <summary>The store these services serve.</summary>
        public static short StoreId
        {
            get { return short.Parse(ConfigurationManager.AppSettings["storeId"]); }
        }

        public static SqlConnection App()
        {
            return Open("App");
        }

        public static SqlConnection Dw()
        {
            return Open("Dw");
        }

        private static SqlConnection Open(string name)
        {
            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings[name].ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
