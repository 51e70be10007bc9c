/*
 * Runs the overlay that searches for Flow hosts for one device and then turns Flow on or restores
 * its earlier state. Open snapshots the configured hosts, adds the current host to Flow, takes the
 * snapshot again, asks the manager to start discovery, then shows the spinner and disables the
 * core and device areas. While open, FlowHostInfo events for this device update the spinner text
 * or finish a connection, and FlowStopped shows either the success path or the failed screen and
 * then stops discovery. Success always means the configured hosts differ from the snapshot taken
 * in Open. Close unsubscribes and plays the out animation, and TransitionOut_Completed re-enables
 * the areas and clears the open flag so Open can run again.
 */
namespace FenleRix.Controls.Flow
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using LanbeTro;
    using GarlanixAnalytics;
    using FenleRix.Models;
    using FenleRix.Util;
    using System.Threading;

    /// <summary>
    /// Interaction logic for HostSearchControl.xaml
    /// </summary>
    public partial class HostSearchControl : UserControl, INotifyPropertyChanged
    {
        private static AutoResetEvent s_event = new AutoResetEvent(false);

        /// <summary>
        /// Static, so every instance shares it: each Open replaces it, and the retry button and the
        /// ended and canceled analytics events reuse the last value.
        /// </summary>
        private static string _currentDiscoveryGUID = "";

        #region Dependency Properties

        public static readonly DependencyProperty CoreUIProperty =
            DependencyProperty.Register("CoreUI", typeof(FenleRix.Util.ICoreUI), typeof(HostSearchControl));

        public static readonly DependencyProperty DeviceUIProperty =
            DependencyProperty.Register("DeviceUI", typeof(FenleRix.Util.IDeviceUI), typeof(HostSearchControl));

        public static readonly DependencyProperty IsHostSearchControlOpenProperty =
            DependencyProperty.Register("IsHostSearchControlOpen", typeof(bool), typeof(HostSearchControl), new PropertyMetadata(false));

        /// <summary>
        /// XAML bindings write through SetValue directly, so PropertyChanged fires only when this
        /// setter itself is called.
        /// </summary>
        public Util.ICoreUI CoreUI
        {
            get { return (FenleRix.Util.ICoreUI)GetValue(CoreUIProperty); }
            set
            {
                SetValue(CoreUIProperty, value);
                OnPropertyChanged("CoreUI");
            }
        }

        public Util.IDeviceUI DeviceUI
        {
            get { return (FenleRix.Util.IDeviceUI)this.GetValue(DeviceUIProperty); }
            set
            {
                SetValue(DeviceUIProperty, value);
                OnPropertyChanged("DeviceUI");
            }
        }

        /// <summary>
        /// Set true in Open and false only in TransitionOut_Completed, so it stays true while the
        /// out animation plays and Open returns early until then.
        /// </summary>
        public bool IsHostSearchControlOpen
        {
            get { return (bool)GetValue(IsHostSearchControlOpenProperty); }
            set { SetValue(IsHostSearchControlOpenProperty, value); }
        }

        /// <summary>
        /// Not set in this class; the caller must set it before Open. ConnectionSucceeded and
        /// CloseAndResetFlow read it.
        /// </summary>
        public bool PreviousFlowEnabledState { get; set; }

        #endregion



        /// <summary>
        /// Changes only in the storyboard Completed handlers and TransitionOut_Completed. The
        /// FlowHostInfo handler reads it to tell whether the failed screen is already showing.
        /// </summary>
        private HostSearchControlScreen_State _currHostSearchControlScreen;
        /// <summary>
        /// The storyboards are looked up in HostSearchControl_Loaded and may stay null, so every
        /// use checks for null first.
        /// </summary>
        private Storyboard _moreTransitionIn;
        private Storyboard _moreTransitionOut;

        private Storyboard _showScanningContainerStoryboard;
        private Storyboard _showScanningFailedContainerStoryboard;
        private Storyboard _showScanningSucceededContainerStoryboard;
        /// <summary>
        /// Interval and Tick are set only in the two-argument constructor; with the parameterless
        /// constructor the timer has no Tick handler.
        /// </summary>
        private DispatcherTimer textChangeTimer = new DispatcherTimer();
        /// <summary>
        /// Snapshot of the hosts configured at Open. SaveConfiguredHosts replaces it with a new
        /// list rather than clearing it, and WasDiscoverySuccessful compares against it.
        /// </summary>
        private List<CustomHostInfoObject> initialConfiguredHosts = new List<CustomHostInfoObject>();

        #region Functions

        public HostSearchControl()
        {
            // Points the XAML bindings at this control's own properties.
            DataContext = this;

            // The Loaded handler is added before InitializeComponent, so it is attached before the
            // control can be loaded.
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(HostSearchControl_Loaded));
            InitializeComponent();
        }

        public HostSearchControl(ICoreUI core, IDeviceUI dev)
        {
            DataContext = this;

            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(HostSearchControl_Loaded));
            CoreUI = core;
            DeviceUI = dev;
            InitializeComponent();

            this.textChangeTimer.Interval = TimeSpan.FromSeconds(5);
            this.textChangeTimer.Tick += new EventHandler(this.textChangeTimer_Tick);
        }

        /// <summary>
        /// Storyboards come from MoreGrid's resources; a missing key or a resource that is not a
        /// Storyboard leaves the field null.
        /// </summary>
        private void HostSearchControl_Loaded(object sender, RoutedEventArgs e)
        {
            _moreTransitionIn = this.MoreGrid.TryFindResource("HostTransitionInStoryboard") as Storyboard;
            _moreTransitionOut = this.MoreGrid.TryFindResource("HostTransitionOutStoryboard") as Storyboard;

            _showScanningContainerStoryboard = this.MoreGrid.TryFindResource("ShowScanningContainerStoryboard") as Storyboard;
            _showScanningFailedContainerStoryboard = this.MoreGrid.TryFindResource("ShowScanningFailedContainerStoryboard") as Storyboard;
            _showScanningSucceededContainerStoryboard = this.MoreGrid.TryFindResource("ShowScanningSucceededContainerStoryboard") as Storyboard;
        }

        public void Open()
        {
            LanbeTro.GarlanixTracer.TraceInformation(
                string.Format("HostSearchControl.Open() for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            // Returns early if already open, or if either host collection is missing, so handlers
            // are never subscribed twice in one open cycle.
            if (IsHostSearchControlOpen || DeviceUI.Actual.HostInfoCollection == null || CoreUI.Actual.FlowHostInfoDict == null)
            {
                return;
            }

            IsHostSearchControlOpen = true;

            // Hook up event handlers
            CoreUI.Actual.FlowHostInfo += HostSearchControl_FlowHostInfo;
            // These subscriptions last until Close removes them.
            CoreUI.Actual.FlowStopped += HostSearchControl_FlowStopped;

            if (_moreTransitionIn != null)
            {
                _moreTransitionIn.Begin();
            }

            // Play Start Flow Setup animation
            if (_showScanningContainerStoryboard != null)
            {
                _showScanningContainerStoryboard.Begin();
            }


            // The started event counts the hosts configured before the current host is added
            // below; the snapshot is taken again once it is.
            Int32 initialHostCount = SaveConfiguredHosts();

            // A new id for each Open; a retry from the failed screen keeps it, so one id covers
            // every attempt in the session.
            _currentDiscoveryGUID = AnalyticsStrings.GenerateNewGuid();
            GarlanixAnalytics.UIToAnalytics.AddEvent("ui", "discovery_started",
                DeviceUI.DeviceId.ToString("x"),
                "",
                initialConfiguredHosts.Count.ToString(),
                _currentDiscoveryGUID);

            // Add the current host to flow
            var me = DeviceUI.Actual.HostInfoCollection.FirstOrDefault(x => x.DisplayId - 1u == DeviceUI.Actual.GlobalFlowSettings.CurrentHost);

            // DisplayId is one-based and CurrentHost zero-based: CurrentHost 0 matches the host
            // with DisplayId 1.
            if (me != null && !me.IsConfigured)
            {
                GarlanixTracer.TraceInformation(string.Format("HostSearchControl.Open() - Adding myself to flow - for device id {0:x} unit id {1:x}", DeviceUI.Actual.DeviceId, DeviceUI.Actual.UnitId));
                me.IsConfigured = true;
                DeviceUI.Actual.GlobalFlowSettings.IsCurrentHostRemoved = false;
                // Retaking the snapshot keeps the host just added from being counted as a
                // discovery; without it, WasDiscoverySuccessful would see a new configured host or
                // new bridges and report success at once.
                SaveConfiguredHosts();
            }


            // Discovery starts only after the snapshot is final, so every later comparison uses
            // the post-add baseline.
            StartAutomaticDiscovery(_currentDiscoveryGUID);

            var storyboard = SpinnerLayer.TryFindResource("FadeInStoryboard") as Storyboard;
            if (storyboard != null)
            {
                storyboard.Begin();
            }

            MoreShade.Visibility = Visibility.Visible;
            MoreLayer.Visibility = Visibility.Visible;

            // Both areas stay disabled until TransitionOut_Completed enables them again.
            CoreUI.DisableAreas();
            DeviceUI.DisableAreas();
        }

        /// <summary>
        /// Rebuilds the snapshot from the hosts currently marked configured, in collection order,
        /// and returns how many there are.
        /// </summary>
        private Int32 SaveConfiguredHosts()
        {
            this.initialConfiguredHosts = new List<CustomHostInfoObject>();
            foreach (var host in DeviceUI.Actual.HostInfoCollection.Where(host => host.IsConfigured))
            {
                this.initialConfiguredHosts.Add(host);
            }

            return this.initialConfiguredHosts.Count;
        }

        /// <summary>
        /// Reports success when the host picture changed since Open. Zero bridges across the
        /// configured hosts is always a failure; otherwise any change in the bridge total, up or
        /// down, is a success. Both totals count only configured hosts: those at Open, and those
        /// now.
        /// </summary>
        private bool WasDiscoverySuccessful()
        {
            // Check for count changes first
            Int32 initialBridgeCount = initialConfiguredHosts.Sum(x => x.BridgeCollection.Count);
            // Example: the snapshot hosts have 1 and 2 bridges, a total of 3; if the configured
            // hosts now total 4 or 2, the result is success, and if they total 3, the host lists
            // are compared next.
            Int32 currentBridgeCount = DeviceUI.Actual.HostInfoCollection.Where(host => host.IsConfigured).Sum(x => x.BridgeCollection.Count);
            // Zero bridges is a failure even if the snapshot had bridges, so losing every bridge
            // never counts as success.
            if (currentBridgeCount == 0)
            {
                return false;
            }
            else if (currentBridgeCount != initialBridgeCount)
            {
                return true;
            }

            // Check if the hosts changed
            int index = 0;
            // Hosts are compared by HostId in collection order. With snapshot [A,B], the list
            // [B,A] succeeds at index 0 and [A,B,C] succeeds at index 2, while [A] with an equal
            // bridge total ends the loop and reports failure.
            foreach (var host in DeviceUI.Actual.HostInfoCollection.Where(host => host.IsConfigured))
            {
                if (index >= this.initialConfiguredHosts.Count ||
                    !host.HostId.Equals(this.initialConfiguredHosts[index].HostId))
                {
                    return true;
                }

                index++;
            }

            return false;
        }

        /// <summary>
        /// Resets the spinner text to the searching message and sends the start request with the
        /// given discovery id.
        /// </summary>
        private void StartAutomaticDiscovery(String guid)
        {
            LanbeTro.GarlanixTracer.TraceInformation(
                string.Format("HostSearchControl.StartAutomaticDiscovery() for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            this.SpinnerText.Text = CoreUI.Actual.TryFindResource("Flow:SettingUpFlowSearching") as string;
            FenleRix.Util.PostToMgr.SendFlowDiscoveryStart(
                 DeviceUI.Actual.DeviceId,
                 DeviceUI.Actual.UnitId,
                 0u,
                 guid);
        }

        /// <summary>
        /// Sends the stop request and stops the text timer, so a pending Tick does not overwrite
        /// the spinner text afterwards.
        /// </summary>
        private void EndDiscovery()
        {
            LanbeTro.GarlanixTracer.TraceInformation("[Flow] EndDiscovery()");

            FenleRix.Util.PostToMgr.SendFlowDiscoveryStop(
                 DeviceUI.Actual.DeviceId,
                 DeviceUI.Actual.UnitId,
                 0u);

            this.StopTextChangedTimer();
        }

        /// <summary>
        /// Runs for each host report while the overlay is open.
        /// </summary>
        private void HostSearchControl_FlowHostInfo(object sender, FlowHostInfoEventArgs e)
        {
            LanbeTro.GarlanixTracer.TraceInformation(
                string.Format("HostSearchControl_FlowHostInfo() for device id {0:x} unit id {1:x}",
                    e.Data.device_id,
                    e.Data.unit_id));

            // Reports for other devices are skipped; because of the short-circuit, the success
            // check runs only for this device's reports.
            if (DeviceUI.Actual.DeviceId == e.Data.device_id &&
                WasDiscoverySuccessful())
            {
                // _currHostSearchControlScreen changes only when a screen storyboard completes. A
                // host arriving after the failed screen has shown succeeds the connection (success
                // screen, Flow on); in any other state only the spinner text is updated.
                if (_currHostSearchControlScreen == HostSearchControlScreen_State.Failed)
                {
                    this.ConnectionSucceeded();
                }
                else
                {
                    VerifyHostDiscovery();
                }
            }
        }

        /// <summary>
        /// Runs whenever the core raises FlowStopped while subscribed; it logs the end, chooses
        /// success or the failed screen, then stops discovery.
        /// </summary>
        private void HostSearchControl_FlowStopped(object sender, FlowStoppedEventArgs e)
        {
            LanbeTro.GarlanixTracer.TraceInformation(
                string.Format("HostSearchControl_FlowStopped() for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            // A failure while building the analytics event is only logged, so the success or
            // failure handling below still runs.
            try
            {
                GarlanixAnalytics.UIToAnalytics.AddEvent("ui", "discovery_ended",
                DeviceUI.DeviceId.ToString("x"),
                "",
                DeviceUI.Actual.HostInfoCollection.Where(x => x.IsConfigured).Count().ToString(),
                _currentDiscoveryGUID);
            }
            catch(Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("HostSearchControl_FlowStopped() - exception:{0}", ex));
            }

            // If nothing changed, the failed screen is shown and its Completed handler sets the
            // state to Failed; a later matching host report then calls ConnectionSucceeded.
            if(WasDiscoverySuccessful())
            {
                this.ConnectionSucceeded();
            }
            else
            {
                if (_showScanningFailedContainerStoryboard != null)
                {
                    _showScanningFailedContainerStoryboard.Begin();
                }
            }

            // The stop request is sent on both paths, and it also stops the text timer.
            this.EndDiscovery();
        }

        /// <summary>
        /// On success it shows the found text; the timer, when configured, switches it to the
        /// setting-up text five seconds later.
        /// </summary>
        public void VerifyHostDiscovery()
        {
            LanbeTro.GarlanixTracer.TraceInformation(
                string.Format("HostSearchControl.VerifyHostDiscovery() for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            if (this.WasDiscoverySuccessful())
            {
                this.SpinnerText.Text = CoreUI.Actual.TryFindResource("Flow:SettingUpFlowFound") as string;
                textChangeTimer.Start();
            }
        }

        /// <summary>
        /// userCanceled skips only the success animation; Flow is still enabled, the arrangement
        /// screen shown and the tutorial cleared.
        /// </summary>
        public void ConnectionSucceeded(bool userCanceled = false)
        {
            LanbeTro.GarlanixTracer.TraceInformation(
                string.Format("HostSearchControl.ConnectionSucceeded() for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            // Begin Success animation
            if (!userCanceled && _showScanningSucceededContainerStoryboard != null)
            {
                _showScanningSucceededContainerStoryboard.Begin();
            }

            // Enable Flow if it is still off
            if (!DeviceUI.Actual.GlobalFlowSettings.IsFlowEnabled)
            {
                // Called only when Flow is off, so a Flow that is already on is not switched
                // again.
                DeviceUI.Actual.IsFlowEnabledChange(true);
            }

            // If Flow was on before, show the screen arrangement screen; otherwise fade it in.
            if (this.PreviousFlowEnabledState)
            {
                DeviceUI.Actual.ShowScreenArrangementControl();
            }
            else
            {
                DeviceUI.Actual.FadeInScreenArrangementControl();
            }

            // Clear the Flow tutorial settings
            DeviceUI.Actual.SetShowFlowTutorialSettings(false);

            DeviceUI.Actual.GlobalFlowSettings.ShowFlowTutorial = false;
        }

        /// <summary>
        /// One-shot: it stops itself before changing the text, so it fires once per Start.
        /// </summary>
        private void textChangeTimer_Tick(object sender, EventArgs e)
        {
            this.textChangeTimer.Stop();
            this.SpinnerText.Text = CoreUI.Actual.TryFindResource("Flow:SettingUpFlow") as string;
        }

        /// <summary>
        /// Puts Flow back to PreviousFlowEnabledState, which undoes enabling done during this
        /// session, then shows the arrangement screen and closes.
        /// </summary>
        public void CloseAndResetFlow()
        {
            LanbeTro.GarlanixTracer.TraceInformation(
                string.Format("HostSearchControl.CloseAndResetFlow() for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            // Restore previous Flow state
            DeviceUI.Actual.IsFlowEnabledChange(this.PreviousFlowEnabledState);
            DeviceUI.Actual.ShowScreenArrangementControl();
            Close();
        }

        /// <summary>
        /// Handlers are removed before the open check, so a Close on a closed control still
        /// unsubscribes.
        /// </summary>
        public void Close()
        {
            CoreUI.Actual.FlowHostInfo -= HostSearchControl_FlowHostInfo;
            CoreUI.Actual.FlowStopped -= HostSearchControl_FlowStopped;

            // The open flag, layers and areas are reset in TransitionOut_Completed, not here.
            if (!IsHostSearchControlOpen)
            {
                return;
            }

            // Play out animation
            if (_moreTransitionOut != null)
            {
                _moreTransitionOut.Begin();
            }
        }

        /// <summary>
        /// Resetting the state to None and clearing the open flag lets the next Open start fresh.
        /// </summary>
        private void TransitionOut_Completed(object sender, EventArgs e)
        {
            this._currHostSearchControlScreen = HostSearchControlScreen_State.None;
            DeviceUI.EnableAreas();
            CoreUI.EnableAreas();

            MoreShade.Visibility = Visibility.Hidden;
            MoreLayer.Visibility = Visibility.Hidden;
            IsHostSearchControlOpen = false;
        }

        // Align with the right edge of the target, just above its top edge.
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // Example: target 100 wide, popup 40 by 20 gives (60, -26); the right edges line up
            // and the popup's bottom sits 6 above the target's top. The offset argument is not
            // used.
            CustomPopupPlacement textPopupPlacement = new CustomPopupPlacement(
                new Point(
                    targetSize.Width - popupSize.Width,
                    -6 - popupSize.Height),
                PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { textPopupPlacement };
        }

        // Align with the right edge of the target, just underneath its bottom edge.
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Same x as above; y is the target height plus 6, so a 30-high target puts the popup's
            // top at 36.
            CustomPopupPlacement textPopupPlacement = new CustomPopupPlacement(
                new Point(
                    targetSize.Width - popupSize.Width,
                    targetSize.Height + 6),
                PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { textPopupPlacement };
        }

        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Starts 2 left of the target's left edge and 2 below its bottom, independent of the
            // popup size.
            CustomPopupPlacement textPopupPlacement = new CustomPopupPlacement(
                new Point(
                    -2,
                    targetSize.Height + 2),
                PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { textPopupPlacement };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only by the CoreUI and DeviceUI setters in this class.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Event Handlers



        /// <summary>
        /// Only logs; the spinner fade-in has no other effect here.
        /// </summary>
        private void SpinnerFadeIn_Completed(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("HostSearch SpinnerFadeIn_Completed()");
        }

        private void SpinnerFadeOut_Completed(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("SpinnerFadeOut_Completed()");
        }

        /// <summary>
        /// Cancel stops discovery first, then keeps a successful result, enabling Flow without the
        /// success animation, or otherwise restores the earlier Flow state.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation(
                string.Format("CancelButton_Click for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            // The stop is sent before the success check, so the decision uses the hosts known at
            // the moment of cancel.
            this.EndDiscovery();

            if (this.WasDiscoverySuccessful())
            {
                this.ConnectionSucceeded(true);
                this.Close();
            }
            else
            {
                this.CloseAndResetFlow();
            }

            // Logged after the close path runs, with the configured host count at that point and
            // the session's discovery id.
            UIToAnalytics.AddEvent("ui", "discovery_canceled",
                DeviceUI.DeviceId.ToString("x"),
                "",
                DeviceUI.Actual.HostInfoCollection.Where(x => x.IsConfigured).Count().ToString(),
                _currentDiscoveryGUID);
        }




        #endregion



        #region Private functions

        /// <summary>
        /// Stops the text timer so no pending Tick changes the spinner text.
        /// </summary>
        private void StopTextChangedTimer()
        {
            if (this.textChangeTimer != null)
            {
                this.textChangeTimer.Stop();
            }
        }

        #endregion

        /// <summary>
        /// Retry keeps the discovery id and does not retake the snapshot, so success is still
        /// measured against the hosts configured in Open; no new started event is sent.
        /// </summary>
        private void FailedRetryButton_Click(object sender, RoutedEventArgs e)
        {
            StartAutomaticDiscovery(_currentDiscoveryGUID);

            if (_showScanningContainerStoryboard != null)
            {
                _showScanningContainerStoryboard.Begin();
            }
        }

        /// <summary>
        /// Stops the timer, then restores the earlier Flow state and closes.
        /// </summary>
        private void FailedCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.StopTextChangedTimer();
            this.CloseAndResetFlow();
        }

        /// <summary>
        /// Only closes; ConnectionSucceeded has already enabled Flow and shown the arrangement
        /// screen.
        /// </summary>
        private void SuccessButton_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation(
                string.Format("SuccessButton_Click for device id {0:x} unit id {1:x}",
                    DeviceUI.Actual.DeviceId,
                    DeviceUI.Actual.UnitId));

            Close();
        }

        private void TroubleshootingHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.OpenFlowHelpPage("help-calbeliaflow", DeviceUI.DeviceId, DeviceUI.ExtendedId, "troubleshooting");
        }

        /// <summary>
        /// Each Completed handler records which screen is now showing; the FlowHostInfo handler
        /// checks for Failed.
        /// </summary>
        private void ShowScannerStoryboard_Completed(object sender, EventArgs e)
        {
            this._currHostSearchControlScreen = HostSearchControlScreen_State.Scanning;
        }

        private void ShowScanningFailedStoryboard_Completed(object sender, EventArgs e)
        {
            this._currHostSearchControlScreen = HostSearchControlScreen_State.Failed;
        }

        private void ShowScanningCompleteStoryboard_Completed(object sender, EventArgs e)
        {
            this._currHostSearchControlScreen = HostSearchControlScreen_State.Success;
        }
    }
}
