namespace CydeRex.Lib
{
    /// <summary>The barcode symbologies the scanner reads.</summary>
    public enum Symbology
    {
        Unknown,
        UPCA,
        UPCE,
        EAN8,
        EAN13,
        Itf,
        Code39,
        Code128
    }
}
