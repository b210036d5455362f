namespace CTS.Data
{
    /// <summary>
    /// The connections of the running program, set up at start-up (ConsoleApp, Global).
    /// </summary>
    public static class DataController
    {
        public static ConnectionProfile ConnectionProfile { get; set; }

        public static DataConnection DefaultConnection
        {
            get { return ConnectionProfile.Connections[ConnectionProfile.DefaultConnectionName]; }
        }
    }
}
