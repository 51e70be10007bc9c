using System;
using System.Diagnostics;
using System.Windows.Controls;
using LanbeTro;

namespace FenleRix.Util
{
    public static class HyperlinkButtonClickHelper
    {
        /// <summary>
        /// Opens the web address of a link button in the default browser: its Tag when set,
        /// otherwise its content. Only http and https addresses are opened.
        /// </summary>
        public static void ProcessClick(object sender)
        {
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            string url = button.Tag as string;
            if (string.IsNullOrWhiteSpace(url))
            {
                url = button.Content?.ToString();
            }

            if (string.IsNullOrWhiteSpace(url) ||
                !(url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
            {
                GarlanixTracer.TraceWarning("ProcessClick - not a web address: {0}", url);
                return;
            }

            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("ProcessClick - Exception : " + ex.Message);
            }
        }
    }
}
