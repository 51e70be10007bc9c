/*
 * Hosts a Chromium browser that shows a per-device HTML gesture tutorial and switches its scenes
 * by running script in the page. LoadOnboardingTutorial must succeed first: it points the browser
 * at the device's index.html and clears the failure flag that Open checks. Open marks the control
 * open and starts a timer that re-arms itself while the browser is still loading. Every finished
 * frame load shows the default up/down scene, and ShowScene picks other scenes by gesture id.
 * CloseWindow starts a fade-out and raises OnboardingCommand; when the fade completes, the control
 * is marked closed and the page reloaded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using CefSharp.Wpf;
using CefSharp;
using LanbeTro;
using Calbelia;


namespace FenleRix.Controls
{
    /// <summary>
    /// An interaction logic for GestureOnboardingCtl.xaml
    /// </summary>
    public partial class GestureOnboardingCtl : UserControl
    {
        /// <summary>
        /// Backs IsOnboardingOpen with a default of false; Open sets it and FadeOut_Completed
        /// clears it.
        /// </summary>
        public static readonly DependencyProperty IsOnboardingOpenProperty =
        DependencyProperty.Register("IsOnboardingOpen", typeof(bool), typeof(GestureOnboardingCtl), new PropertyMetadata(false));

        public event EventHandler OnboardingCommand;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsOnboardingOpen
        {
            get => (bool)GetValue(IsOnboardingOpenProperty);
            set => SetValue(IsOnboardingOpenProperty, value);
        }
        /// <summary>
        /// Set by LoadOnboardingTutorial when the HTML file is missing; while true, Open does
        /// nothing.
        /// </summary>
        public bool LoadingFailedDontLaunch = false;
        public ChromiumWebBrowser chromiumWebBrowser;
        private DispatcherTimer _cefLoadingTimer = new DispatcherTimer();

        public GestureOnboardingCtl()
        {
            // Bindings in the XAML resolve against the control itself.
            DataContext = this;
            // Runs only when Cef has not been initialized yet, and before InitializeComponent
            // builds the XAML tree that contains CefBrowser.
            if (!CefSharp.Cef.IsInitialized)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    var settings = new CefSharp.Wpf.CefSettings();
                    CefSharpSettings.ShutdownOnExit = true;
                    CefSharpSettings.WcfTimeout = TimeSpan.Zero;
                    settings.LogSeverity = LogSeverity.Disable;

                    CefSharp.Cef.Initialize(settings);

                }));
            }
            InitializeComponent();
            // Each tick stops the timer and restarts it only while the browser is still loading,
            // so it keeps polling at 200 ms until loading ends.
            _cefLoadingTimer.Interval = TimeSpan.FromMilliseconds(200);
            _cefLoadingTimer.Tick += _cefLoadingTimer_Tick;
            Application.Current.Exit += OnAppExit;

            this.chromiumWebBrowser = CefBrowser;
            CefBrowser.FrameLoadEnd += CefBrowser_FrameLoadEnd;
            // Both the press and the release are swallowed, so right clicks never reach the
            // browser.
            CefBrowser.PreviewMouseRightButtonDown += CefBrowser_PreviewMouseRightButton;
            CefBrowser.PreviewMouseRightButtonUp += CefBrowser_PreviewMouseRightButton;
            
        }

        /// <summary>
        /// Disposes the browser when the application exits; any exception from Dispose is ignored.
        /// </summary>
        public void OnAppExit(object sender, EventArgs e)
        {
            try
            {
                CefBrowser.Dispose();
            }
            catch { }
        }

       

        /// <summary>
        /// Ids 0x2b and 0x2a choose between the normal and "Natural" variant using
        /// IsScrollDirectionReversed, while the others ignore it. Any unlisted id falls to the
        /// default and shows GestureUpDown, as does 0x2d. For example, ShowScene(0x2a, true) runs
        /// showSceneNamed("GestureLeftRightNatural") in the page's "index" document.
        /// </summary>
        public void ShowScene(int id, bool IsScrollDirectionReversed)
        {
            switch (id)
            {
                case 0x2b:
                    if (IsScrollDirectionReversed)
                    {
                        CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureUpDownNatural\")");
                        GarlanixTracer.TraceInformation(string.Format($"GestureUpDownNatural"));
                    }
                    else
                    {
                        CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureUpDown\")");
                        GarlanixTracer.TraceInformation(string.Format($"GestureUpDown"));
                    }
                    break;

                case 0x2a:
                    if (IsScrollDirectionReversed)
                    {
                        CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureLeftRightNatural\")");
                        GarlanixTracer.TraceInformation(string.Format($"GestureLeftRightNatural"));
                    }
                    else
                    {
                        CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureLeftRight\")");
                        GarlanixTracer.TraceInformation(string.Format($"GestureLeftRight"));
                    }
                    break;

                case 0x2d:
                    CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureUpDown\")");
                    GarlanixTracer.TraceInformation(string.Format($"GestureUpDown"));
                    break;

                case 0x21:
                    CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureTap\")");
                    GarlanixTracer.TraceInformation(string.Format($"GestureTap"));
                    break;

                case 0x54:
                    CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureZoom\")");
                    GarlanixTracer.TraceInformation(string.Format($"GestureZoom"));
                    break;

                default:
                    CefBrowser.ExecuteScriptAsync("HYPE.documents[\"index\"].showSceneNamed(\"GestureUpDown\")");
                    GarlanixTracer.TraceInformation(string.Format($"GestureUpDown"));
                    break;
            }
        }

        /// <summary>
        /// Builds the path from the local app data folder plus the device id in lowercase hex. For
        /// example, deviceId 255 gives "...\ff\gestures\index.html". It returns false and sets the
        /// failure flag if the file does not exist. Otherwise it navigates the browser there and
        /// clears the flag.
        /// </summary>
        public bool LoadOnboardingTutorial(uint deviceId)
        {
            String Path = null;
          
                Path = @"" + SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LocalAppData) + "\\" + $"{deviceId:x}" + "\\gestures\\index.html";
            if (!File.Exists(Path))
            {
                GarlanixTracer.TraceError(String.Format($"[Error][Onboarding] Can't find HTML file at {Path}. Breaking out and setting the failed flag"));
                LoadingFailedDontLaunch = true;
                return false;
            }

            GarlanixTracer.TraceInformation(String.Format($"[Onboarding] in LoadOnboardingTutorial(). HTML Navigation to:{Path}"));
            CefBrowser.Address = Path;
            LoadingFailedDontLaunch = false;
            return true;
        }

        /// <summary>
        /// The storyboard is started only if the resource is found. Any exception from raising
        /// OnboardingCommand, including when no handler is attached, is logged instead of
        /// propagated. Listeners receive the closing parameter with an empty string.
        /// </summary>
        public void CloseWindow(Controls.Onboarding.OnboardingCommandEnum onboardingClosingParameter = Controls.Onboarding.OnboardingCommandEnum.None)
        {
            // Its Completed handler, FadeOut_Completed, clears IsOnboardingOpen.
            (TryFindResource("FadeOutStoryboard") as System.Windows.Media.Animation.Storyboard)?.Begin();
            try
            {
                OnboardingCommand.Invoke(this, new Controls.Onboarding.OnboardingCommandEventArgs(onboardingClosingParameter, ""));
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(String.Format($"[Onboarding] This happens, don't worry about it! The user probably double clicked close! ex:{ex}"));
            }
        }


        //external call to open the tutorial
        public void Open()
        {
            // Open refuses to show the tutorial after a failed load and ignores repeated calls
            // while it is already open.
            if (this.LoadingFailedDontLaunch == true)
            {        
                return;
            }

            if (IsOnboardingOpen == true)
            {               
                return;
            }


            IsOnboardingOpen = true;
            _cefLoadingTimer.Start();
        }

        /// <summary>
        /// Passes id 0, which falls to the default case, so every completed frame load resets the
        /// tutorial to the GestureUpDown scene.
        /// </summary>
        private void CefBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            ShowScene(0, false);
        }

        private void CefBrowser_PreviewMouseRightButton(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void _cefLoadingTimer_Tick(object sender, EventArgs e)
        {
            
            _cefLoadingTimer.Stop();

            if (this.CefBrowser.IsLoading)
            {
                this._cefLoadingTimer.Start();
            }    
           
        }

        /// <summary>
        /// Reloading here makes the next Open start from a fresh page, and the resulting frame load
        /// shows the default scene again.
        /// </summary>
        private void FadeOut_Completed(object sender, EventArgs e)
        {
            IsOnboardingOpen = false;
            CefBrowser.Reload();
        }

        /// <summary>
        /// Raises PropertyChanged with the given name if any handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
