using System;
using System.Data.SqlClient;

namespace CydeRex.Data.AppDb
{
    /// <summary>
    /// The app database's tables, on one connection (opened here when it is not yet open).
    /// </summary>
    public class AppDb : IDisposable
    {
        public AppDb(SqlConnection cn)
        {
            Cn = cn;
            if (Cn.State != System.Data.ConnectionState.Open) Cn.Open();
            SystemPropertySet = new SystemPropertySetTable(this);
        }

        public SqlConnection Cn { get; private set; }
        public SystemPropertySetTable SystemPropertySet { get; private set; }

        public void Dispose()
        {
            Cn.Dispose();
        }
    }
}
