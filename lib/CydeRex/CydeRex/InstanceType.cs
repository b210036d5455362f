namespace CydeRex
{
    /// <summary>
    /// What an install's servers are: a store, a store that is also its own headquarters, or the
    /// headquarters. It decides which connections the profile gets (Store or Hq, and Dw).
    /// </summary>
    public enum InstanceType
    {
        Store,
        Hybrid,
        Headquarters,
    }
}
