using System;
using System.Data.SqlClient;

namespace CydeRex.Data.AppDb
{
    /// <summary>
    /// The app database's tables, on one connection (opened here when it is not yet open).
    /// ApplicationName names the program in what it writes (audit rows).
    /// </summary>
    public class AppDb : IDisposable
    {
        public AppDb(SqlConnection cn, string applicationName = null)
        {
            Cn = cn;
            ApplicationName = applicationName;
            if (Cn.State != System.Data.ConnectionState.Open) Cn.Open();
            SystemPropertySet = new SystemPropertySetTable(this);
            Product = new ProductTable(this);
            ProductType = new ProductTypeTable(this);
        }

        public SqlConnection Cn { get; private set; }
        public string ApplicationName { get; private set; }
        public SystemPropertySetTable SystemPropertySet { get; private set; }
        public ProductTable Product { get; private set; }
        public ProductTypeTable ProductType { get; private set; }

        public void Dispose()
        {
            Cn.Dispose();
        }
    }
}
