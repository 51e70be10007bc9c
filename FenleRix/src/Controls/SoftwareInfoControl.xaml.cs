using FenleRix.Util;
using LanbeTro;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for SoftwareInfoControl.xaml: the More settings tab that shows the
    /// program's version, the status of the last software update check and the support link.
    /// </summary>
    public partial class SoftwareInfoControl : UserControl
    {
        public static readonly DependencyProperty SoftwareVersionProperty =
            DependencyProperty.Register("SoftwareVersion", typeof(string), typeof(SoftwareInfoControl),
                                        new PropertyMetadata(string.Empty));

        public string SoftwareVersion
        {
            get { return (string)GetValue(SoftwareVersionProperty); }
            set { SetValue(SoftwareVersionProperty, value); }
        }

        public static readonly DependencyProperty UpdateStatusForegroundProperty =
            DependencyProperty.Register("UpdateStatusForeground", typeof(SolidColorBrush), typeof(SoftwareInfoControl),
                                        new PropertyMetadata(Brushes.Black));

        public SolidColorBrush UpdateStatusForeground
        {
            get { return (SolidColorBrush)GetValue(UpdateStatusForegroundProperty); }
            set { SetValue(UpdateStatusForegroundProperty, value); }
        }

        public static readonly DependencyProperty UpdateStatusTextProperty =
            DependencyProperty.Register("UpdateStatusText", typeof(string), typeof(SoftwareInfoControl),
                                        new PropertyMetadata(string.Empty));

        public string UpdateStatusText
        {
            get { return (string)GetValue(UpdateStatusTextProperty); }
            set { SetValue(UpdateStatusTextProperty, value); }
        }

        public SoftwareInfoControl()
        {
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// The support button opens this address (HyperlinkButtonClickHelper reads the Tag).
        /// </summary>
        public void SetSupportUrl(string url)
        {
            SupportButton.Tag = url;
        }

        /// <summary>
        /// Shows the running program's version; the update status stays as the last check left it.
        /// </summary>
        public void Reset()
        {
            string label = TryFindResource("More:SoftwareVersion") as string;
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SoftwareVersion = string.IsNullOrEmpty(label) ? version : label + " " + version;
        }

        /// <summary>
        /// Asks the manager for a full software check; the results come back through
        /// MainWindow_SoftwareUpdateResults and the device's SoftwareUpdates.
        /// </summary>
        private void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("[More] Manual software update check");
            UpdateStatusText = TryFindResource("More:CheckingForUpdates") as string;
            PostToMgr.SendFullSoftwareUpdateCheck();
        }

        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButtonClickHelper.ProcessClick(sender);
        }
    }
}
