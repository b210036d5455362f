using System;

namespace CydeRex.Biz
{
    /// <summary>Formats a bool as Yes or No; anything else as it formats itself.</summary>
    public class BooleanFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is bool)
                return (bool)arg ? "Yes" : "No";
            IFormattable formattable = arg as IFormattable;
            return formattable != null ? formattable.ToString(format, null) : string.Format("{0}", arg);
        }
    }
}
