using System.Data.SqlClient;
using CTS.Data;
using CydeRex.Dw.Dal.DatabaseSpecific;

namespace CydeRex.Dw.Biz
{
    /// <summary>The data warehouse (the profile's "Dw" connection).</summary>
    public static class Utils
    {
        /// <summary>An open connection to the warehouse.</summary>
        public static SqlConnection NewConnection()
        {
            var cn = new SqlConnection(DataController.ConnectionProfile.Connections["Dw"].ConnectString);
            cn.Open();
            return cn;
        }

        public static DataAccessAdapter NewAdapter()
        {
            return new DataAccessAdapter(DataController.ConnectionProfile.Connections["Dw"].ConnectString);
        }
    }
}
