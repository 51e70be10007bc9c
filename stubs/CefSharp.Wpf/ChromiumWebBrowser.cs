// Stand-in for the embedded Chromium browser's WPF control (CefSharp.Wpf.ChromiumWebBrowser),
// which no registry serves here. It renders nothing and runs no script: it keeps its Address,
// asks its RequestHandler before each navigation and then reports the load as finished
// (IsLoading, FrameLoadEnd), as the browser would once the page has loaded.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp.Internals;

namespace CefSharp.Wpf
{
    /// <summary>
    /// A browser control that shows the page at Address.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser, IDisposable
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser),
                new PropertyMetadata(null, OnAddressChanged));

        private readonly JavascriptObjectRepository _javascriptObjectRepository = new JavascriptObjectRepository();
        private bool _disposed;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>
        /// The address of the page; setting it loads the page.
        /// </summary>
        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>
        /// True from the start of a navigation until its FrameLoadEnd.
        /// </summary>
        public bool IsLoading { get; private set; }

        public IRequestHandler RequestHandler { get; set; }

        /// <summary>
        /// Makes the object available to the pages under the name.
        /// </summary>
        public void RegisterJsObject(string name, object objectToBind)
        {
            _javascriptObjectRepository.Register(name, objectToBind);
        }

        /// <summary>
        /// Runs the script in the page; there is no script engine behind the stand-in, so
        /// nothing runs.
        /// </summary>
        public void ExecuteScriptAsync(string script)
        {
        }

        /// <summary>
        /// Loads the current address again.
        /// </summary>
        public void Reload()
        {
            Load(Address);
        }

        /// <summary>
        /// Opens the developer tools; the stand-in has none.
        /// </summary>
        public void ShowDevTools()
        {
        }

        public void Dispose()
        {
            _disposed = true;
            IsLoading = false;
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChromiumWebBrowser)d).Load((string)e.NewValue);
        }

        private void Load(string url)
        {
            if (_disposed || string.IsNullOrEmpty(url))
            {
                return;
            }
            if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, new Request(url), false, false))
            {
                return;
            }
            IsLoading = true;
            // The load ends after the current work on the UI thread, as a real page load would.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (_disposed || !IsLoading)
                {
                    return;
                }
                IsLoading = false;
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(url));
            }));
        }

        private class Request : IRequest
        {
            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; private set; }
        }
    }
}
