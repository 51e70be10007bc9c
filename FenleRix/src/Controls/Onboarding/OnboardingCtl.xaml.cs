/*
 * Shows HTML onboarding tutorials in an embedded CefSharp browser and handles their fade-in,
 * fade-out and order. LoadOnboardingTutorial turns a tutorial into a local index.html path. It
 * adds locale, device and OS parameters as a URL fragment, then either points the browser at the
 * page or defers the request into a queue. Open then shows the page once loading has finished.
 * HandleCommand turns page command strings into OnboardingCommand events and then either starts
 * the next queued tutorial or fades the control out. Registry values under the current user record
 * which tutorials have been seen.
 */
using CefSharp;
using CefSharp.Wpf;
using FenleRix.Models;
using FenleRix.Util;
using LanbeTro;
using Calbelia;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FenleRix.Controls.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingCtl.xaml
    /// </summary>
    public partial class OnboardingCtl : UserControl
    {
        /// <summary>
        /// Keeps track of most recent Onboarding tutorial loaded in the CEF browser
        /// </summary>
        public OnboardingTutorials CurrentOnboardingTutorial;

        /// <summary>
        /// Keeps track of most recent DeviceID used in the Onboarding tutorial.
        /// </summary>
        public UInt32 CurrentDeviceId;
        /// <summary>
        /// Keeps track of most recent extended DeviceID used in the Onboarding tutorial.
        /// </summary>
        public UInt32 CurrentExtId;

        /// <summary>
        /// Raised whenever the onboarding control completed its purpose
        /// </summary>
        public event EventHandler OnboardingCommand;

        /// <summary>
        /// Flag that indicates we should not launch onboarding.
        /// </summary>
        public bool LoadingFailedDontLaunch;

		/// <summary>
		/// The constructor looks these storyboards up in OnboardingLayer's resources, so any of
		/// them is null if its resource is missing; every use checks first.
		/// </summary>
		private Storyboard _fadeOutFastStoryboard;
		private Storyboard _fadeOutStoryboard;
        private Storyboard _fadeInStoryboard;
        private Storyboard _crossFadeStoryboard;

		// Our corner timer
		private readonly DispatcherTimer _cefLoadingTimer = new DispatcherTimer();


		// Keeps track of whether the most recent onboarding tutorial is optional or not. It's a stopgap measure to stop
		// an active system onboarding  tutorial, e.g. from being interrupted or blocked by the 'skip' functionality.
        private bool _isLoadedOnboardingOptional;
        /// <summary>
        /// Value name that HasSeenDuolinkTutorial reads and writes under the user key it opens: 1
        /// once the DuoLink tutorial has been opened, 0 once it has been queried and not seen.
        /// </summary>
        private const string _duolinkTutorialViewedRegistryKey = "duolink_tutorial_viewed";
        
        /// <summary>
        /// Tutorials deferred while another one is current. LoadOnboardingTutorial adds at most one
        /// entry per tutorial type, and LoadNextOnboarding takes entries oldest first after a
        /// closing command.
        /// </summary>
        private readonly Queue<OnboardingQueueObject> _onboardingQueue = new Queue<OnboardingQueueObject>();

        /// <summary>
        /// True from a successful Open() until FadeOut_Completed runs, or until LoadNextOnboarding
        /// clears it to chain the next tutorial. While it is true, Open() does nothing and new
        /// direct requests are considered for deferral.
        /// </summary>
        public bool IsOnboardingOpen
        {
            get { return (bool) GetValue(IsOnboardingOpenProperty); }
            set { SetValue(IsOnboardingOpenProperty, value); }
        }
        public static readonly DependencyProperty IsOnboardingOpenProperty = DependencyProperty.Register("IsOnboardingOpen", typeof(bool), typeof(OnboardingCtl), new PropertyMetadata(false));

        public OnboardingCtl()
        {
            try
            {               
                DataContext = this;

                // CEF can be initialized only once per process, so the first control created does
                // it on the application's dispatcher thread; later instances reuse that runtime.
                if (!Cef.IsInitialized)
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        var settings = new CefSettings();
                        // ShutdownOnExit has CefSharp shut the runtime down when the application
                        // exits. The legacy binding flag is what lets RegisterJsObject below
                        // expose an object to page script.
                        CefSharpSettings.ShutdownOnExit = true;
                        CefSharpSettings.WcfTimeout = TimeSpan.Zero;
                        CefSharpSettings.LegacyJavascriptBindingEnabled = true;
                        settings.LogSeverity = LogSeverity.Disable;
                        Cef.Initialize(settings);
                    });
                }

                // InitializeComponent must run before the storyboard lookups and browser setup,
                // because OnboardingLayer and CefBrowser are created by it.
                InitializeComponent();

                _fadeInStoryboard = OnboardingLayer.TryFindResource("FadeInStoryboard") as Storyboard;
                _fadeOutStoryboard = OnboardingLayer.TryFindResource("FadeOutStoryboard") as Storyboard;
                _fadeOutFastStoryboard = OnboardingLayer.TryFindResource("FadeOutFastStoryboard") as Storyboard;
                
                _crossFadeStoryboard = OnboardingLayer.TryFindResource("CrossFadeStoryboard") as Storyboard;

                // Exposes a callback object to page script under the name NativeOnboarder; it is
                // handed this control.
                CefBrowser.RegisterJsObject("NativeOnboarder", new CallbackObjectForJs(this));

                CefBrowser.RequestHandler = new CefBrowserRequestHandler();
                                
                // The timer polls every 500 ms while the browser is still loading, so the fade-in
                // starts only once the page is ready. Open() starts it.
                _cefLoadingTimer.Interval = TimeSpan.FromMilliseconds(500);
                _cefLoadingTimer.Tick += _cefLoadingTimer_Tick;
                // Marking right-button events handled in the preview phase keeps them from
                // reaching the browser.
                CefBrowser.PreviewMouseRightButtonDown += CefBrowser_PreviewMouseRightButton;
                CefBrowser.PreviewMouseRightButtonUp += CefBrowser_PreviewMouseRightButton;

                Application.Current.Exit += OnAppExit;
            }
            catch (Exception ex)
            {
                // A failure during setup is traced and swallowed, which can leave the storyboards,
                // timer or browser hooks partly unset.
                GarlanixTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Disposes the browser when the application exits. Exceptions are only traced, so shutdown
        /// continues.
        /// </summary>
        public void OnAppExit(object sender, EventArgs e)
        {
            try
            {
                if (CefBrowser != null)
                {
                    CefBrowser.Dispose();
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Dispatches a command string. close, done and back notify listeners and then try to start
        /// a queued tutorial. proceed only notifies and closes. navigate forwards a url without
        /// closing, and any other string throws. The control fades out only on a closing command
        /// when no queued tutorial was started.
        /// </summary>
        public void HandleCommand(string command, JToken parameters = null)
        {
            bool closingCommand = false;
            bool closingWindow = false;
            bool gotMoreTutorials = false;

            switch (command)
            {
                case "close":
                    {
                        closingCommand = true;
                        closingWindow = true;
                        // Listeners are notified through the control's dispatcher, so handlers run
                        // on its thread even if this method is entered from another thread.
                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
                            {
                                NotifyListeners(OnboardingCommandEnum.Close);
                            }
                        ));
                        // The device id is sent in lower-case hex, e.g. 45904 becomes "b350"; the
                        // extended id travels in the extra-info object.
                        GarlanixAnalytics.UIToAnalytics.AddEvent("onboarding_closed", CurrentDeviceId.ToString("x"), "flow", "", "", "", new ExtIDDeviceExtraInfo(CurrentExtId));
                        break;
                    }
                case "done":
                    {
                        closingCommand = true;
                        closingWindow = true;
                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() => NotifyListeners(OnboardingCommandEnum.Done)));
                        GarlanixAnalytics.UIToAnalytics.AddEvent("onboarding_completed", CurrentDeviceId.ToString("x"), "flow", "", "", "", new ExtIDDeviceExtraInfo(CurrentExtId));
                        break;
                    }
                case "back":
                    {
                        closingCommand = true;
                        closingWindow = true;
                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
                        NotifyListeners(OnboardingCommandEnum.Back)));
                        break;
                    }
                case "proceed":
                    {
                        // proceed leaves closingCommand false, so the queue is not consulted and
                        // the control always fades out.
                        closingWindow = true;
                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => NotifyListeners(OnboardingCommandEnum.Proceed)));
                        break;
                    }
                case "navigate":
                    {
                        // navigate raises the event directly on the calling thread, without
                        // NotifyListeners' exception guard. It is skipped when there are no
                        // parameters or no listeners, and the url is read from parameters["url"].
                        if (parameters != null && OnboardingCommand != null)
                        {
                            var url = ((JToken)parameters["url"]).ToString();
                            OnboardingCommand(this, new OnboardingCommandEventArgs(OnboardingCommandEnum.Navigate, url));
                        }
                        break;
                    }
                default:
                    {
                        // Unrecognized commands throw to the caller, and nothing after the switch
                        // runs.
                        throw new Exception("Not a recognized command!");
                    }
            }
            if (closingCommand)
            {
                // A queued tutorial, if one is waiting, is loaded and opened in place of closing.
                gotMoreTutorials = LoadNextOnboarding();
            }

            if (closingWindow && !gotMoreTutorials)
            {
                // Resetting to None means later direct requests are no longer deferred because of
                // this tutorial.
                CurrentOnboardingTutorial = OnboardingTutorials.None;

                Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (CloseWindow));
            }
        }

        /// <summary>
        /// Builds the device part of the URL fragment. The name is keyboard when the main window's
        /// loaded device type is 0 and mouse otherwise, including the default 3 used when no device
        /// is loaded. The id follows as upper-case hex after a fixed "0x000" prefix: deviceId 45904
        /// with extId 0 gives "mouse=0x000B350", and a non-zero extId appends "_0x000" plus its
        /// hex.
        /// </summary>
        private string GetDeviceParameterString(uint deviceId, uint extId)
        {
            byte deviceTransport = 3;

            // For onboarding we fetch the device type (e.g. mouse or keyboard) instead of the transport type (e.g. USB/bluetooth/etc)
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null && mainWindow.LoadedDevice != null)
            {
                deviceTransport = (byte)mainWindow.LoadedDevice.DeviceType;
            }
            
            string deviceString = deviceTransport == 0 ? "keyboard" : "mouse";
            GarlanixTracer.TraceInformation(string.Format("OnBoardingCtrl(): device {0}, actual device type {1}, param to onboading {2}", deviceId, deviceTransport, deviceString));

            StringBuilder param = new StringBuilder(String.Format("{0}=0x000{1}", deviceString, string.Format("{0:x}", deviceId).ToUpper()));
            if (extId != 0)
            {
                param.Append(String.Format("_0x000{0}", string.Format("{0:x}", extId).ToUpper()));
            }
            return param.ToString();
        }
       
        /// <summary>
        /// Resolves the tutorial to an index.html path and URL, then either defers it to the queue
        /// or navigates the browser to it. It returns false when the page file is missing or the
        /// URL could not be built, and sets LoadingFailedDontLaunch so Open() refuses. It returns
        /// true both when the request is queued and when it navigates.
        /// </summary>
        public bool LoadOnboardingTutorial(OnboardingTutorials tutorial, uint deviceId, uint extId, bool isOptional, bool isFromQueu = false, string path = null, bool goToQueue = false, string deviceName = "")
        {
            GarlanixTracer.TraceInformation(string.Format("[Onboarding] LoadOnboardingTutorial() - Tutorial: {0}, device: {1}, extId: {2}, path: {3}", tutorial, deviceId, extId, path));
            string onboardingPath = null;
            string fullUrl = null;

            try
            {
                // Built-in tutorials live under the apps or devices special folder. GeneralDevices
                // uses the device id in lower-case hex as the folder name, e.g. \b350\Onboarding.
                // A tutorial value with no case here leaves the path null unless path is supplied.
                switch (tutorial)
                {
                    case OnboardingTutorials.Flow:
                        {
                            onboardingPath = "\\Flow\\Flow_Onboarding";
                            onboardingPath = String.Format("{0}{1}", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.apps), onboardingPath);
                            break;
                        }
                    case OnboardingTutorials.FlowDisabled:
                        {
                            onboardingPath = "\\Flow\\FlowDisabled_Onboarding";
                            onboardingPath = String.Format("{0}{1}", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.apps), onboardingPath);
                            break;
                        }
                    case OnboardingTutorials.GeneralDevices:
                        {
                            onboardingPath = string.Format(@"\{0:x}\Onboarding", deviceId);
                            onboardingPath = String.Format("{0}{1}", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.devices), onboardingPath);
                            break;
                        }
                    case OnboardingTutorials.Craft:
                    {
                        onboardingPath = "\\Onboarding\\0x0006B350\\onboarding";
                        onboardingPath = String.Format("{0}{1}", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.apps), onboardingPath);
                        break;
                    }
                    case OnboardingTutorials.DuoLink:
                        {
                            onboardingPath = "\\Onboarding\\DuoLink\\onboarding";
                            onboardingPath = String.Format("{0}{1}", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.apps), onboardingPath);
                            break;
                        }
                }

                // A non-blank path overrides the built-in folder for any tutorial.
                if (!String.IsNullOrWhiteSpace(path))
                {
                    onboardingPath = path;
                }

                // FormatOnboardingPath also rewrites onboardingPath to end in index.html, so the
                // File.Exists check below tests the page itself rather than its folder.
                fullUrl = FormatOnboardingPath(deviceId, extId, ref onboardingPath);

                // Only GeneralDevices carries the device name, URL-encoded and appended as one
                // more fragment parameter, e.g. "My Device" adds "&deviceName=My+Device".
                if (tutorial == OnboardingTutorials.GeneralDevices && !string.IsNullOrWhiteSpace(deviceName))
                {
                    deviceName = "deviceName=" + WebUtility.UrlEncode(deviceName);
                    fullUrl = string.Format("{0}&{1}", fullUrl, deviceName);
                }
            }
            catch (Exception ex)
            {
                // After an exception the path or URL may still be null. File.Exists returns false
                // for null, so the checks below report the failure.
                GarlanixTracer.TraceError(ex.ToString());
            }

            if (!File.Exists(onboardingPath))
            {
                GarlanixTracer.TraceError(string.Format("[Error][Onboarding] Can't find HTML file at {0}. Breaking out and setting the failed flag", onboardingPath));
                // The flag stays set until a later successful load clears it, and Open() stays
                // blocked until then.
                LoadingFailedDontLaunch = true;
                return false;
            }

            if (fullUrl == null)
            {
                GarlanixTracer.TraceError(string.Format("[Error][Onboarding] srcOnboardingPath is null."));
                LoadingFailedDontLaunch = true;
                return false;
            }
            // Requests from the queue skip this block and always navigate. A direct request is
            // deferred when goToQueue is set, when the control is open, or when a non-optional
            // tutorial is current. It is actually enqueued only if goToQueue is set or some
            // tutorial is current. When the control is open but no tutorial is current, the
            // request navigates instead.
            if (!isFromQueu) 
            {
                GarlanixTracer.TraceInformation(string.Format("Tutorial is not from queu"));
                if (goToQueue || IsOnboardingOpen || (CurrentOnboardingTutorial != OnboardingTutorials.None && !_isLoadedOnboardingOptional))
                {
                    // The queue entry keeps tutorial, ids and custom path but not isOptional or
                    // deviceName; LoadNextOnboarding later loads it as non-optional.
                    var requestedOnboardingQueueObject = new OnboardingQueueObject(tutorial, deviceId, extId, path);
                    if (goToQueue || CurrentOnboardingTutorial != OnboardingTutorials.None)
                    {
                        // Duplicates are judged by tutorial type only, so a second GeneralDevices
                        // request for another device is dropped while one is waiting; true is
                        // still returned in that case.
                        if (_onboardingQueue.All(x => x.Type != requestedOnboardingQueueObject.Type))
                        {
                            GarlanixTracer.TraceInformation(string.Format("Tutorial added to the queu"));
                            _onboardingQueue.Enqueue(requestedOnboardingQueueObject);
                        }
                        return true;
                    }
                }
            }
            GarlanixTracer.TraceInformation(string.Format("[Onboarding] in LoadOnboardingTutorial(). HTML Navigation to:{0}", fullUrl));
            // Navigation and the state below happen only when the request is not deferred.
            // CurrentDeviceId and CurrentExtId feed the analytics events and the registry marks
            // made in Open().
            if (CefBrowser != null)
            {
                CefBrowser.Address = fullUrl;
            }
            CurrentDeviceId = deviceId;
            CurrentExtId = extId;
            CurrentOnboardingTutorial = tutorial;
            LoadingFailedDontLaunch = false;
            _isLoadedOnboardingOptional = isOptional;
            // Queued loads skip the quick fade-out because LoadNextOnboarding starts a cross-fade
            // and calls Open() itself.
            if (!isFromQueu)
            {
                GarlanixTracer.TraceInformation(string.Format("Tutorial is not from queu - Hide the control and wait for the Open() call"));
                // Hide the control and wait for the Open() call.
                if (_fadeOutFastStoryboard != null)
                {
                    _fadeOutFastStoryboard.Begin();
                }
            }
            return true;
        }

        /// <summary>
        /// Appends index.html to the caller's path through ref and returns the page URL. The
        /// parameters go in the fragment after # in the order locale, device, optional variant tag,
        /// os, e.g. "&lt;dir&gt;\index.html#locale=en-GB&amp;mouse=0x000B350&amp;os=windows". The
        /// locale is chosen from the localization subfolder. When the user's geo id equals
        /// GEOID.GEO_ID_JAPAN, "&amp;calvara" is inserted before "&amp;os".
        /// </summary>
        private string FormatOnboardingPath(uint deviceId, uint extId, ref string srcOnboardingPath)
        {
            GarlanixTracer.TraceInformation(string.Format("Start input path {0}", srcOnboardingPath));
            string localization = string.Format("locale={0}", BuildLanguageCultureCode(srcOnboardingPath+@"\localization"));
            srcOnboardingPath = srcOnboardingPath + "\\index.html";

            string deviceParam = GetDeviceParameterString(deviceId, extId);
            string osParam = "os=windows";
            int geoid = RegionHelper.GetUserGeoId();

            string VariantTag = "";
            //calvara geoid = 122
            if (GEOID.GEO_ID_JAPAN == geoid)
            {
                VariantTag = "&calvara";
            }

            string fullUrl = string.Format("{0}#{1}&{2}{3}&{4}", srcOnboardingPath, localization, deviceParam, VariantTag, osParam);
            GarlanixTracer.TraceInformation(string.Format("Output path {0}", fullUrl));
            return fullUrl;
        }

        /// <summary>
        /// Build the language locale from the known language code and current culture code. Default to English if we cannot find the language.
        /// </summary>
        /// <param name="srcOnboardingPath"></param>
        /// <param name="pruneFilename"></param>
        /// <returns></returns>
        static public string BuildLanguageCultureCode(string srcOnboardingPath, bool pruneFilename = true)
        {
            List<string> filenameList = new List<string>();

            string languageCode = CultureHelper.Instance.CultureObject.LanguageCode;
            string cultureCode = CultureHelper.Instance.CultureObject.CultureCode;

            GarlanixTracer.TraceInformation(String.Format("[Onboarding] Localization - In BuildLanguageCultureCode() -- LanguageCode: {0}, CultureCode:{1}", languageCode, cultureCode));

            if (Directory.Exists(srcOnboardingPath)){
              // The language test is a substring match on the file name only, and the extension
              // test compares the text after the last dot with "js".
              filenameList = Directory.GetFiles(srcOnboardingPath).ToList().Where(x => x.Split('\\').Last().Contains(languageCode) && x.Split('.').Last().Equals("js")).ToList();

              if (filenameList.Count > 1)
              {
                  GarlanixTracer.TraceInformation(String.Format("[Onboarding] Localization - got more than 1 file with that language. Language list: {0}", string.Join(", ", filenameList.ToArray())));

                  // For example, with language en and culture gb, localization-en-GB.js is picked
                  // over localization-en-US.js.
                  var cultureMatchList = filenameList.Where(x => x.Split('\\').Last().Contains(cultureCode.ToUpper())).ToList();

                  if (cultureMatchList.Count != 0)
                  {
                      GarlanixTracer.TraceInformation(String.Format("[Onboarding] Localization - got at least 1 file with culture code {0}. Culture list: {1}", cultureCode, string.Join(", ", cultureMatchList.ToArray())));
                      if(pruneFilename == true)
                      {
                          return (PruneFileNameToCultureCode(cultureMatchList[0]));
                      }
                      else
                      {
                          return (cultureMatchList[0]);
                      }

                  }
              }                    
            }
            else
                return (languageCode + "_" + cultureCode.ToUpper());

			// Reached only when the folder exists: either nothing matched the language, exactly
			// one file matched, or several matched but none named the culture.
			if (filenameList.Count == 0)
			{
                GarlanixTracer.TraceError(String.Format("[Onboarding] Localization - Did not find any language file that matches this code! {0}   -- Returning English.", languageCode));
                return ("en");
            }

            //get here if option 1 didn't hold up - there's one language file that with the right language code -- return actual culture code filename or just culture code depending on what was asked for
            else
            {
                if (pruneFilename == true)
                {
                    return (PruneFileNameToCultureCode(filenameList[0]));
                }
                else
                {
                    return (filenameList[0]); 
                }
            }            
        }

        /// <summary>
        /// Keeps only the file name and strips "localization-" and ".js", so
        /// "&lt;dir&gt;\localization-en-GB.js" becomes "en-GB"; a name without those parts comes
        /// back unchanged.
        /// </summary>
        static public string PruneFileNameToCultureCode(string fileName)
        {
            return (fileName.Split('\\').Last()).Replace("localization-", "").Replace(".js", ""); //en-GB
        }

        /// <summary>
        /// Starts the normal fade-out; IsOnboardingOpen stays true until FadeOut_Completed clears
        /// it.
        /// </summary>
        private void CloseWindow()
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] CloseWindow()"));
            if (_fadeOutStoryboard != null)
            {
                _fadeOutStoryboard.Begin();
            }
        }

        /// <summary>
        /// Raises OnboardingCommand with an empty url. Exceptions from handlers are traced and
        /// swallowed, so a repeated close does not reach the caller.
        /// </summary>
        private void NotifyListeners(OnboardingCommandEnum onboardingClosingParameter = OnboardingCommandEnum.None)
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] NotifyListeners()"));
            try
            {
                if (OnboardingCommand != null)
                    OnboardingCommand(this, new OnboardingCommandEventArgs(onboardingClosingParameter, ""));
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceError(string.Format("[Onboarding] This happens, don't worry about it! The user probably double clicked close! ex:{0}", e));
            }
        }

		/// <summary>
		/// Shows the currently loaded tutorial. It does nothing when the last load failed or the
		/// control is already open. Otherwise it marks the control open, starts polling for the
		/// page load so the fade-in can begin, logs analytics, and records a GeneralDevices or
		/// DuoLink tutorial as seen in the registry.
		/// </summary>
		public void Open()
		{
            try
            {
                GarlanixTracer.TraceInformation(String.Format("[Onboarding] Open()"));
                if (LoadingFailedDontLaunch)
                {
                    GarlanixTracer.TraceWarning(String.Format("Open() - Failed to open onboarding indicator is true so canceling the Open command"));
                    return;
                }

                if (IsOnboardingOpen)
                {
                    GarlanixTracer.TraceInformation(String.Format("Open() - Onboarding control is already open so canceling the Open command"));
                    return;
                }
                IsOnboardingOpen = true;

                // Removing the handler before adding it keeps it attached exactly once across
                // repeated Open() calls.
                CefBrowser.FrameLoadEnd -= CefBrowser_FrameLoadEnd;
                CefBrowser.FrameLoadEnd += CefBrowser_FrameLoadEnd;

                _cefLoadingTimer.Start();

                GarlanixAnalytics.UIToAnalytics.AddEvent("onboarding_opened", CurrentDeviceId.ToString("x"), AnalyticsStrings.GetOnBoardingTutorial(CurrentOnboardingTutorial), "", "", "", new ExtIDDeviceExtraInfo(CurrentExtId));

                // Sets the device value so DeviceOnboardingDisplayed later returns true for it; on
                // the very first call the registry key is only created.
                if(CurrentOnboardingTutorial == OnboardingTutorials.GeneralDevices)
                {
                    DeviceOnboardingDisplayed(CurrentDeviceId, CurrentExtId, true);
                }

                if (CurrentOnboardingTutorial == OnboardingTutorials.DuoLink)
                {
                    HasSeenDuolinkTutorial(true);
                }
            }

            catch(Exception e)
            {
                GarlanixTracer.TraceError(e.ToString());
            }
		}

		/// <summary>
		/// Only traces the end of a frame load; the fade-in is driven by the timer instead.
		/// </summary>
		private void CefBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
		{
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] CefBrowser_FrameLoadEnd()"));
		}

		private void CefBrowser_PreviewMouseRightButton(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Stops the timer first so ticks never overlap, and restarts it while the browser reports
		/// it is loading. Once loading is over it starts the fade-in, and a null browser counts as
		/// loaded.
		/// </summary>
		private void _cefLoadingTimer_Tick(object sender, EventArgs e)
		{
			try
			{
                GarlanixTracer.TraceInformation(String.Format("[Onboarding] _cefLoadingTimer_Tick()"));
                _cefLoadingTimer.Stop();
				if (CefBrowser != null && CefBrowser.IsLoading)
				{
                    GarlanixTracer.TraceInformation(String.Format("[Onboarding] _cefLoadingTimer_Tick() - still loading the page check later"));
                    _cefLoadingTimer.Start();
					return;
				}

                GarlanixTracer.TraceInformation(String.Format("[Onboarding] _cefLoadingTimer_Tick() - Load complete"));

                // We are done waiting for CEF to load.
                App.Current.Dispatcher.Invoke(() =>
                {
                        if (_fadeInStoryboard != null)
                        {
                            _fadeInStoryboard.Begin();
                        }
                });       
			}
			catch (Exception ex)
			{
				GarlanixTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Clears the open flag so the next Open() is accepted; the reload below restarts the
		/// current page rather than navigating away.
		/// </summary>
		private void FadeOut_Completed(object sender, EventArgs e)
		{
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] FadeOut_Completed()"));
            IsOnboardingOpen = false;

            //Force browser unload of GIFS, and anything else
            if (CefBrowser != null)
            {
                CefBrowser.Reload();
            }
		}

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local before the null check so an unsubscribe between the check
        /// and the call cannot null it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks if the device has seen the onboarding before
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="extendedId"></param>
        /// <param name="hasSeen"></param>
        /// <returns></returns>
        public bool DeviceOnboardingDisplayed(UInt32 deviceId, UInt32 extendedId, bool hasSeen = false)
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] DeviceOnboardingDisplayed()"));

            bool hasSeenDevice = false;

            try
            {
                using (RegistryKey managerPluginsKey = Registry.CurrentUser.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.path_to_general_device_onboarding_has_seen_usr), true))
                {
                    if (managerPluginsKey == null)
                    {
                        Registry.CurrentUser.CreateSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.path_to_general_device_onboarding_has_seen_usr));
                        return false;
                    }
                    else
                    {
                        string key = string.Format("{0:x}_{1:x}", deviceId, extendedId);

                        if (hasSeen)
                        {
                            managerPluginsKey.SetValue(key, 1);
                            hasSeenDevice = true;
                        }
                        else
                        {
                            var hasSkippedKeyValue = managerPluginsKey.GetValue(key, null);
                            if (hasSkippedKeyValue != null)
                            {
                                hasSeenDevice = Convert.ToBoolean(hasSkippedKeyValue);
                            }
                            else
                            {
                                managerPluginsKey.SetValue(key, 0, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                GarlanixTracer.TraceError("DeviceOnboardingDisplayed - Exception : " + ex.Message);
            }

            return hasSeenDevice;
        }

        /// <summary>
        /// Checks if the tutorial was viewed
        /// </summary>
        /// <param name="tutorial"></param>
        /// <param name="deviceId"></param>
        /// <param name="extendedId"></param>
        /// <param name="hasSeen"></param>
        /// <returns></returns>
        public bool OnboardingDisplayed(OnboardingTutorials tutorial, UInt32 deviceId, UInt32 extendedId, bool hasSeen = false)
        {
            GarlanixTracer.TraceInformation(String.Format("[Onboarding] OnboardingDisplayed()"));

            bool hasSeenDevice = false;

            try
            {
                using (RegistryKey managerPluginsKey = Registry.CurrentUser.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.path_to_general_device_onboarding_has_seen_usr), true))
                {
                    if (managerPluginsKey == null)
                    {
                        Registry.CurrentUser.CreateSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.path_to_general_device_onboarding_has_seen_usr));
                        return false;
                    }
                    else
                    {
                        string key = string.Format("{0}_{1:x}_{2:x}", tutorial.ToString(), deviceId, extendedId);

                        if (hasSeen)
                        {
                            managerPluginsKey.SetValue(key, 1);
                            hasSeenDevice = true;
                        }
                        else
                        {
                            var hasSkippedKeyValue = managerPluginsKey.GetValue(key, null);
                            if (hasSkippedKeyValue != null)
                            {
                                hasSeenDevice = Convert.ToBoolean(hasSkippedKeyValue);
                            }
                            else
                            {
                                managerPluginsKey.SetValue(key, 0, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                GarlanixTracer.TraceError("OnBoardingDisplayed - Exception : " + ex.Message);
            }

            return hasSeenDevice;
        }

        /// <summary>
        /// Takes the oldest queued tutorial, if any, starts the cross-fade, then loads and opens
        /// it. It is loaded as a queued, non-optional tutorial, so it is neither re-queued nor
        /// hidden by the quick fade-out.
        /// </summary>
        public bool LoadNextOnboarding()
        {
            GarlanixTracer.TraceInformation(String.Format("Start"));
            if (_onboardingQueue.Count > 0)
            {
                GarlanixTracer.TraceInformation(String.Format("Onboarding que has items, so let's show them: {0}", _onboardingQueue.Count));
                // Dispatcher.Invoke blocks until the load and Open() finish, so they have already
                // run when true is returned. That happens even if the page failed to load and
                // Open() declined to show it.
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
                {
                    _crossFadeStoryboard?.Begin();
                    var item = _onboardingQueue.Dequeue();
                    LoadOnboardingTutorial(item.Type, item.DeviceId, item.DeviceExtendedId, false,true, item.CustomPath);
                    // The closing tutorial is still open; cleared so Open() runs for the next one.
                    IsOnboardingOpen = false;
                    Open();
                }));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like the device flags but on a single value in the 64-bit view of the current
        /// user's registry. With HasSeen it writes 1 and returns true; otherwise a stored value
        /// converts to bool, and a missing one is written as 0 and gives false. If the subkey does
        /// not exist, the resulting exception is traced and false is returned.
        /// </summary>
        public static bool HasSeenDuolinkTutorial(bool HasSeen = false)
        {
            try
            {
                using (RegistryKey Hkcu64 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey registry = Hkcu64.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.path_to_calbelia_usr), true))
                    {
                        if (HasSeen)
                        {
                            registry.SetValue(_duolinkTutorialViewedRegistryKey, 1);
                            return true;
                        }
                        
                        object duolinkSeenValue = registry.GetValue(_duolinkTutorialViewedRegistryKey, null);
                        if (duolinkSeenValue != null)
                        {
                            return Convert.ToBoolean(duolinkSeenValue);
                        }

                        registry.SetValue(_duolinkTutorialViewedRegistryKey, 0, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError($"HasSeenDuolinkTutorial() - Exception: {ex}");
            }

            return false;
        }

        /// <summary>
        /// Counts clicks for a hidden gesture; clickStart is set on the first click of each run.
        /// </summary>
        private int clickCounter = 0;
        private DateTime clickStart;
        /// <summary>
        /// The ninth click opens the browser's developer tools if it comes within 5 seconds of the
        /// first. Either way the count restarts, so the next click begins a new run.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(clickCounter == 0)
                {
                    clickStart = DateTime.Now;
                }
                clickCounter++;

                if (clickCounter > 8)
                {
                    if ((DateTime.Now - clickStart) < TimeSpan.FromSeconds(5))
                    {
                        CefBrowser.ShowDevTools();
                    }
                    clickCounter = 0;

                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceException(ex);
            }
        }
    }
}
