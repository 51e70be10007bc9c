/*
 * Hosts the anonymous-data opt-in checkbox and the privacy-policy link, keeping the checkbox in
 * step with the user options held by the CoreUI view model. Whenever CoreUI is assigned or the
 * control loads, Reset reads the collectAnonymousData and HideAnalytics options into bindable
 * properties. A checkbox change writes the option back, saves it, reports the opt-in state,
 * mirrors it into the registry and starts a one-shot 1500 ms timer. The Manager is notified when
 * that timer fires and again when the application exits, so a quick run of changes produces one
 * timed notification.
 */
using FenleRix.Models.Common.Options;
using LanbeTro;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FenleRix.Util;
using Microsoft.Win32;
using Calbelia;
using System.Timers;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for AnalyticsInfoControl.xaml
    /// </summary>
    public partial class AnalyticsInfoControl : UserControl
    {
        /// <summary>
        /// View model supplying CoreModel.Options.UserOptions. Both ResetGlobalOptions and the
        /// checkbox handler return early while it is null, and assigning it runs Reset through the
        /// value-changed hook added in the constructor.
        /// </summary>
        public FenleRix.Util.ICoreUI CoreUI
        {
            get { return (FenleRix.Util.ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); }
        }

        public static readonly DependencyProperty CoreUIProperty =
        DependencyProperty.Register("CoreUI", typeof(FenleRix.Util.ICoreUI), typeof(AnalyticsInfoControl),
                                    new PropertyMetadata( null ));

        /// <summary>
        /// Only tested for null: while it is unset, ResetGlobalOptions stops before the
        /// developer-mode check and leaves the checkbox's enabled state as it is.
        /// </summary>
        public FenleRix.Util.IDeviceUI DeviceUI
        {
            get { return (FenleRix.Util.IDeviceUI)GetValue(DeviceUIProperty); }
            set { SetValue(DeviceUIProperty, value); }
        }

        public static readonly DependencyProperty DeviceUIProperty =
            DependencyProperty.Register("DeviceUI", typeof(FenleRix.Util.IDeviceUI), typeof(AnalyticsInfoControl),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Recomputed by ResetGlobalOptions: true only when the collectAnonymousData option exists
        /// with the value "1".
        /// </summary>
        public bool CollectAnonymousData
        {
            get { return (bool)GetValue(CollectAnonymousDataProperty); }
            set { SetValue(CollectAnonymousDataProperty, value); }
        }

        public static readonly DependencyProperty CollectAnonymousDataProperty =
            DependencyProperty.Register("CollectAnonymousData", typeof(bool), typeof(AnalyticsInfoControl),
                                        new PropertyMetadata(false));


        /// <summary>
        /// Collapsed when the HideAnalytics option is "1", otherwise Visible, which is also the
        /// registered default.
        /// </summary>
        public Visibility HideCollectAnonymousData
        {
            get { return (Visibility)GetValue(HideCollectAnonymousDataProperty); }
            set { SetValue(HideCollectAnonymousDataProperty, value); }
        }

        public static readonly DependencyProperty HideCollectAnonymousDataProperty =
            DependencyProperty.Register("HideCollectAnonymousData", typeof(Visibility), typeof(AnalyticsInfoControl),
                                        new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Debounce timer for the Manager notification. The constructor replaces this instance with
        /// a 1500 ms one-shot timer wired to GlobalSettingsChangeTimer_Elapsed, so that interval is
        /// the one in effect.
        /// </summary>
        private Timer globalSettingsChangeTimer = new Timer(2000);

        public AnalyticsInfoControl()
        {
            // Makes the XAML bind to this control's own dependency properties rather than to an
            // inherited context.
            DataContext = this;
            InitializeComponent();

            // Runs Reset each time CoreUI changes, because the property can be set after Loaded
            // has already fired.
            DependencyPropertyDescriptor.FromProperty(CoreUIProperty, typeof(AnalyticsInfoControl)).AddValueChanged(this, CoreUIChanged);

            AddHandler(Control.LoadedEvent, new RoutedEventHandler(AnalyticsInfoControl_Loaded));
            ResetGlobalOptionsTimer();
            // The handler is attached to the application-wide event, so it runs on exit whether or
            // not the control is still shown.
            Application.Current.Exit += new ExitEventHandler(OnAppExit); 
        }

        private void AnalyticsInfoControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        public void OnAppExit(object sender, System.EventArgs e)
        {
            try
            {
                // This here may seem redundant, since we check this timer
                // in GlobalOption_Changed - but upon app closing, we will
                // be destroying the ViewModel (and the Program). This is
                // the only chance to send a new event to the Manager telling
                // it that something has changed.
                PostToMgr.SendGlobalSettingsChange(); ;
            }
            catch
            {
                // The failure is only traced, not rethrown, so the application exit continues.
                GarlanixTracer.TraceError($"[Analytics] Error writing features settings change from AnalyticsInfoControl -- this is bad -- opt in/out status may not have reached the mgr.");
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
        /// </summary>
        private void GlobalSettingsChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Replaces the fired timer with a fresh stopped one before sending, so the next
            // checkbox change finds Enabled false and simply starts it.
            ResetGlobalOptionsTimer();
            PostToMgr.SendGlobalSettingsChange();
        }

        private void Reset()
        {
            ResetGlobalOptions();
        }

        private void ResetGlobalOptionsTimer()
        {
            // Stopping first keeps a pending elapse of the old instance from firing after it has
            // been replaced.
            globalSettingsChangeTimer.Stop();
            // Reset this timer. If the user quickly changes options, we won't want to spam events.
            globalSettingsChangeTimer = new Timer(1500);
            globalSettingsChangeTimer.Elapsed += GlobalSettingsChangeTimer_Elapsed;
            // One-shot: the timer fires once per Start, 1500 ms later.
            globalSettingsChangeTimer.AutoReset = false;
        }

        private void ResetGlobalOptions()
        { 
            var viewModel = GetValue(CoreUIProperty) as FenleRix.Util.ICoreUI;
              
            if( viewModel == null ) 
                return;


            // FirstOrDefault returns null when no option has this name, and the checkbox is then
            // left unchecked.
            UserOption collectAnonymousData = viewModel.CoreModel.Options.UserOptions.FirstOrDefault(x => x.Name.Equals(@"collectAnonymousData"));

            // Example: the value "1" gives true, while "0", any other text or a missing option
            // gives false.
            CollectAnonymousData = collectAnonymousData != null && collectAnonymousData.Value.Equals("1");



            UserOption hideAnalytics = viewModel.CoreModel.Options.UserOptions.FirstOrDefault(x => x.Name.Equals(@"HideAnalytics"));

            HideCollectAnonymousData = (hideAnalytics != null && hideAnalytics.Value.Equals("1")) ? Visibility.Collapsed : Visibility.Visible;


            if (DeviceUI == null)
                return;

            var inDevMode = Models.DeveloperMode.GetDeveloperModeState();

            // In developer mode the checkbox is disabled, so the opt-in choice cannot be changed
            // there.
            CollectAnonymousDateCheckBox.IsEnabled = !inDevMode;
        }

        void CoreUIChanged(object sender, EventArgs e)
        {
            Reset();
        }

        void GlobalOption_Changed(object sender, RoutedEventArgs e)
        {
            var viewModel = GetValue(CoreUIProperty) as FenleRix.Util.ICoreUI;

            if (viewModel == null)
                return;

            if (sender is CheckBox checkBox)
            {
                // The option name comes from the checkbox Tag and is matched against UserOptions
                // by name.
                var option = checkBox.Tag.ToString();
                // Stored as "1" or "0", the same encoding ResetGlobalOptions reads back.
                var value = checkBox.IsChecked.Value ? @"1" : @"0";

                foreach (var o in viewModel.CoreModel.Options.UserOptions)
                {
                    // Only save & transmit if the option actually changed.
                    if (o.Name.Equals(option))
                    {
                        if (!o.Value.Equals(value))
                        {
                            o.Value = value;
                            viewModel.CoreModel.SerializeGlobalOptions();
                            GarlanixAnalytics.UIToAnalytics.OptInOut(o.Value.Equals("1"), true);
                            // Opens the analytics key of the current-user hive for writing and
                            // creates it below when it is absent. The Enabled value written there
                            // holds the same "1" or "0".
                            RegistryKey writeHKLM = Registry.CurrentUser.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.AnalyticsKey), true);
                            if (writeHKLM == null)
                            {
                                // Key doesn't exist.
                                writeHKLM = Registry.CurrentUser.CreateSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.AnalyticsKey));
                            }

                            if (writeHKLM != null)
                            {
                                try
                                {
                                    writeHKLM.SetValue(@"Enabled", o.Value);

                                }
                                catch
                                {
                                    GarlanixTracer.TraceError($"[Analytics] Error. Can't set the registry key that the installer was supposed to use.");
                                }
                            }

                            // Only refresh settings after reset timer is elapsed
                            // (and the UI broadcast the change isn't broadcasted auto-magically)
                            if (!globalSettingsChangeTimer.Enabled)
                            {
                                // This is the first change in a burst, so the one-shot countdown
                                // starts here.
                                globalSettingsChangeTimer.Start();
                            }
                            else
                            {
                                // Still waiting on other changes. Reset the timer.
                                ResetGlobalOptionsTimer();
                                // Example: changes at 0 ms and 1000 ms cancel the first countdown,
                                // so the Manager is notified once, at about 2500 ms.
                                globalSettingsChangeTimer.Start();
                            }
                        }
                    }
                }
            }
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Logs the button's Content text as the opened link before the shared helper handles
            // the click.
            GarlanixAnalytics.UIToAnalytics.AddEvent("external_web_link_opened", (sender as Button).Content.ToString());
            HyperlinkButtonClickHelper.ProcessClick(sender);
        }

        void Run_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The user's geographic ID picks which regional privacy-policy page is logged and
            // opened: Japan gets its own page, and every other region gets the general one.
            int geo = RegionHelper.GetUserGeoId();

            if (GEOID.GEO_ID_JAPAN == geo)
            {
                GarlanixAnalytics.UIToAnalytics.AddEvent("external_web_link_opened", "https://www.vendor-jp.example/legal/product-privacy-policy.html");
                System.Diagnostics.Process.Start("https://www.vendor-jp.example/legal/product-privacy-policy.html");
            }
            else
            {
                GarlanixAnalytics.UIToAnalytics.AddEvent("external_web_link_opened", "https://www.vendor.example/legal/product-privacy-policy.html");
                System.Diagnostics.Process.Start("https://www.vendor.example/legal/product-privacy-policy.html");
            }
        }
    }
}
