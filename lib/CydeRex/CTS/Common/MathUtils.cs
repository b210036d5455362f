using System;

namespace CTS.Common
{
    public static class MathUtils
    {
        /// <summary>a / b rounded to decimals places; 0 when b is 0.</summary>
        public static decimal SafeDivide(decimal a, decimal b, int decimals)
        {
            return b == 0 ? 0 : Math.Round(a / b, decimals);
        }
    }
}
