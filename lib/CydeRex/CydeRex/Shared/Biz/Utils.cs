using System.Data.SqlClient;
using CTS.Data;

namespace CydeRex.Shared.Biz
{
    public static class Utils
    {
        /// <summary>An open connection to the database of that type, from the connection profile.</summary>
        public static SqlConnection NewConnection(ConnectionType type)
        {
            var cn = new SqlConnection(ConnectString(type));
            cn.Open();
            return cn;
        }

        internal static string ConnectString(ConnectionType type)
        {
            return type == ConnectionType.Dw ? DataController.ConnectionProfile.Connections["Dw"].ConnectString
                : DataController.DefaultConnection.ConnectString;
        }
    }
}
