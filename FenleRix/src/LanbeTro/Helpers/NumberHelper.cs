using System;
using System.Globalization;

namespace LanbeTro.Helpers
{
    public static class NumberHelper
    {
        /// <summary>
        /// Reads a hex id such as "0x00c3", "0X00C3" or "c3". Null, empty or malformed text, or a
        /// value past uint, gives 0.
        /// </summary>
        public static uint ConvertHexStringToUint(string hex)
        {
            uint value = 0;

            if (string.IsNullOrWhiteSpace(hex))
            {
                return value;
            }

            string digits = hex.Trim();
            if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                digits = digits.Substring(2);
            }

            if (!uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                GarlanixTracer.TraceWarning("ConvertHexStringToUint - not a hex number: {0}", hex);
                value = 0;
            }

            return value;
        }
    }
}
