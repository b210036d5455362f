using System;

namespace CydeRex.Common
{
    /// <summary>A setting a program needs is not set; the message names it.</summary>
    public class MissingSettingException : Exception
    {
        public MissingSettingException(string message) : base(message)
        {
        }
    }
}
