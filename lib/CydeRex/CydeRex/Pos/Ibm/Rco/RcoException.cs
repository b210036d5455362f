using System;

namespace CydeRex.Pos.Ibm.Rco
{
    /// <summary>The store controller could not be reached, or refused a file operation.</summary>
    public class RcoException : Exception
    {
        public RcoException(string message, int code) : base(message)
        {
        }
    }
}
