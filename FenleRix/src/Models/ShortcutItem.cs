using System.Diagnostics;
using System.IO;

namespace FenleRix.Models
{
    /// <summary>
    /// An application that can be given its own profile: the path of its executable and the name
    /// shown for it (the file's description, else its file name).
    /// </summary>
    public class ShortcutItem
    {
        public ShortcutItem(string fullPath)
        {
            FullPath = fullPath;
            string description = File.Exists(fullPath) ? FileVersionInfo.GetVersionInfo(fullPath).FileDescription : null;
            Name = string.IsNullOrWhiteSpace(description) ? Path.GetFileNameWithoutExtension(fullPath) : description.Trim();
        }

        public string Name { get; private set; }

        public string FullPath { get; private set; }
    }
}
