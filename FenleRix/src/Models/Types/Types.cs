/*
 * Static helpers that read and write typed values held as named XmlAttribute entries. Each
 * GetValue scans for the first attribute whose qualified Name equals the given name exactly, so
 * "x:minver" does not match "minver". It returns null for a null array or a missing name, and the
 * Boolean, Int32 and Double versions also return null for unparsable text. Each SetValue only
 * overwrites an attribute that already exists and returns true when it wrote one. It never adds an
 * attribute, and a null value changes nothing and returns false.
 */
namespace FenleRix.Models.Types
{
    using System;
    using System.Xml;

    public class OptionalBoolean
    {
        public static bool? GetValue(XmlAttribute[] OptionalAttributes, string Name)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        bool temp;

                        // TryParse accepts "true" or "False" in any letter case, with surrounding
                        // whitespace trimmed; "0" and "1" are then checked by hand.
                        if (Boolean.TryParse(OptionalAttributes[i].Value, out temp))
                        {
                            return temp;
                        }
                        if (OptionalAttributes[i].Value == "0")
                        {
                            return false;
                        }
                        if (OptionalAttributes[i].Value == "1")
                        {
                            return true;
                        }
                        // Stops at the first attribute with this name even when its text is
                        // unparsable, such as "yes", giving null rather than checking later
                        // duplicates.
                        break;
                    }
                }
            }
            return null;
        }

        public static bool SetValue(XmlAttribute[] OptionalAttributes, string Name, bool? Value)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        if (Value != null)
                        {
                            // Writes "True" or "False", which GetValue reads back through
                            // TryParse.
                            OptionalAttributes[i].Value = string.Format("{0}", Value.Value);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    public class OptionalHexInt32
    {
        public static int? GetValue(XmlAttribute[] OptionalAttributes, string Name)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        string tmp = OptionalAttributes[i].Value;
                        // Only a lowercase "0x" is stripped. Unlike the other helpers, unparsable
                        // text such as "0x1g" throws FormatException instead of returning null.
                        if (tmp.StartsWith("0x"))
                        {
                            tmp = tmp.Substring(2, tmp.Length - 2);
                        }
                        return int.Parse(tmp, System.Globalization.NumberStyles.HexNumber);
                    }
                }
            }
            return null;
        }

        public static bool SetValue(XmlAttribute[] OptionalAttributes, string Name, int? Value)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        if (Value != null)
                        {
                            // Writes lowercase hex with no padding: 255 gives "0xff", and -1 gives
                            // "0xffffffff", which parses back to -1.
                            OptionalAttributes[i].Value = string.Format("0x{0:x}", Value.Value);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    public class OptionalInt32
    {
        public static int? GetValue(XmlAttribute[] OptionalAttributes, string Name)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        int value;

                        // Decimal only, using the current culture, so "0x10" and values that
                        // overflow, such as "3000000000", give null.
                        if (int.TryParse(OptionalAttributes[i].Value, out value))
                        {
                            return value;
                        }
                        break;
                    }
                }
            }
            return null;
        }

        public static bool SetValue(XmlAttribute[] OptionalAttributes, string Name, int? Value)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        if (Value != null)
                        {
                            // Formatted with the current culture, which for an int is its digits
                            // and the culture's negative sign.
                            OptionalAttributes[i].Value = string.Format("{0}", Value.Value);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    public class OptionalDouble
    {
        public static double? GetValue(XmlAttribute[] OptionalAttributes, string Name)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        double value;

                        // NumberStyles.Number allows group separators and a decimal point but no
                        // exponent, so "1,000.5" gives 1000.5 while "1e3" gives null.
                        if (double.TryParse(OptionalAttributes[i].Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value))
                        {
                            return value;
                        }
                        break;
                    }
                }
            }
            return null;
        }

        public static bool SetValue(XmlAttribute[] OptionalAttributes, string Name, double? Value)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        if (Value != null)
                        {
                            // The invariant culture always writes '.' as the decimal point, so 6.1
                            // is stored as "6.1" and reads back the same on any locale.
                            OptionalAttributes[i].Value = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", Value.Value);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
