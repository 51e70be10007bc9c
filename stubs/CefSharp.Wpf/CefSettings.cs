// Stand-in for the embedded Chromium browser's WPF settings class (CefSharp.Wpf.CefSettings).
namespace CefSharp.Wpf
{
    /// <summary>
    /// Settings of the WPF browser, handed to Cef.Initialize.
    /// </summary>
    public class CefSettings : CefSettingsBase
    {
    }
}
