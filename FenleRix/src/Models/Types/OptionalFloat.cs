/*
 * Reads and writes an optional float stored as a named attribute in an XML attribute array,
 * matching names exactly. GetValue gives null when the array is null, no attribute matches, or the
 * first match fails to parse.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace FenleRix.Models.Types
{
    public class OptionalFloat
    {
        public static float? GetValue(XmlAttribute[] OptionalAttributes, string Name)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    if (OptionalAttributes[i].Name == Name)
                    {
                        float value;
                        if (float.TryParse(OptionalAttributes[i].Value, out value))
                        {
                            return value;
                        }
                        else
                        {
                            // Only the first attribute with this name is tried, so a later
                            // duplicate is never read.
                            break;
                        }
                    }
                }
            }

            return null;
        }

        public static bool SetValue(XmlAttribute[] OptionalAttributes, string Name, float? Value)
        {
            if (OptionalAttributes != null)
            {
                for (int i = 0; i < OptionalAttributes.Length; i++)
                {
                    // A null Value writes nothing and returns false, and a missing attribute is
                    // never added.
                    if (OptionalAttributes[i].Name == Name && Value != null)
                    {
                        // Both this formatting and the parse above use the current culture, so 1.5
                        // may be written as "1,5".
                        OptionalAttributes[i].Value = String.Format("{0}", Value.Value);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
