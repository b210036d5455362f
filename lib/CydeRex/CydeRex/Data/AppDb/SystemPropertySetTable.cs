/*
 * Reads one serialized settings set by name from system_property_set; Get gives null when the name
 * is absent and throws if it is stored twice.
 */
using System.Linq;
using Dapper;

namespace CydeRex.Data.AppDb
{
    public class SystemPropertySetTable
    {
        readonly AppDb _db;

        public SystemPropertySetTable(AppDb db)
        {
            _db = db;
        }

        /// <summary>The set stored under name, or null.</summary>
        public SystemPropertySet Get(string name)
        {
            return _db.Cn.Query<SystemPropertySet>("select prop_set_name, prop_set_value from system_property_set where prop_set_name=@name", new { name }).SingleOrDefault();
        }
    }
}
