/*
 * Bundles the app database's table objects; each is handed this AppDb, so all of them work through
 * its Cn and ApplicationName, and their use ends with the AppDb's Dispose.
 */
using System;
using System.Data.SqlClient;

namespace CydeRex.Data.AppDb
{
    /// <summary>
    /// The app database's tables, on one connection (opened here when it is not yet open and
    /// closed with it). ApplicationName names the program in what it writes (audit rows).
    /// </summary>
    public class AppDb : IDisposable
    {
        public AppDb(SqlConnection cn, string applicationName = null, SqlTransaction transaction = null, bool noTimeout = false, bool ownsConnection = true)
        {
            Cn = cn;
            ApplicationName = applicationName;
            // A connection already open is used as it is; a closed one is opened before any table
            // is built, so it is open when the tables get it.
            if (Cn.State != System.Data.ConnectionState.Open) Cn.Open();
            SystemPropertySet = new SystemPropertySetTable(this);
            Product = new ProductTable(this);
            ProductType = new ProductTypeTable(this);
            Audit = new AuditTable(this);
            ProductBatchDetail = new ProductBatchDetailTable(this);
            ProductBatchDetailStore = new ProductBatchDetailStoreTable(this);
            ReceiveHeader = new ReceiveHeaderTable(this);
        }

        public SqlConnection Cn { get; private set; }
        public string ApplicationName { get; private set; }
        public AuditTable Audit { get; private set; }
        public ProductBatchDetailTable ProductBatchDetail { get; private set; }
        public ProductBatchDetailStoreTable ProductBatchDetailStore { get; private set; }
        public ReceiveHeaderTable ReceiveHeader { get; private set; }
        public SystemPropertySetTable SystemPropertySet { get; private set; }
        public ProductTable Product { get; private set; }
        public ProductTypeTable ProductType { get; private set; }

        public void Dispose()
        {
            // The connection is disposed even when the caller opened it, so a connection passed in
            // can't be used after this AppDb is disposed.
            Cn.Dispose();
        }
    }
}
