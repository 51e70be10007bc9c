// Stand-in for the embedded Chromium browser's request handling types (CefSharp.IRequestHandler
// and what it is handed). The stand-in browser asks its RequestHandler before each navigation.
namespace CefSharp
{
    /// <summary>
    /// The browser a handler is asked about.
    /// </summary>
    public interface IWebBrowser
    {
        string Address { get; }
    }

    /// <summary>
    /// A request the browser is about to make.
    /// </summary>
    public interface IRequest
    {
        string Url { get; }
    }

    /// <summary>
    /// Decides on the browser's navigations.
    /// </summary>
    public interface IRequestHandler
    {
        /// <summary>
        /// Called before the browser navigates to request.Url; returning true cancels the
        /// navigation.
        /// </summary>
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IRequest request, bool userGesture, bool isRedirect);
    }

    /// <summary>
    /// Raised when the browser has finished loading a frame.
    /// </summary>
    public class FrameLoadEndEventArgs : System.EventArgs
    {
        public FrameLoadEndEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
