using System;
using System.Collections.Generic;

namespace CydeRex.Pos
{
    /// <summary>The outcome of a service call: success, what it did (Messages) or the exception that stopped it.</summary>
    public class ServiceResult
    {
        public ServiceResult()
        {
            Successful = true;
            Messages = new List<string>();
        }

        public bool Successful { get; set; }
        public Exception Exception { get; set; }
        public List<string> Messages { get; private set; }

        public string MessagesToString()
        {
            return string.Join(", ", Messages);
        }
    }
}
