using CefSharp;
using LanbeTro;
using System;
using System.Diagnostics;

namespace FenleRix.Controls.Onboarding
{
    /// <summary>
    /// Keeps the onboarding browser on the tutorial's own local pages. A navigation to any other
    /// address is cancelled; when the user clicked a link to it, it opens in the default browser
    /// instead.
    /// </summary>
    public class CefBrowserRequestHandler : IRequestHandler
    {
        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IRequest request, bool userGesture, bool isRedirect)
        {
            Uri uri;
            if (Uri.TryCreate(request.Url, UriKind.Absolute, out uri) && uri.IsFile)
            {
                return false;
            }
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] OnBeforeBrowse() - not a tutorial page, cancelled: {0}", request.Url));
            if (userGesture && uri != null && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
            return true;
        }
    }
}
