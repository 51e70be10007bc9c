/*
 * Shows HTML onboarding tutorials for a device inside an embedded Chromium browser and reports
 * what the page asks for. LoadOnboardingTutorial picks a folder for the tutorial kind, or takes
 * the caller's, and FormatOnboardingPath turns it into an absolute index.html address whose
 * fragment carries locale, mouse id, an optional region flag and the OS. Open does nothing after a
 * failed load; otherwise it marks the control open and polls until the page finishes loading, then
 * fades it in. Close, done and back commands fade the layer out and raise OnboardingCommand, and
 * FadeOut_Completed then clears the open flag and reloads the page. OnBoardingDisplayed separately
 * keeps a per-device seen flag in the current user's registry.
 */
using CefSharp;
using CefSharp.Wpf;
using LanbeTro;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FenleRix.Controls
{
    public partial class OnboardingCtl : UserControl
    {
        /// <summary>
        /// Set only by a successful LoadOnboardingTutorial, together with CurrentDeviceId and
        /// CurrentExtId; a failed load leaves all three as they were.
        /// </summary>
        public OnboardingTutorials CurrentOnboardingTutorial;
        public uint CurrentDeviceId = 0;
        public uint CurrentExtId = 0;
        /// <summary>
        /// True after the last LoadOnboardingTutorial failed; while it is set, Open returns without
        /// showing anything, and the next successful load clears it.
        /// </summary>
        public bool LoadingFailedDontLaunch = false;
        /// <summary>
        /// Raised by CloseWindow with Close, Done or Back and an empty string, or by HandleCommand
        /// with Navigate and the page's url.
        /// </summary>
        public event EventHandler OnboardingCommand;

        public static readonly DependencyProperty IsOnboardingOpenProperty =
            DependencyProperty.Register("IsOnboardingOpen", typeof(Boolean), typeof(OnboardingCtl), new PropertyMetadata(false));

        /// <summary>
        /// Set by Open and cleared by FadeOut_Completed; while it is true, further Open calls
        /// return at once.
        /// </summary>
        public bool IsOnboardingOpen
        {
            get { return (bool)GetValue(IsOnboardingOpenProperty); }
            set { SetValue(IsOnboardingOpenProperty, value); }
        }

        /// <summary>
        /// Taken from OnboardingLayer's resources in the constructor; any of them may be null if
        /// the resource is absent, and each use checks for that.
        /// </summary>
        private Storyboard _fadeOutFastStoryboard;
        private Storyboard _fadeOutStoryboard;
        private Storyboard _fadeInStoryboard;
        /// <summary>
        /// Polls the browser every 500 ms after Open until the page has stopped loading.
        /// </summary>
        private DispatcherTimer _cefLoadingTimer = new DispatcherTimer();

        private const string FENLERIX_REGISTRY_PATH = "SOFTWARE\\Calbelia\\FenleRix";
        private const string ONBOARDING_REGISTRY_PATH = FENLERIX_REGISTRY_PATH + "\\onboarding";
        /// <summary>
        /// Last result of OnBoardingDisplayed, returned again when a registry call throws.
        /// </summary>
        private bool _onboardingDisplayed = false;

        public OnboardingCtl()
        {
            DataContext = this;

            // Cef is set up once per process, and later instances find it initialized and skip
            // this block. Dispatcher.Invoke runs the setup synchronously on the application's
            // dispatcher thread, so it finishes before InitializeComponent builds the browser
            // element.
            if (!Cef.IsInitialized)
            {
                // this needs to be called from a single STA thread for all instances.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CefSettings settings = new CefSettings();
                    CefSharpSettings.ShutdownOnExit = true;
                    CefSharpSettings.WcfTimeout = TimeSpan.Zero;
                    settings.LogSeverity = LogSeverity.Disable;
                    Cef.Initialize(settings, true, false);
                });
            }

            InitializeComponent();

            //http://stackoverflow.com/questions/14726557/how-to-get-an-event-that-a-storyboard-has-finished
            //This did not work with a local variable
            _fadeInStoryboard = OnboardingLayer.TryFindResource("FadeInStoryboard") as Storyboard;
            _fadeOutStoryboard = OnboardingLayer.TryFindResource("FadeOutStoryboard") as Storyboard;
            _fadeOutFastStoryboard = OnboardingLayer.TryFindResource("FadeOutFastStoryboard") as Storyboard;

            // Registered in the constructor, before LoadOnboardingTutorial ever sets an address,
            // so pages loaded later can find the object under the name NativeOnboarder.
            CefBrowser.RegisterJsObject("NativeOnboarder", new CallbackObjectForJs(this));
            _cefLoadingTimer.Interval = TimeSpan.FromMilliseconds(500);
            _cefLoadingTimer.Tick += _cefLoadingTimer_Tick;

            if (!Cef.IsInitialized)
            {
                Cef.Initialize();
            }
            Application.Current.Exit += OnAppExit;
        }

        /// <summary>
        /// Runs on application exit; any exception from disposing the browser is swallowed so
        /// shutdown is not interrupted.
        /// </summary>
        public void OnAppExit(object sender, EventArgs e)
        {
            //We need to be sure everything is shut down
            try
            {
                CefBrowser.Dispose();
            }
            catch { }
        }


        /// <summary>
        /// Maps a command string to an action; matching is exact and case-sensitive, and any other
        /// string throws. Close, done and back go through Dispatcher.Invoke, which runs CloseWindow
        /// synchronously on this control's thread, so the storyboard and the event start there even
        /// when the caller is on another thread. Navigate raises OnboardingCommand directly on the
        /// caller's thread.
        /// </summary>
        public void HandleCommand(string command, JToken parameters = null)
        {
            switch (command)
            {
                case "close":
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        CloseWindow(OnboardingCommandEnum.Close);
                    }));
                    break;
                case "done":
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        CloseWindow(OnboardingCommandEnum.Done);
                    }));
                    break;
                case "back":
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        CloseWindow(OnboardingCommandEnum.Back);
                    }));
                    break;
                case "navigate":
                    {
                        // Requires parameters with a "url" entry; its text is passed unchanged to
                        // listeners.
                        string url = parameters["url"].ToString();
                        OnboardingCommand.Invoke(this, new OnboardingCommandEventArgs(OnboardingCommandEnum.Navigate, url));
                    }
                    break;
                default:
                    throw new Exception("Not a recognized command!");
            }
        }

        /// <summary>
        /// Writes deviceId in upper-case hex after a fixed "0x000" prefix, and appends extId only
        /// when it is non-zero, with default decimal formatting. For example, deviceId 0xB012 with
        /// extId 0 gives "mouse=0x000B012"; with extId 26 it gives "mouse=0x000B012_0x00026".
        /// </summary>
        private string GetMouseParameterString(uint deviceId, uint extId)
        {
            StringBuilder retVal = new StringBuilder(String.Format("mouse=0x000{0}", String.Format("{0:x}", deviceId).ToUpper()));
            if (extId != 0)
            {
                retVal.Append(String.Format("_0x000{0}", extId));
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Returns true only when the index.html file exists and an address was built; either
        /// failure sets LoadingFailedDontLaunch and returns false. Exceptions inside the try block
        /// are traced, not rethrown, and then surface as one of those failures.
        /// </summary>
        public bool LoadOnboardingTutorial(OnboardingTutorials tutorial, uint deviceId, uint extId, string path = null)
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] LoadOnboardingTutorial() - Tutorial: {0}, device: {1}, extId: {2}, path: {3}", tutorial, deviceId, extId, path));
            string srcOnboardingPath = null;
            string urlString = null;
            try
            {
                switch (tutorial)
                {
                    case OnboardingTutorials.Flow:
                        {
                            srcOnboardingPath = @"\Flow\Flow_Onboarding";
                        }
                        break;
                    case OnboardingTutorials.FlowDisabled:
                        {
                            srcOnboardingPath = @"\Flow\FlowDisabled_Onboarding";
                        }
                        break;
                    case OnboardingTutorials.GeneralDevices:
                        {
                            // This is the only path that climbs out of the plugin folder. deviceId
                            // is lower-case hex without "0x", e.g. 0xB012 gives
                            // "\..\..\..\Devices\b012\Onboarding".
                            srcOnboardingPath = String.Format(@"\..\..\..\Devices\{0:x}\Onboarding", deviceId);
                        }
                        break;
                    case OnboardingTutorials.Trava:
                        {
                            srcOnboardingPath = @"\Onboarding\0x0006B350\onboarding";
                        }
                        break;
                    case OnboardingTutorials.DuoLink:
                        {
                            srcOnboardingPath = @"\Onboarding\DuoLink\onboarding";
                        }
                        break;
                    // Other tutorial values leave the relative path null; unless path is given,
                    // FormatOnboardingPath then targets index.html directly in the plugins folder.
                    default:
                        {
                        }
                        break;
                }
                //Override the path IF we passed it in
                if (path != null)
                {
                    srcOnboardingPath = path;
                }

                // Passed by ref: on return, srcOnboardingPath holds the absolute index.html path
                // that the existence check below tests.
                urlString = FormatOnboardingPath(deviceId, extId, ref srcOnboardingPath);
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceError(e.ToString());
            }

            // File.Exists also returns false for null, or for an incomplete path left by an
            // exception above.
            if (!File.Exists(srcOnboardingPath))
            {
                GarlanixTracer.TraceError(String.Format("[Error][Onboarding] Can't find HTML file at {0}. Breaking out and setting the failed flag", srcOnboardingPath));
                LoadingFailedDontLaunch = true;
                return false;
            }
            // urlString is null here only if the try block threw after the file path was already
            // complete.
            if (urlString != null)
            {
                GarlanixTracer.TraceInformation(String.Format("[Onboarding] in LoadOnboardingTutorial(). HTML Navigation to:{0}", urlString));
                CefBrowser.Address = urlString;

                CurrentDeviceId = deviceId;
                CurrentExtId = extId;
                CurrentOnboardingTutorial = tutorial;
                LoadingFailedDontLaunch = false;
                // Started right after the address changes, when the resource was found; the
                // fade-in waits for Open and for loading to end.
                if (null != _fadeOutFastStoryboard)
                {
                    _fadeOutFastStoryboard.Begin();
                }
                return true;
            }
            else
            {
                GarlanixTracer.TraceError("[Error][Onboarding] srcOnboardingPath is null.");
                LoadingFailedDontLaunch = true;
                return false;
            }
        }

        /// <summary>
        /// Example result:
        /// "&lt;plugins&gt;\Flow\Flow_Onboarding\index.html#locale=fr&amp;mouse=0x000B012&amp;os=windows".
        /// When the geo id matches, "&amp;calvara" goes just before "&amp;os".
        /// </summary>
        private string FormatOnboardingPath(uint deviceId, uint extId, ref string srcOnboardingPath)
        {
            string appPrefix = $"{global::Calbelia.SpecialFolder.GetFolderPath(global::Calbelia.SpecialFolder.SpecialFolderId.AppPlugins)}";
            srcOnboardingPath = $"{appPrefix}{srcOnboardingPath}";
            // Must run before index.html is appended, because it scans the localization subfolder
            // of the tutorial folder itself.
            string localePath = $"locale={BuildLanguageCultureCode($@"{srcOnboardingPath}\localization")}";
            srcOnboardingPath = $@"{srcOnboardingPath}\index.html";

            //Get the proper parameters
            string mouseParameterString = GetMouseParameterString(deviceId, extId);
            string osParameterString = "os=windows";
            var geoID = RegionHelper.GetUserGeoId();
            string calvaraPosfix = "";
            // Check if the current region id is 122 which is Japan, and set the flag
            if (GEOID.GEO_ID_JAPAN == geoID)
                calvaraPosfix = "&calvara";

            return $@"{srcOnboardingPath}#{localePath}&{mouseParameterString}{calvaraPosfix}&{osParameterString}";
        }

        /// <summary>
        /// Picks the locale from .js files in the given folder whose names contain the current
        /// language code. When several match, the first whose name contains the upper-cased culture
        /// code wins. Otherwise the first language match is used, in Directory.GetFiles order,
        /// which .NET does not guarantee. A missing folder or no match yields "en". For example,
        /// with language "fr", culture "ca" and files localization-fr.js and localization-fr-CA.js,
        /// the result is "fr-CA".
        /// </summary>
        private string BuildLanguageCultureCode(string srcOnboardingPath)
        {
            List<string> languageFiles = new List<string>();
            string languageCode = CultureHelper.Instance.CultureObject.LanguageCode;
            string cultureCode = CultureHelper.Instance.CultureObject.CultureCode;
            GarlanixTracer.TraceInformation($"[Onboarding] Localization - In BuildLanguageCultureCode() -- LanguageCode: {languageCode}, CultureCode:{cultureCode}");

            if (Directory.Exists(srcOnboardingPath))
            {
                // Language matching is a case-sensitive substring test on the file name, and the
                // extension must be exactly "js".
                languageFiles = Directory.GetFiles(srcOnboardingPath)
                            .ToList()
                            .Where(x => x.Split('\\').Last().Contains(languageCode) && x.Split('.').Last().Equals("js"))
                            .ToList();

                if (languageFiles.Count > 1)
                {
                    GarlanixTracer.TraceInformation($"[Onboarding] Localization - got more than 1 file with that language. Language list: {String.Join(", ", languageFiles.ToArray())}");

                    var cultureFiles = languageFiles.Where(x => x.Split('\\').Last().Contains(cultureCode.ToUpper())).ToList();
                    if (cultureFiles.Count != 0)
                    {
                        GarlanixTracer.TraceInformation($"[Onboarding] Localization - got at least 1 file with culture code {cultureCode}. Culture list: {String.Join(", ", cultureFiles.ToArray())}");
                        return PruneFileNameToCultureCode(cultureFiles[0]);
                    }
                }
            }

            if (languageFiles.Count == 0)
            {
                GarlanixTracer.TraceError($"[Onboarding] Localization - Did not find any language file that matches this code! {languageCode} "
                    + $"  -- Returning English.");
                return "en";
            }
            return PruneFileNameToCultureCode(languageFiles[0]);
        }

        /// <summary>
        /// Strips the directory and every "localization-" and ".js", so "...\localization-fr-CA.js"
        /// becomes "fr-CA".
        /// </summary>
        private string PruneFileNameToCultureCode(string fileName)
        {
            return fileName.Split('\\').Last().Replace("localization-", "").Replace(".js", "");
        }

        /// <summary>
        /// Starts the fade-out first, then tells listeners how the onboarding ended, with an empty
        /// string as the event's text.
        /// </summary>
        private void CloseWindow(OnboardingCommandEnum onboardingClosingParameter = OnboardingCommandEnum.None)
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] CloseWindow()"));
            //This will activate the FadeOut_Completed storyboard event
            if (null != _fadeOutStoryboard)
            {
                _fadeOutStoryboard.Begin();
            }
            // Handler exceptions are only traced, so they never reach HandleCommand.
            try
            {
                OnboardingCommand.Invoke(this, new OnboardingCommandEventArgs(onboardingClosingParameter, ""));
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceError(String.Format("[Onboarding] This happens, don't worry about it! The user probably double clicked close! ex:{0}", e));
            }
        }
        /// <summary>
        /// Removing the FrameLoadEnd handler before adding it keeps a single subscription, however
        /// often Open runs.
        /// </summary>
        public void Open()
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] Open()"));

            if (LoadingFailedDontLaunch)
            {
                return;
            }
            if (IsOnboardingOpen)
            {
                return;
            }
            IsOnboardingOpen = true;

            CefBrowser.FrameLoadEnd -= CefBrowser_FrameLoadEnd;
            CefBrowser.FrameLoadEnd += CefBrowser_FrameLoadEnd;
            _cefLoadingTimer.Start();
        }

        /// <summary>
        /// Only traces; readiness for the fade-in comes from the timer checking IsLoading.
        /// </summary>
        private void CefBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] CefBrowser_FrameLoadEnd()"));
        }

        /// <summary>
        /// The timer is stopped on each tick and restarted only while the page is loading, so the
        /// fade-in begins once, at the first tick after loading ends.
        /// </summary>
        private void _cefLoadingTimer_Tick(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] _cefLoadingTimer_Tick()"));
            // Fading in the browser.
            _cefLoadingTimer.Stop();
            if (CefBrowser.IsLoading)
            {
                GarlanixTracer.TraceInformation(String.Format("[Onboarding] _cefLoadingTimer_Tick() - still loading the page check later"));
                _cefLoadingTimer.Start();
            }
            else
            {
                GarlanixTracer.TraceInformation(String.Format("[Onboarding] _cefLoadingTimer_Tick() - Load complete"));
                App.Current.Dispatcher.Invoke(() =>
                {
                    if (null != _fadeInStoryboard)
                    {
                        _fadeInStoryboard.Begin();
                    }
                });
            }
        }

        /// <summary>
        /// Clearing the flag lets the next Open proceed, and reloading the current address means
        /// that Open shows a freshly loaded page.
        /// </summary>
        private void FadeOut_Completed(object sender, EventArgs e)
        {
            IsOnboardingOpen = false;
            CefBrowser.Reload();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The value name is both ids in lower-case hex joined by "_"; for example, 0xB012 and 0
        /// give "b012_0". With hasSeen true it writes 1 and returns true. Otherwise a stored value
        /// is converted, with non-zero meaning true, and a missing one is written as 0 and returns
        /// false. If the onboarding key does not exist yet, it is created and false is returned
        /// without writing any value, even when hasSeen is true.
        /// </summary>
        public bool OnBoardingDisplayed(uint deviceId, uint ExtendedId, bool hasSeen = false)
        {
            try
            {
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(ONBOARDING_REGISTRY_PATH, true))
                {
                    if (subkey == null)
                    {
                        Registry.CurrentUser.CreateSubKey(ONBOARDING_REGISTRY_PATH);
                        return false;
                    }

                    string deviceIdString = String.Format("{0:x}_{1:x}", deviceId, ExtendedId);
                    if (hasSeen)
                    {
                        subkey.SetValue(deviceIdString, 1);
                        _onboardingDisplayed = true;
                    }
                    else
                    {
                        object deviceFlag = subkey.GetValue(deviceIdString, null);
                        if (deviceFlag != null)
                        {
                            _onboardingDisplayed = Convert.ToBoolean(deviceFlag);
                        }
                        else
                        {
                            subkey.SetValue(deviceIdString, 0, RegistryValueKind.DWord);
                            _onboardingDisplayed = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceError("OnBoardingDisplayed - Exception : " + e.Message);
            }
            // This returns a field. When an exception is caught, the
            // result is whatever an earlier call left there.
            return _onboardingDisplayed;
        }
    }
}
