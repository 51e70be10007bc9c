/*
 * Offers buttons to start and stop diagnostic logging, and exposes bindable properties for version
 * and update-status display. Both buttons delegate to CoreUI.Actual.LoggingRegistrySet and show a
 * localized resource string in a text box. CoreUI must be set before either button is clicked,
 * because each handler dereferences it without a null check.
 */
using LanbeTro;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenleRix.Controls
{
    public partial class LoggingInfoControl : UserControl
    {
        /// <summary>
        /// Host view model; its Actual member supplies the resource lookup and the logging switch
        /// used by both button handlers.
        /// </summary>
        public FenleRix.Util.ICoreUI CoreUI
        {
            get { return (FenleRix.Util.ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); }
        }
        public static readonly DependencyProperty CoreUIProperty
            = DependencyProperty.Register("CoreUI", typeof(FenleRix.Util.ICoreUI), typeof(LoggingInfoControl),
                                          new PropertyMetadata(null));

        public FenleRix.Util.IDeviceUI DeviceUI
        {
            get { return (FenleRix.Util.IDeviceUI)GetValue(DeviceUIProperty); }
            set { SetValue(DeviceUIProperty, value); }
        }
        public static readonly DependencyProperty DeviceUIProperty
            = DependencyProperty.Register("DeviceUI", typeof(FenleRix.Util.IDeviceUI), typeof(LoggingInfoControl),
                                          new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true until a binding or caller sets it.
        /// </summary>
        public bool IsAutoUpdateEnabled
        {
            get { return (bool)GetValue(IsAutoUpdateEnabledProperty); }
            set { SetValue(IsAutoUpdateEnabledProperty, value); }
        }
        public static readonly DependencyProperty IsAutoUpdateEnabledProperty
            = DependencyProperty.Register("IsAutoUpdateEnabled", typeof(bool), typeof(LoggingInfoControl),
                                          new PropertyMetadata(true ));

        public static readonly DependencyProperty SoftwareVersionProperty =
            DependencyProperty.Register("SoftwareVersion", typeof(string), typeof(LoggingInfoControl),
                                        new PropertyMetadata(string.Empty));

        public string SoftwareVersion
        {
            get { return (string)GetValue(SoftwareVersionProperty); }
            set { SetValue(SoftwareVersionProperty, value); }
        }

        /// <summary>
        /// Defaults to black. The property type is SolidColorBrush, so only solid brushes can be
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty UpdateStatusForegroundProperty =
            DependencyProperty.Register("UpdateStatusForeground", typeof(System.Windows.Media.SolidColorBrush), typeof(LoggingInfoControl),
                                        new PropertyMetadata(System.Windows.Media.Brushes.Black));

        public System.Windows.Media.SolidColorBrush UpdateStatusForeground
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(UpdateStatusForegroundProperty); }
            set { SetValue(UpdateStatusForegroundProperty, value); }
        }

        public static readonly DependencyProperty UpdateStatusTextProperty =
            DependencyProperty.Register("UpdateStatusText", typeof(string), typeof(LoggingInfoControl),
                                        new PropertyMetadata(string.Empty));

        public string UpdateStatusText
        {
            get { return (string)GetValue(UpdateStatusTextProperty); }
            set { SetValue(UpdateStatusTextProperty, value); }
        }
        public LoggingInfoControl()
        {
            // Lets the XAML bind directly to the dependency properties declared here.
            DataContext = this;
            InitializeComponent();
        }
        private void LoggingSaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The thanks text is shown whatever LoggingRegistrySet then returns. A missing
            // resource leaves the text box empty, because the as cast yields null.
            LoggingDisabledTextBox.Text = CoreUI.Actual.TryFindResource("Logging:LoggingThanks") as string;
            GarlanixTracer.TraceInformation($@"[Logging] User has elected to save their logs and turn it off!");
            // A zero TimeSpan goes with disabling, and the return value is ignored here.
            CoreUI.Actual.LoggingRegistrySet(false, new System.TimeSpan(0));
        }
        private void LoggingEnableButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($@"[Logging] User has elected to start logging!");
            // Requests a 24-hour logging window; a non-blank returned timestamp is taken as
            // success.
            string timeStamp = CoreUI.Actual.LoggingRegistrySet(true, new System.TimeSpan(24, 0, 0));
            if (!string.IsNullOrWhiteSpace(timeStamp))
            {
                // Example: the resource text "Logging started" and timestamp T give "Logging
                // started: T." in the enabled text box.
                LoggingEnabledTextBox.Text = $"{CoreUI.Actual.TryFindResource("Logging:LoggingStarted") as string}: {timeStamp}.";
            }
            else
            {
                // On a null or blank timestamp the failure text goes to the disabled text box
                // instead, and the enabled one is left unchanged.
                LoggingDisabledTextBox.Text = CoreUI.Actual.TryFindResource("Logging:LoggingFailed") as string;
            }
        }
    }
}
