// Stand-in for the embedded Chromium browser's store of objects bound into pages
// (CefSharp.Internals.JavascriptObjectRepository). It keeps the registered objects by name;
// no page script ever reaches them, as there is no browser engine behind the stand-in.
using System;
using System.Collections.Generic;

namespace CefSharp.Internals
{
    /// <summary>
    /// Objects registered for the pages of one browser, by the name the page script uses.
    /// </summary>
    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        /// <summary>
        /// Registers the object under the name; a name can be registered once, and only while
        /// legacy binding is enabled.
        /// </summary>
        public void Register(string name, object objectToBind)
        {
            if (!CefSharpSettings.LegacyJavascriptBindingEnabled)
            {
                throw new InvalidOperationException("Legacy Javascript binding is disabled: set CefSharpSettings.LegacyJavascriptBindingEnabled before registering objects.");
            }
            if (objectToBind == null)
            {
                throw new ArgumentNullException(nameof(objectToBind));
            }
            _objects.Add(name, objectToBind);
        }
    }
}
