using System;
using System.Globalization;
using System.Net.Mail;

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

        /// <summary>
        /// True when the text is one plain email address ("name@host"), with no display name
        /// and no surrounding blanks.
        /// </summary>
        public static bool IsValidEmail(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            try
            {
                return new MailAddress(text).Address == text;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
