using System.Windows;
using System.Windows.Controls;

namespace FenleRix.Controls
{
    public partial class MoreAndRestoreButtonControl : UserControl
    {
        /// <summary>
        /// Placed on a device page, whose DataContext is the page (DeviceBase): its buttons open
        /// that page's More settings and the restore screen for that device.
        /// </summary>
        public MoreAndRestoreButtonControl()
        {
            InitializeComponent();
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            var page = DataContext as DeviceBase;
            if (page != null && page.MoreSettingsCtl != null)
            {
                page.MoreSettingsCtl.Open();
            }
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            var page = DataContext as DeviceBase;
            if (page != null && page.CoreWindow != null)
            {
                page.CoreWindow.Actual.ShowRestoreScreen(page.DeviceId, page.ExtendedId);
            }
        }
    }
}
