using System;

namespace CydeRex.Pos.Ibm4690
{
    /// <summary>An item code the register did not find in its item file (string type 11).</summary>
    public class NotOnFileException
    {
        public int Terminal { get; set; }
        public DateTime ExceptionTimestamp { get; set; }
        public int Operator { get; set; }
        public string ItemCode { get; set; }
    }
}
