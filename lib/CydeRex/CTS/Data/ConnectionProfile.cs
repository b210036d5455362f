using System.Collections.Generic;

namespace CTS.Data
{
    /// <summary>A named set of connections, one of them the default.</summary>
    public class ConnectionProfile
    {
        public ConnectionProfile(string name)
        {
            Name = name;
            Connections = new Dictionary<string, DataConnection>();
        }

        public string Name { get; private set; }
        public Dictionary<string, DataConnection> Connections { get; private set; }
        public string DefaultConnectionName { get; set; }
    }
}
