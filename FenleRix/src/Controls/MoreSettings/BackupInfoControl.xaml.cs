using FenleRix.Util;
using GarlanixAnalytics;
using LanbeTro;
using System.Windows;
using System.Windows.Controls;

namespace FenleRix.Controls.MoreSettings
{
    /// <summary>
    /// Interaction logic for BackupInfoControl.xaml: the backup tab of More settings. It stores the
    /// device's settings in the cloud backup now, or opens the restore screen with the device's
    /// backup list.
    /// </summary>
    public partial class BackupInfoControl : UserControl
    {
        public FenleRix.Util.ICoreUI CoreUI
        {
            get { return (FenleRix.Util.ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); }
        }
        public static readonly DependencyProperty CoreUIProperty
            = DependencyProperty.Register("CoreUI", typeof(FenleRix.Util.ICoreUI), typeof(BackupInfoControl),
                                          new PropertyMetadata(null));

        public FenleRix.Util.IDeviceUI DeviceUI
        {
            get { return (FenleRix.Util.IDeviceUI)GetValue(DeviceUIProperty); }
            set { SetValue(DeviceUIProperty, value); }
        }
        public static readonly DependencyProperty DeviceUIProperty
            = DependencyProperty.Register("DeviceUI", typeof(FenleRix.Util.IDeviceUI), typeof(BackupInfoControl),
                                          new PropertyMetadata(null));

        public BackupInfoControl()
        {
            InitializeComponent();
        }

        private void BackupNowButton_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceUI == null)
            {
                return;
            }

            GarlanixTracer.TraceInformation("[More] Manual backup of device {0:x}", DeviceUI.DeviceId);
            PostToMgr.SendDeviceBackup(DeviceUI.DeviceId);
            UIToAnalytics.AddEvent("ui", AnalyticsStrings.EVENT_NAME_MANUAL_BACKUP_SETTINGS, AnalyticsStrings.EVENT_NAME_MORE_SETTINGS_BACKUP,
                AnalyticsStrings.GetUDID(DeviceUI.DeviceId));
        }

        /// <summary>
        /// MainWindow.ShowRestoreScreen asks the manager for the backup list and opens the restore
        /// layer over the window.
        /// </summary>
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (CoreUI == null || DeviceUI == null)
            {
                return;
            }

            CoreUI.Actual.ShowRestoreScreen(DeviceUI.DeviceId, DeviceUI.ExtendedId);
        }
    }
}
