using System;
using System.Diagnostics;
using System.IO;
using Calbelia;

namespace LanbeTro.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Opens the local help page &lt;SystemPath&gt;\help\&lt;culture&gt;\&lt;filename&gt;.html,
        /// trying the full culture ("fr-CA"), then the language ("fr"), then "en". Returns the path
        /// opened, or null when no page exists or it cannot be opened.
        /// </summary>
        public static string OpenGenericHelpPage(string filename)
        {
            GarlanixTracer.TraceInformation("OpenGenericHelpPage({0})", filename);

            CultureObject culture = CultureHelper.Instance.CultureObject;

            foreach (string folder in new[] { culture.FullNameCode, culture.LanguageCode, "en" })
            {
                string path = String.Format("{0}\\help\\{1}\\{2}.html", SpecialFolder.SystemPath, folder, filename);
                if (!File.Exists(path))
                {
                    continue;
                }

                try
                {
                    Process.Start(path);
                    return path;
                }
                catch (Exception ex)
                {
                    GarlanixTracer.TraceError("OpenGenericHelpPage - Exception : " + ex.Message);
                    return null;
                }
            }

            GarlanixTracer.TraceWarning("No help page {0} found", filename);
            return null;
        }
    }
}
