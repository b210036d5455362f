namespace CydeRex
{
    /// <summary>
    /// The install type of a site (Settings.Licensing.StoreType). The programs name the types
    /// they refuse or treat apart; each name is its own type.
    /// </summary>
    public enum StoreType
    {
        StandAlone,
        StandaloneDataWarehouse,
        Store,
        ChainStore,
        ChainServer,
        ChainHQ,
        CSS,
        Cnx,
        Lane,
        StoreSystem,
        DW,
    }
}
