using System.Data.SqlClient;
using CTS.Data;
using CydeRex.Shared.Dal.DatabaseSpecific;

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

        /// <summary>An adapter on the database of that type, its connection named "[tag]program".</summary>
        public static DataAccessAdapter NewAdapter(ConnectionType type, string tag)
        {
            var cb = new SqlConnectionStringBuilder(ConnectString(type)) { ApplicationName = "[" + tag + "]" + App.Instance.EntryAssemblyName };
            return new DataAccessAdapter(cb.ConnectionString);
        }

        internal static string ConnectString(ConnectionType type)
        {
            return type == ConnectionType.Dw ? DataController.ConnectionProfile.Connections["Dw"].ConnectString
                : DataController.DefaultConnection.ConnectString;
        }
    }
}
