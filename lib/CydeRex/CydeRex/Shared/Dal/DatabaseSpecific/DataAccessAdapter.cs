using CTS.Data;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.DatabaseSpecific
{
    /// <summary>Fetches and saves the app database's entities; by default on the profile's default connection.</summary>
    public class DataAccessAdapter : DataAccessAdapterBase
    {
        public DataAccessAdapter() : this(DataController.DefaultConnection.ConnectString)
        {
        }

        public DataAccessAdapter(string connectionString) : base(connectionString)
        {
        }
    }
}
