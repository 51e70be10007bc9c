/*
 * Runs a modal layer that lets the user pick a device backup and restore it. Six grids inside
 * RestoreLayer act as pages: backup list, confirmation, restoring, error, partial success and
 * success. Each GoTo method shows one of these pages and hides the other five. ShowRestoreScreen
 * opens the layer and stores the device ids, and the list of backups arrives separately through
 * GetDeviceBackupListResponse. Confirming sends a restore request through PostToMgr and keeps the
 * returned token; manager responses are acted on only when they carry that token, and a spinner
 * timeout aborts the request. Closing runs an out storyboard whose Completed handler collapses the
 * layer and clears IsRestoreBackupsControlOpen.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using GarlanixAnalytics;
using FenleRix.Models;
using FenleRix.Util;
using FenleRix.Util.MgrToUiMessages;
using LanbeTro;
using LanbeTro.Models;
using Calbelia;

#endregion

namespace FenleRix.Controls.BackupRestore
{
    /// <summary>
    ///     Interaction logic for RestoreBackupsControl.xaml
    /// </summary>
    public partial class RestoreBackupsControl : UserControl, INotifyPropertyChanged
    {
        // Transitions
        private readonly Storyboard _restoreTransitionIn;
        /// <summary>
        /// Storyboards are looked up by key in the constructor and can be null when a resource is
        /// missing or is not a Storyboard. Later uses either go through ?. or, for the in
        /// transition, an explicit null check.
        /// </summary>
        private readonly Storyboard _restoreTransitionOut;

        // Success Feedback
        private readonly Storyboard _restoreSuccessFadeIn;
        private readonly Storyboard _restoreSuccessFadeOut;

        /// <summary>
        /// The partial-success fade-in has no matching fade-out. The partial page stays up until
        /// the user presses its continue button, which goes through CloseModal.
        /// </summary>
        private readonly Storyboard _restoreSuccessPartialFadeIn;
         
        /// <summary>
        /// Set by ShowRestoreScreen and reused for every restore request and for the plugin
        /// manifest updates after a restore, including retries.
        /// </summary>
        private uint _lastDeviceId;
        private uint _lastExtendedId;
        /// <summary>
        /// Token returned by the latest restore request. DeviceBackupRestoredResponse and
        /// GetRestorePluginListResponse compare incoming tokens with it, and ShowSpinner hands it
        /// to the spinner. It is overwritten after a timeout abort.
        /// </summary>
        private string _lastRestoreProcessToken;

        /// <summary>
        /// Dereferenced without null checks for analytics ids, MoreSettingsCtl and CoreWindow, so
        /// it must be set before any button or manager response reaches these handlers.
        /// </summary>
        public IDeviceUI DeviceUI
        {
            get => (IDeviceUI) GetValue(DeviceUIProperty);
            set => SetValue(DeviceUIProperty, value);
        }

        public static readonly DependencyProperty DeviceUIProperty = DependencyProperty.Register("DeviceUI",
            typeof(IDeviceUI), typeof(RestoreBackupsControl), new PropertyMetadata(null));

        /// <summary>
        /// Blocks ShowRestoreScreen while true. It becomes true when the layer opens and false only
        /// in the completion handlers of the close transition or the success fade-out.
        /// </summary>
        public bool IsRestoreBackupsControlOpen
        {
            get => (bool) GetValue(IsRestoreBackupsControlOpenProperty);
            set => SetValue(IsRestoreBackupsControlOpenProperty, value);
        }

        public static readonly DependencyProperty IsRestoreBackupsControlOpenProperty =
            DependencyProperty.Register("IsRestoreBackupsControlOpen", typeof(bool), typeof(RestoreBackupsControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Its Path is what StartRestoreProcess sends, and ContinueRestoreButton is enabled exactly
        /// when it is non-null.
        /// </summary>
        public DeviceBackupItem SelectedDeviceBackup
        {
            get => (DeviceBackupItem) GetValue(SelectedDeviceBackupProperty);
            set => SetValue(SelectedDeviceBackupProperty, value);
        }

        public static readonly DependencyProperty SelectedDeviceBackupProperty =
            DependencyProperty.Register("SelectedDeviceBackup", typeof(DeviceBackupItem),
                typeof(RestoreBackupsControl), new PropertyMetadata(null));

        /// <summary>
        /// Created once in the constructor and then cleared and refilled in place, so bindings to
        /// this instance keep working across refreshes.
        /// </summary>
        public ObservableCollection<DeviceBackupItem> DeviceBackupItems { get; set; }

        /// <summary>
        /// Default view of DeviceBackupItems, sorted by Timestamp descending so the newest backup
        /// is listed first.
        /// </summary>
        public ICollectionView DeviceBackupsCollectionView { get; set; }

        /// <summary>
        /// Popup placement callback that aligns the popup's right edge with the target's right edge
        /// and places it 6 above the target's top. For a 100-wide target and a 40x20 popup this
        /// gives (60, -26). The offset argument is not used.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            var place1 = new CustomPopupPlacement(
                new Point(targetSize.Width - popupSize.Width, -6 - popupSize.Height),
                PopupPrimaryAxis.Vertical);

            return new[] {place1};
        }

        /// <summary>
        /// Same right-edge alignment, with the popup 6 below the target's bottom. For a 100x30
        /// target and a 40-wide popup this gives (60, 36).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            var place1 = new CustomPopupPlacement(
                new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6),
                PopupPrimaryAxis.Vertical);

            return new[] {place1};
        }

        /// <summary>
        /// Places the popup 2 left of the target's left edge and 2 below its bottom, whatever the
        /// popup's size.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            var place1 = new CustomPopupPlacement(
                new Point(-2, targetSize.Height + 2),
                PopupPrimaryAxis.Vertical);

            return new[] {place1};
        }

        /**********************************************************/

        public RestoreBackupsControl()
        {
            GarlanixTracer.TraceInformation("Start");

            // Setting the DataContext to the control itself lets the XAML bind to the control's
            // own properties. It is done before InitializeComponent so bindings are created
            // against it.
            DataContext = this;
            InitializeComponent();

            // The collection is created after InitializeComponent, so bindings evaluated during
            // initialization saw null. The notification makes them re-read the property.
            DeviceBackupItems = new ObservableCollection<DeviceBackupItem>();
            OnPropertyChanged(nameof(DeviceBackupItems));

            // GetDefaultView returns the view WPF shares for this collection, so the sort also
            // applies to controls bound directly to DeviceBackupItems.
            DeviceBackupsCollectionView = CollectionViewSource.GetDefaultView(DeviceBackupItems);
            DeviceBackupsCollectionView.SortDescriptions.Add(new SortDescription(nameof(DeviceBackupItem.Timestamp),
                ListSortDirection.Descending));

            // Starts closed: the layer is collapsed and transparent, and every page grid is
            // hidden.
            HideAllViews();

            // TryFindResource returns null instead of throwing. A missing in-transition makes
            // ShowRestoreScreen do nothing.
            _restoreTransitionIn = RestoreGrid.TryFindResource("RestoreTransitionInStoryboard") as Storyboard;
            _restoreTransitionOut = RestoreGrid.TryFindResource("RestoreTransitionOutStoryboard") as Storyboard;

            _restoreSuccessFadeIn = RestoreGrid.TryFindResource("RestoredTransitionInStoryboard") as Storyboard;
            _restoreSuccessFadeOut = RestoreGrid.TryFindResource("RestoredTransitionOutStoryboard") as Storyboard;

            _restoreSuccessPartialFadeIn =
                RestoreGrid.TryFindResource("RestoredPartialTransitionInStoryboard") as Storyboard;
        }

        // Handler for when the restore layer closing animation is over
        private void RestoreTransitionOut_Completed(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            // Runs only after the close animation has finished, so the layer stays visible while
            // it fades. Clearing the flag here is what allows the next ShowRestoreScreen call to
            // open it again.
            RestoreLayer.Visibility = Visibility.Collapsed;
            IsRestoreBackupsControlOpen = false;
        }

        // Animates the restore back layer out
        private void RestoreLayerClose_Click(object sender, RoutedEventArgs e)
        {
            // CloseModal only starts an animation, so the grid visibilities checked below still
            // describe the page the user dismissed.
            CloseModal();

            if (RestoreConfirmViewGrid.Visibility == Visibility.Visible)
            {
                UIToAnalytics.AddEvent("ui", "sso_dismiss_restore_confirmation_page", string.Empty,
                    AnalyticsStrings.GetUDID(DeviceUI.DeviceId));
            }
            else if (RestoreErrorViewGrid.Visibility == Visibility.Visible)
            {
                UIToAnalytics.AddEvent("ui", "sso_dismiss_restore_failure_page", string.Empty,
                    AnalyticsStrings.GetUDID(DeviceUI.DeviceId));
            }
            else if (RestoreViewGrid.Visibility == Visibility.Visible)
            {
                UIToAnalytics.AddEvent("ui", "sso_dismiss_backup_lists_page", string.Empty,
                    AnalyticsStrings.GetUDID(DeviceUI.DeviceId));
            }
        }

        /// <summary>
        /// Dismiss buttons and the partial-success continue path close through here. The actual
        /// collapse happens in RestoreTransitionOut_Completed.
        /// </summary>
        private void CloseModal()
        {
            GarlanixTracer.TraceInformation("Start");

            // Starts the RestoreBackupsControl transition animation 
            _restoreTransitionOut?.Begin();
        }

        /// <summary>
        /// Resets to the closed state. HideSpinner re-enables the close button and unsubscribes the
        /// timeout handler. Opacity is zeroed so the in transitions fade from 0. The layer is
        /// Collapsed while the page grids are only Hidden.
        /// </summary>
        private void HideAllViews()
        {
            GarlanixTracer.TraceInformation("Start");

            HideSpinner();

            RestoreLayer.Opacity = 0;
            RestoreLayer.Visibility = Visibility.Collapsed;

            RestoreSuccessViewGrid.Opacity = 0;

            // Hide stuffs stuffs
            RestoreViewGrid.Visibility = Visibility.Hidden;
            RestoreConfirmViewGrid.Visibility = Visibility.Hidden;
            RestoringViewGrid.Visibility = Visibility.Hidden;
            RestoreErrorViewGrid.Visibility = Visibility.Hidden;
            PartialRestorationGrid.Visibility = Visibility.Hidden;
            RestoreSuccessViewGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Also re-checks the Continue button, because a backup may already be selected from an
        /// earlier list response.
        /// </summary>
        private void GoToRestoreListView()
        {
            GarlanixTracer.TraceInformation("Start");

            // Hide stuffs stuffs
            RestoreViewGrid.Visibility = Visibility.Visible;
            RestoreConfirmViewGrid.Visibility = Visibility.Hidden;
            RestoringViewGrid.Visibility = Visibility.Hidden;
            RestoreErrorViewGrid.Visibility = Visibility.Hidden;
            PartialRestorationGrid.Visibility = Visibility.Hidden;
            RestoreSuccessViewGrid.Visibility = Visibility.Hidden;

            EvaluateContinueRestoreButton();
        }

        /// <summary>
        /// Reached from the list page's Continue button; its confirm button starts the restore.
        /// </summary>
        private void GoToRestoreConfirmationView()
        {
            GarlanixTracer.TraceInformation("Start");

            // Hide stuffs stuffs
            RestoreViewGrid.Visibility = Visibility.Hidden;
            RestoreConfirmViewGrid.Visibility = Visibility.Visible;
            RestoringViewGrid.Visibility = Visibility.Hidden;
            RestoreErrorViewGrid.Visibility = Visibility.Hidden;
            PartialRestorationGrid.Visibility = Visibility.Hidden;
            RestoreSuccessViewGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shown while a restore request is outstanding. StartRestoreProcess switches here before
        /// sending the request.
        /// </summary>
        private void GoToRestoringView()
        {
            GarlanixTracer.TraceInformation("Start");

            // Hide stuffs stuffs
            RestoreViewGrid.Visibility = Visibility.Hidden;
            RestoreConfirmViewGrid.Visibility = Visibility.Hidden;
            RestoringViewGrid.Visibility = Visibility.Visible;
            RestoreErrorViewGrid.Visibility = Visibility.Hidden;
            PartialRestorationGrid.Visibility = Visibility.Hidden;
            RestoreSuccessViewGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reached on any result other than Success or Partial, or on a spinner timeout. Its Try
        /// again button resends the restore with the same selection.
        /// </summary>
        private void GoToRestoringErrorView()
        {
            GarlanixTracer.TraceInformation("Start");

            // Hide stuffs stuffs
            RestoreViewGrid.Visibility = Visibility.Hidden;
            RestoreConfirmViewGrid.Visibility = Visibility.Hidden;
            RestoringViewGrid.Visibility = Visibility.Hidden;
            RestoreErrorViewGrid.Visibility = Visibility.Visible;
            PartialRestorationGrid.Visibility = Visibility.Hidden;
            RestoreSuccessViewGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Its fade-in's Completed handler chains into the fade-out, which then closes the layer
        /// without user input.
        /// </summary>
        private void GoToRestoringSuccessView()
        {
            GarlanixTracer.TraceInformation("Start");

            // Hide stuffs stuffs
            RestoreViewGrid.Visibility = Visibility.Hidden;
            RestoreConfirmViewGrid.Visibility = Visibility.Hidden;
            RestoringViewGrid.Visibility = Visibility.Hidden;
            RestoreErrorViewGrid.Visibility = Visibility.Hidden;
            PartialRestorationGrid.Visibility = Visibility.Hidden;
            RestoreSuccessViewGrid.Visibility = Visibility.Visible;

            _restoreSuccessFadeIn?.Begin();
        }

        /// <summary>
        /// Unlike the success page, its fade-in completion does not close the layer; the user
        /// leaves through the continue button.
        /// </summary>
        private void GoToRestoringSuccessPartialView()
        {
            GarlanixTracer.TraceInformation("Start");

            // Hide stuffs stuffs
            RestoreViewGrid.Visibility = Visibility.Hidden;
            RestoreConfirmViewGrid.Visibility = Visibility.Hidden;
            RestoringViewGrid.Visibility = Visibility.Hidden;
            RestoreErrorViewGrid.Visibility = Visibility.Hidden;
            PartialRestorationGrid.Visibility = Visibility.Visible;
            RestoreSuccessViewGrid.Visibility = Visibility.Hidden;

            _restoreSuccessPartialFadeIn?.Begin();
        }

        private void ContinueFromListButtonOnClick(object sender, RoutedEventArgs e)
        {
            GoToRestoreConfirmationView();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EvaluateContinueRestoreButton();
        }

        /// <summary>
        /// Called on selection changes, when the list page is shown, and after each list refresh.
        /// </summary>
        private void EvaluateContinueRestoreButton()
        {
            if (SelectedDeviceBackup != null)
            {
                ContinueRestoreButton.IsEnabled = true;
            }
            else
            {
                ContinueRestoreButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Does nothing when no backup is selected. The token must be stored before ShowSpinner,
        /// because ShowSpinner passes _lastRestoreProcessToken to the spinner.
        /// </summary>
        private void StartRestoreProcess()
        {
            GarlanixTracer.TraceInformation("Start");

            // Send a restore request to the manager
            if (SelectedDeviceBackup != null)
            {
                GoToRestoringView();

                _lastRestoreProcessToken = PostToMgr.SendDeviceRestoreRequest(_lastDeviceId, _lastExtendedId,
                    SelectedDeviceBackup.Path);

                ShowSpinner(RestoringSpinnerButton);
            }
        }

        private void ConfirmRestoreButtonOnClick(object sender, RoutedEventArgs e)
        {
            StartRestoreProcess();
        }

        /// <summary>
        /// Reuses the stored ids and the current selection. The new token replaces the old one, so
        /// responses to the earlier attempt are ignored.
        /// </summary>
        private void TryAgainRestoreButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Resend the restore request
            StartRestoreProcess();
            UIToAnalytics.AddEvent("ui", "sso_retry_restoration", string.Empty,
                AnalyticsStrings.GetUDID(DeviceUI.DeviceId));
        }

        /// <summary>
        /// Leaves the confirmation page without restoring; the last argument tells the analytics
        /// event which page it came from.
        /// </summary>
        private void CancelRestoreButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Close
            CloseModal();
            UIToAnalytics.AddEvent("ui", "sso_keep_current_settings", "restore_confirmation_page",
                AnalyticsStrings.GetUDID(DeviceUI.DeviceId));
        }

        private void RestoreError_CancelRestoreButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Close
            CloseModal();
            UIToAnalytics.AddEvent("ui", "sso_keep_current_settings", "restore_error_page",
                AnalyticsStrings.GetUDID(DeviceUI.DeviceId));
        }

        /// <summary>
        /// Disables the close button while a restore is running. Removing the handler before adding
        /// it keeps repeated calls from subscribing twice. The initial timeout of 60 is in the same
        /// unit that GetRestorePluginListResponse adds per plugin.
        /// </summary>
        private void ShowSpinner(ButtonWithSpinner buttonWithSpinner)
        {
            GarlanixTracer.TraceInformation("Start");

            CloseRestoreLayerButton.IsEnabled = false;
            SpinnerControl.OnTimerExpiredStatusChanged -= SpinnerControl_OnTimerExpiredStatusChanged;
            SpinnerControl.OnTimerExpiredStatusChanged += SpinnerControl_OnTimerExpiredStatusChanged;
            SpinnerControl.ShowSpinnerLayer(buttonWithSpinner, 60, _lastRestoreProcessToken);
        }

        /// <summary>
        /// Unsubscribing keeps a timer that fires after a response has arrived from aborting a
        /// restore that already finished.
        /// </summary>
        private void HideSpinner()
        {
            GarlanixTracer.TraceInformation("Start");

            CloseRestoreLayerButton.IsEnabled = true;
            SpinnerControl.OnTimerExpiredStatusChanged -= SpinnerControl_OnTimerExpiredStatusChanged;
            SpinnerControl.HideSpinnerLayer();
        }

        /// <summary>
        /// The abort request must be sent with the current token before the token is reset. After
        /// the reset, later responses carrying the aborted token fail the token check in
        /// DeviceBackupRestoredResponse.
        /// </summary>
        private void SpinnerControl_OnTimerExpiredStatusChanged(object sender, TimerExpiredStatusChangedEventArgs e)
        {
            HideSpinner();
            PostToMgr.SendDeviceRestoreAbortRequest(_lastRestoreProcessToken);
            _lastRestoreProcessToken = "";

            GoToRestoringErrorView();

            GarlanixTracer.TraceError("Spinner timeout happened for restoring a backup");
        }

        /// <summary>
        /// Second step of the success sequence: starts the fade-out and closes the More Settings
        /// control; the layer itself closes when the fade-out completes.
        /// </summary>
        private void RestoredTransitionInStoryboard_OnCompleted(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            RestoringViewGrid.Visibility = Visibility.Hidden;
            _restoreSuccessFadeOut?.Begin();

            // Close the More Settings Control
            DeviceUI.Actual.MoreSettingsCtl.Close();
        }

        /// <summary>
        /// Closes the layer directly, without _restoreTransitionOut, and clears the flag so the
        /// screen can be reopened.
        /// </summary>
        private void RestoredTransitionOutStoryboard_OnCompleted(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            RestoreSuccessViewGrid.Visibility = Visibility.Hidden;
            RestoreLayer.Visibility = Visibility.Collapsed;
            
            IsRestoreBackupsControlOpen = false;
        }

        /// <summary>
        /// Closes More Settings but leaves the partial-success page visible for the user to
        /// acknowledge.
        /// </summary>
        private void RestoredPartialTransitionInStoryboard_OnCompleted(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            RestoringViewGrid.Visibility = Visibility.Hidden;

            // Close the More Settings Control
            DeviceUI.Actual.MoreSettingsCtl.Close();
        }

        /// <summary>
        /// Closes the layer from the partial-success page like the other dismiss buttons, without
        /// an analytics event.
        /// </summary>
        private void ContinueFromPartialSuccessButtonOnClick(object sender, RoutedEventArgs e)
        {
            CloseModal();
        }

        /// <summary>
        /// Ignored while the layer is already open, and does nothing when the in-transition
        /// storyboard was not found. It does not touch the backup list, so the previous list and
        /// selection remain until a new list response arrives.
        /// </summary>
        public void ShowRestoreScreen(uint deviceId, uint extendedId)
        {
            GarlanixTracer.TraceInformation("Start");

            // Return early if the RestoreUI is currently open
            if (IsRestoreBackupsControlOpen == true)
            {
                return;
            }

            if (_restoreTransitionIn != null)
            {
                // Resets opacities to 0 before the in transition starts, so a reopened layer fades
                // in from the closed state.
                HideAllViews();

                _lastDeviceId = deviceId;
                _lastExtendedId = extendedId;

                // Starts the RestoreBackupsControl transition animation 
                _restoreTransitionIn.Begin();

                // Enable the user control layer that covers the entire window               
                RestoreLayer.Visibility = Visibility.Visible;
                IsRestoreBackupsControlOpen = true;

                GoToRestoreListView();
            }
        }

        /// <summary>
        /// Any result other than STATUS_SUCCESS leaves the current list and selection unchanged. On
        /// success the list is rebuilt from the non-blank paths only.
        /// </summary>
        public void GetDeviceBackupListResponse(DeviceBackupListResponseMessage deviceBackupListResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start");

            switch (deviceBackupListResponseMessage.result)
            {
                case HttpStatusCodes.STATUS_SUCCESS:
                    DeviceBackupItems.Clear();

                    foreach (var i in deviceBackupListResponseMessage.BackupPaths)
                    {
                        if (!string.IsNullOrWhiteSpace(i))
                        {
                            DeviceBackupItems.Add(new DeviceBackupItem(i));
                        }
                    }

                    if (DeviceBackupItems.Count > 0)
                    {
                        // OrderBy is stable, so LastOrDefault picks the greatest Timestamp, and on
                        // a tie the entry added later. For timestamps 1, 3, 2 it selects the entry
                        // with 3.
                        SelectedDeviceBackup = DeviceBackupItems.OrderBy(x => x.Timestamp).LastOrDefault();
                    }
                    else
                    {
                        SelectedDeviceBackup = null;
                    }

                    EvaluateContinueRestoreButton();

                    // The collection raises its own change events. These notifications re-announce
                    // both properties for bindings that read them as values.
                    OnPropertyChanged(nameof(DeviceBackupItems));
                    OnPropertyChanged(nameof(DeviceBackupsCollectionView));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Responses whose token differs from the stored one are logged and dropped. This covers
        /// earlier attempts and requests aborted after a timeout.
        /// </summary>
        public void DeviceBackupRestoredResponse(DeviceRestoreResponseMessage deviceRestoreResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start");

            if (_lastRestoreProcessToken != deviceRestoreResponseMessage.Token)
            {
                GarlanixTracer.TraceInformation(
                    $"Restore tokens don't match. Last token:{_lastRestoreProcessToken}, received token:{deviceRestoreResponseMessage.Token}, restore status:{deviceRestoreResponseMessage.RestoreResult}");
                return;
            }

            HideSpinner();

            GarlanixTracer.TraceInformation("Show the correct result page");

            // Success and Partial get their own pages; every other result shows the error page.
            switch (deviceRestoreResponseMessage.RestoreResult)
            {
                case DeviceRestoreResponseMessage.RestoreResults.Success:
                    GoToRestoringSuccessView();
                    break;

                case DeviceRestoreResponseMessage.RestoreResults.Partial:
                    GoToRestoringSuccessPartialView();
                    break;

                default:
                    GoToRestoringErrorView();
                    break;
            }

            // Plugin manifests are refreshed from PluginData entries for the stored device. This
            // runs for every result except Fail, including unlisted results that showed the error
            // page.
            if (deviceRestoreResponseMessage.RestoreResult != DeviceRestoreResponseMessage.RestoreResults.Fail &&
                deviceRestoreResponseMessage.ProfilesResults != null)
            {
                foreach (var profile in deviceRestoreResponseMessage.ProfilesResults.Where(profile =>
                    profile.Type == ProfilesResult.ItemType.PluginData))
                {
                    DeviceUI.CoreWindow.Actual.PluginManifestScanner.UpdatePluginToolsManifestFromFile(profile.ProfileId, _lastDeviceId);
                }
            }

            // Send Analytics event for Restore
            try
            {
                // Analytics are wrapped in try so a failure while building or sending the event is
                // logged, and the pages already shown are kept.
                GarlanixTracer.TraceInformation("Report analytics");

                // Collects (app name, item type, result) for profiles with a non-blank id,
                // excluding NotInInstalledList results and ids that have no entry in AppTable.
                var apps = new System.Collections.Generic.List<Tuple<string, string, string>>();

                if (deviceRestoreResponseMessage.ProfilesResults != null &&
                    deviceRestoreResponseMessage.ProfilesResults.Count() > 0)
                {
                    foreach (var item in deviceRestoreResponseMessage.ProfilesResults.Where(app =>
                        !string.IsNullOrWhiteSpace(app.ProfileId)))
                    {
                        if (item.Result != ProfilesResult.ResultCodes.NotInInstalledList)
                        {
                            if (DeviceUI.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == item.ProfileId) !=
                                null)
                            {
                                Tuple<string, string, string> app = new Tuple<string, string, string>(
                                        DeviceUI.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == item.ProfileId).Name,
                                        item.Type.ToString(), item.Result.ToString());
                                apps.Add(app);
                            }
                        }
                    }
                }

                // The same event is sent for all outcomes; only the status label differs: success,
                // partial_success or failure for all other results.
                switch (deviceRestoreResponseMessage.RestoreResult)
                {
                    case DeviceRestoreResponseMessage.RestoreResults.Success:
                        UIToAnalytics.AddEvent("ui", "sso_restore_settings",
                            deviceRestoreResponseMessage.ServerResult.ToString(),
                            AnalyticsStrings.GetUDID(DeviceUI.DeviceId), "success", string.Empty,
                            new GarlanixAnalytics.AnalyticsMessages.RestoreAppInfo(apps));
                        break;

                    case DeviceRestoreResponseMessage.RestoreResults.Partial:
                        UIToAnalytics.AddEvent("ui", "sso_restore_settings",
                            deviceRestoreResponseMessage.ServerResult.ToString(),
                            AnalyticsStrings.GetUDID(DeviceUI.DeviceId), "partial_success", string.Empty,
                            new GarlanixAnalytics.AnalyticsMessages.RestoreAppInfo(apps));
                        break;

                    default:
                        UIToAnalytics.AddEvent("ui", "sso_restore_settings",
                            deviceRestoreResponseMessage.ServerResult.ToString(),
                            AnalyticsStrings.GetUDID(DeviceUI.DeviceId), "failure", string.Empty,
                            new GarlanixAnalytics.AnalyticsMessages.RestoreAppInfo(apps));
                        break;
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("Exception in reporting analytics for restore process");
                GarlanixTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only the current restore extends the spinner timeout, by 30 per plugin. For example, 4
        /// plugins add 120 to the initial 60. The token is passed along with the increase.
        /// </summary>
        public void GetRestorePluginListResponse(
            RestorePluginListResponseMessage restorePluginListResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start");

            if (restorePluginListResponseMessage.Token == _lastRestoreProcessToken)
            {
                var numberOfPlugins = restorePluginListResponseMessage.Plugins.Count();

                // 30s for each plugin
                SpinnerControl.IncreaseSpinnerTimeout(numberOfPlugins * 30, restorePluginListResponseMessage.Token);
            }
        }

        /// <summary>
        /// Raised for the plain CLR properties DeviceBackupItems and DeviceBackupsCollectionView,
        /// which are not dependency properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

         /// <summary>
         /// Closes the layer from the success page through CloseModal, with no analytics event.
         /// </summary>
         private void ContinueFromSuccessButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Close the layer
            CloseModal();
        }
    }
}
