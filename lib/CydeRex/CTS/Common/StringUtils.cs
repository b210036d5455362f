namespace CTS.Common
{
    public static class StringUtils
    {
        /// <summary>A supplier order code in its stored form: six digits, zero-padded.</summary>
        public static string ExpandSku(string sku)
        {
            return sku.Trim().PadLeft(6, '0');
        }

        /// <summary>A UPC in its stored form: thirteen digits, zero-padded.</summary>
        public static string ExpandUpc(string upc)
        {
            return upc.Trim().PadLeft(13, '0');
        }

        /// <summary>The parts of s between separators (none for an empty s).</summary>
        public static string[] Split(string s, char separator)
        {
            return string.IsNullOrEmpty(s) ? new string[0] : s.Split(separator);
        }

        /// <summary>The first length characters of s (all of it when shorter).</summary>
        public static string Left(string s, int length)
        {
            return s.Length <= length ? s : s.Substring(0, length);
        }

        /// <summary>A UPC for display: 000-00000-00000.</summary>
        public static string FormatUpc(string upc)
        {
            upc = (upc ?? "").Trim();
            return upc.Length == 13 ? upc.Substring(0, 3) + "-" + upc.Substring(3, 5) + "-" + upc.Substring(8) : upc;
        }

        /// <summary>The last length characters of s (all of it when shorter).</summary>
        public static string Right(string s, int length)
        {
            return s.Length <= length ? s : s.Substring(s.Length - length);
        }
    }
}
