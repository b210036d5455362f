using System;

namespace CydeRex.Lib
{
    /// <summary>A barcode the scanner read.</summary>
    public class DecodeEventArgs : EventArgs
    {
        public Symbology Symbology { get; set; }
        public string Data { get; set; }
    }
}
