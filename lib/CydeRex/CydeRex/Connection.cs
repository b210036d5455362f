using System.Data.SqlClient;

namespace CydeRex
{
    /// <summary>
    /// A connection profile of connections.json: the app database and the data warehouse of an
    /// install.
    /// </summary>
    public class Connection
    {
        public string Name { get; set; }
        public string AppConnectString { get; set; }
        public string DwConnectString { get; set; }

        /// <summary>
        /// An open connection to the app database, named after applicationName (default: the
        /// program) and prefixed with "[tag]" when a tag is given, e.g. "[NoTrack]PosUpdate".
        /// </summary>
        public SqlConnection NewConnection(string applicationName = null, string tag = null)
        {
            var cb = new SqlConnectionStringBuilder(AppConnectString);
            cb.ApplicationName = (tag == null ? "" : "[" + tag + "]") + (applicationName ?? App.Instance.EntryAssemblyName);
            var cn = new SqlConnection(cb.ToString());
            cn.Open();
            return cn;
        }
    }
}
