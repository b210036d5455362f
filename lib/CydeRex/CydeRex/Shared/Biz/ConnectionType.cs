namespace CydeRex.Shared.Biz
{
    /// <summary>
    /// The databases of an install: its app database (Store, or Server for the same database as
    /// a server-side program names it) and the data warehouse (Dw).
    /// </summary>
    public enum ConnectionType
    {
        Store,
        Server,
        Dw,
    }
}
