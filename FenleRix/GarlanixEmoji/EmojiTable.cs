using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GarlanixEmoji
{
    /// <summary>
    /// Reads the emoji table shipped in this assembly (Data/EmojiTable.txt): tab-separated lines,
    /// '#' lines and blank lines skipped. A line that starts with a tab keeps an empty first field.
    /// </summary>
    internal static class EmojiTable
    {
        internal static List<string[]> ReadRows()
        {
            List<string[]> rows = new List<string[]>();
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GarlanixEmoji.EmojiTable.txt"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    rows.Add(line.Split('\t'));
                }
            }
            return rows;
        }

        /// <summary>
        /// The text of a sequence of hex code points, e.g. "1F44B 1F3FB".
        /// </summary>
        internal static string TextOf(string sequence)
        {
            return string.Concat(sequence.Split(' ').Select(cp => char.ConvertFromUtf32(System.Convert.ToInt32(cp, 16))));
        }
    }
}
