using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Dw.Dal.DatabaseSpecific
{
    /// <summary>Fetches and saves the warehouse's entities.</summary>
    public class DataAccessAdapter : DataAccessAdapterBase
    {
        public DataAccessAdapter(string connectionString) : base(connectionString)
        {
        }
    }
}
