namespace CTS.Common
{
    public static class StringUtils
    {
        /// <summary>A supplier order code in its stored form: six digits, zero-padded.</summary>
        public static string ExpandSku(string sku)
        {
            return sku.Trim().PadLeft(6, '0');
        }
    }
}
