namespace CydeRex.Lib
{
    /// <summary>The barcode symbologies the scanner reads.</summary>
    public enum Symbology
    {
        UPCA,
        UPCE,
        EAN8,
        Itf
    }
}
