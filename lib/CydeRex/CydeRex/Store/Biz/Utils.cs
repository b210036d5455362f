using System.Data.SqlClient;
using CydeRex.Shared.Biz;

namespace CydeRex.Store.Biz
{
    public static class Utils
    {
        /// <summary>An open connection to the store's database of that type.</summary>
        public static SqlConnection NewConnection(ConnectionType type)
        {
            return CydeRex.Shared.Biz.Utils.NewConnection(type);
        }
    }
}
