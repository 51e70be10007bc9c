/*
 * Backs the per-device application profile area, with a strip that shows one of three panels:
 * disabled, select or add. Button and list handlers take the clicked item from the sender's Tag
 * and pass the work to the DeviceBase held as DataContext. A non-instant Show*Panel call records
 * which panel to show. AppProfPanelSlide_Completed then measures that panel, clamps its height
 * between the strip's MinHeight and MaxHeight and animates the strip to it.
 * AppProfHeightStoryboard_Completed fixes that height and clears the record, while instant calls
 * set the height at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FenleRix.Models;
using FenleRix.Util;
using LanbeTro;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using LanbeTro.Models;
using LanbeTro.Helpers;
using PlacementMode = System.Windows.Controls.Primitives.PlacementMode;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for DeviceAppProfileControl.xaml
    /// </summary>
    public partial class DeviceAppProfileControl : UserControl
    {
        /// <summary>
        /// Set from DataContext only when it is a DeviceBase; every handler that uses it expects
        /// that assignment to have happened first.
        /// </summary>
        private DeviceBase _deviceBase;

        /// <summary>
        /// Starts true and is set to false by the first click on the app profiles button.
        /// </summary>
        public bool IsFirstVisit = true;

        #region Constructor

        public DeviceAppProfileControl()
        {
            this.InitializeComponent();
            this.DataContextChanged += DeviceAppProfileControl_DataContextChanged;
        }

        private void DeviceAppProfileControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When DataContext changes to something that is not a DeviceBase, the earlier device
            // is kept rather than cleared.
            if (this.DataContext is DeviceBase)
            {
                _deviceBase = this.DataContext as DeviceBase;
            }
        }

        #endregion Constructor

        #region Handlers

        public void AppProfilePopupShade_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _deviceBase.AppProfilePopupShade_MouseDown();
            // After the device handles the shade click, the list's selection is set back to the
            // device's selected profile, so the list matches the device again.
            this.AppSpecificListView.SelectedItem = _deviceBase.SelectedAppProfile;
        }

        public void AppProfilesButton_Clicked(object sender, RoutedEventArgs e)
        {
            _deviceBase.AppProfilesButton_Clicked();
            IsFirstVisit = false;
        }

        public void AppProfileDefaults_Click(object sender, RoutedEventArgs e)
        {
            _deviceBase.SetAppProfile(null);
        }

        public void AppProfileItem_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            if (fe == null)
            {
                return;
            }

            AppProfileItem ap = fe.Tag as AppProfileItem;
            // Selection is updated before the null check, so a Tag that is not an AppProfileItem
            // clears the list's selection and nothing else happens.
            this.AppSpecificListView.SelectedItem = ap;

            if (ap == null)
            {
                return;
            }

            _deviceBase.AppProfileItem(ap);
        }

        public void AppProfileDelete_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            if (fe == null)
            {
                return;
            }

            AppProfileItem ap = fe.Tag as AppProfileItem;
            if (ap == null)
            {
                return;
            }

            // Only Custom profiles are deleted; clicks on items of any other type are ignored.
            if (AppProfileItemType.Custom != ap.Type)
            {
                return;
            }

            // Closes the popup and resyncs the selection first, through the same handler the shade
            // uses; that handler ignores its event args, so null is passed.
            AppProfilePopupShade_MouseDown(this, null);

            _deviceBase.AppProfileDelete(ap);
            // Marks the click handled so it does not bubble on to enclosing elements.
            e.Handled = true;
        }

        public void AppProfileAdd_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            if (fe == null)
            {
                return;
            }

            ShortcutItem item = fe.Tag as ShortcutItem;
            if (item == null)
            {
                return;
            }
            
            // Logs the addition with the device id as lowercase hex (id 4660 becomes "1234") and
            // the app's name and path, before the profile is added.
            GarlanixAnalytics.UIToAnalytics.AddEvent("settings", "application_profile_added", _deviceBase.Actual.DeviceId.ToString("x"), "", item.Name.ToString(), "", new GarlanixAnalytics.AnalyticsMessages.BasicAppInfo(item.FullPath));

            _deviceBase.AppProfileAdd(item, true, false);
        }

        /// <summary>
        /// Any application can be given a profile: its executable is chosen in a file dialog.
        /// </summary>
        public void AppProfileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Applications (*.exe)|*.exe";
            // ShowDialog returns a nullable bool; cancelling or closing gives false, so only a
            // confirmed choice carries on.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The chosen path is wrapped as a ShortcutItem so it goes through the same analytics
            // event and AppProfileAdd call as AppProfileAdd_Click.
            ShortcutItem item = new ShortcutItem(dialog.FileName);
            GarlanixAnalytics.UIToAnalytics.AddEvent("settings", "application_profile_added", _deviceBase.Actual.DeviceId.ToString("x"), "", item.Name.ToString(), "", new GarlanixAnalytics.AnalyticsMessages.BasicAppInfo(item.FullPath));

            _deviceBase.AppProfileAdd(item, true, false);
        }

        #endregion Handlers

        #region AppProfPanelSlide_Completed

        /// <summary>
        /// State of one slide: the height storyboard in flight, the panel being slid to and the
        /// clamped height it animates to. The panel is set by the non-instant Show*Panel methods
        /// and cleared once the height animation completes.
        /// </summary>
        private Storyboard _appProfGridHeightStoryboard = null;
        private FrameworkElement _activeAppProfPanel = null;
        private double _appProfTargetHeight = 0.0;

        public virtual void AppProfPanelSlide_Completed(object sender, EventArgs e)
        {
            // Instant shows do not set the active panel, so in that case there is nothing to size
            // here.
            if (_activeAppProfPanel == null)
                return;
            FrameworkElement stripPanel = (_activeAppProfPanel.Parent as FrameworkElement);
            if (stripPanel == null)
                return;

            // The strip is opened to MaxHeight for the measure so its current height does not
            // limit the panel's DesiredSize, then restored so the animation starts from where the
            // strip is now.
            double initialHeight = stripPanel.Height;
            stripPanel.Height = stripPanel.MaxHeight;
            _activeAppProfPanel.UpdateLayout();
            // Clamps the desired height to MinHeight and MaxHeight: with Min 100 and Max 400, 520
            // gives 400, 60 gives 100 and 250 stays 250.
            this._appProfTargetHeight = (_activeAppProfPanel.DesiredSize.Height > stripPanel.MaxHeight) ? stripPanel.MaxHeight : (_activeAppProfPanel.DesiredSize.Height < stripPanel.MinHeight) ? stripPanel.MinHeight : _activeAppProfPanel.DesiredSize.Height;
            stripPanel.Height = initialHeight;

            _appProfGridHeightStoryboard = new Storyboard();
            // An Auto height is NaN and cannot be an animation start value; in that case nothing
            // is animated and the completed handler does not run.
            if (!Double.IsNaN(stripPanel.Height))
            {
                // Animates over 500 ms with ease-in-out from the current height to the clamped
                // target.
                DoubleAnimation da = new DoubleAnimation(this._appProfTargetHeight, TimeSpan.FromMilliseconds(500));
                Storyboard.SetTarget(da, stripPanel);
                Storyboard.SetTargetProperty(da, new PropertyPath(FrameworkElement.HeightProperty));
                CubicEase ease = new CubicEase();
                ease.EasingMode = EasingMode.EaseInOut;
                da.EasingFunction = ease;

                _appProfGridHeightStoryboard.Completed += AppProfHeightStoryboard_Completed;
                _appProfGridHeightStoryboard.Children.Add(da as Timeline);

                _appProfGridHeightStoryboard.Begin();
            }
        }

        void AppProfHeightStoryboard_Completed(object sender, EventArgs e)
        {
            if (_activeAppProfPanel == null)
                return;
            FrameworkElement stripPanel = (_activeAppProfPanel.Parent as FrameworkElement);
            if (stripPanel == null)
                return;

            // Unhooks and removes the finished storyboard so it no longer holds Height; Height
            // then falls back to its earlier local value, which is why the target is written
            // directly afterwards.
            _appProfGridHeightStoryboard.Stop();
            _appProfGridHeightStoryboard.Completed -= AppProfHeightStoryboard_Completed;
            _appProfGridHeightStoryboard.Remove();
            _appProfGridHeightStoryboard = null;

            stripPanel.Height = _appProfTargetHeight;
            // Clearing the active panel ends this slide; another slide needs a new Show*Panel
            // call.
            _activeAppProfPanel = null;
        }

        #endregion AppProfPanelSlide_Completed

        /// <summary>
        /// Each panel is checked on its own; a panel with no ScrollViewer descendant is left alone.
        /// </summary>
        public void ScrollViewersToTop()
        {
            ScrollViewer sv;
            if ((sv = AppProfSelectPanel.FindFirstChildOfType<ScrollViewer>()) != null)
            {
                sv.ScrollToTop();
            }
            if ((sv = AppProfAddPanel.FindFirstChildOfType<ScrollViewer>()) != null)
            {
                sv.ScrollToTop();
            }
        }

        #region Storyboard helpers

        public void ShowAppDisabledPanel(bool instant)
        {
            if (instant)
            {
                // Uses the disabled grid's measured height as is, with no clamp to the strip's
                // limits, unlike the select and add panels.
                this.AppProfStripPanel.Height = this.AppProfDisabledGrid.DesiredSize.Height;
            }
            else
            {
                // Only recorded here; the height is sized later by AppProfPanelSlide_Completed.
                _activeAppProfPanel = AppProfDisabledGrid;
            }
            // The storyboard is looked up by key in the grid's resources; if none is found, any
            // height set above still applies but no storyboard is begun.
            Storyboard appProfPanelStoryboard = this.AppProfileGrid.TryFindResource(instant ? "AppProfDisabledPanelInstantStoryboard" : "AppProfDisabledPanelSlideStoryboard") as Storyboard;
            if (appProfPanelStoryboard != null)
            {
                appProfPanelStoryboard.Begin();
            }
        }

        public void ShowAppSelectPanel(bool instant)
        {
            if (instant)
            {
                // Capped at MaxHeight only, so a desired height below MinHeight is used as is:
                // with Max 400, a desired 520 gives 400.
                this.AppProfStripPanel.Height = (AppProfSelectPanel.DesiredSize.Height > AppProfStripPanel.MaxHeight) ? AppProfStripPanel.MaxHeight : AppProfSelectPanel.DesiredSize.Height;
            }
            else
            {
                _activeAppProfPanel = AppProfSelectPanel;
            }
            Storyboard appProfPanelStoryboard = this.AppProfileGrid.TryFindResource(instant ? "AppProfSelectPanelInstantStoryboard" : "AppProfSelectPanelSlideStoryboard") as Storyboard;
            if (appProfPanelStoryboard != null)
            {
                appProfPanelStoryboard.Begin();
            }
        }

        public void ShowAppAddPanel(bool instant)
        {
            if (instant)
            {
                // Same MaxHeight-only cap as the select panel.
                this.AppProfStripPanel.Height = (AppProfAddPanel.DesiredSize.Height > AppProfStripPanel.MaxHeight) ? AppProfStripPanel.MaxHeight : AppProfAddPanel.DesiredSize.Height;
            }
            else
            {
                _activeAppProfPanel = AppProfAddPanel;
            }
            Storyboard appProfPanelStoryboard = this.AppProfileGrid.TryFindResource(instant ? "AppProfAddPanelInstantStoryboard" : "AppProfAddPanelSlideStoryboard") as Storyboard;
            if (appProfPanelStoryboard != null)
            {
                appProfPanelStoryboard.Begin();
            }
        }

        #endregion Storyboard helpers
        #region Plugin Onboarding Hooks

        private void InstallPluginProfilesButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Hands over to the device's onboarding view, starting it in the SCANNING state.
            _deviceBase.ShowDeviceOnboardingControl(PluginOnboardingInstallerStates.SCANNING);
        }
        #endregion Plugin Onboarding Hooks
    }
}
