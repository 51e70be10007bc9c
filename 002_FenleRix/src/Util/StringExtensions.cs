using System;
using System.Globalization;

namespace FenleRix.Util
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads a task id written in decimal ("156") or in hex with a 0x prefix ("0x009c").
        /// Surrounding blanks are ignored; anything else, or null, gives 0.
        /// </summary>
        public static int TryParseGenericStringToInt32(this string text)
        {
            int value;

            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            string trimmed = text.Trim();
            if (trimmed.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(trimmed.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) ? value : 0;
            }

            return int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
