/*
 * Checks that the onboarding browser's request handler lets a local tutorial page load but stops
 * navigation to a web address.
 */
using CefSharp;
using FenleRix.Controls.Onboarding;
using Xunit;

namespace FenleRix.Tests
{
    public class TutorialsTests
    {
        private class Request : IRequest
        {
            public string Url { get; set; }
        }

        [Theory]
        [InlineData("file:///C:/Plugins/Flow/Flow_Onboarding/index.html#locale=en&mouse=0x000B023&os=windows", false)]
        [InlineData("https://www.fenlerix.example/flow", true)]
        public void OnboardingBrowserStaysOnTutorialPages(string url, bool cancelled)
        {
            // A true result from OnBeforeBrowse means the navigation is cancelled, so the local
            // file expects false.
            Assert.Equal(cancelled, new CefBrowserRequestHandler().OnBeforeBrowse(null, new Request { Url = url }, false, false));
        }
    }
}
