using System;

namespace CydeRex.Pos.Ibm4690
{
    /// <summary>The header of a transaction (string type 00).</summary>
    public class TransactionHeaderString
    {
        public int Terminal { get; set; }
        public int TransNum { get; set; }
        public DateTime TransDateTime { get; set; }
        public int Opr { get; set; }
        /// <summary>0 sale, 1 cancelled, 2 training, 3 non-sale.</summary>
        public int TransType { get; set; }
        public bool Offline { get; set; }
    }
}
