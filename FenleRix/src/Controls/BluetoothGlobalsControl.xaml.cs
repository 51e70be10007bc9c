/*
 * Lets the user tick one or more Bluetooth problems for the device in DeviceUI and send them as a
 * feedback report. Each issue property's setter re-checks whether the send button is enabled and
 * raises PropertyChanged for the binding. A send click turns the checked flags into a list of
 * reason codes and posts it with the device's ids. It then clears the flags and shows a
 * confirmation that a one-shot timer hides after ten seconds. The three link handlers open help or
 * policy pages chosen by the user's geo id.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

using FenleRix.Util;
using Calbelia;
using LanbeTro;
using System.Windows.Threading;


namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for BluetoothGlobalsControl.xaml
    /// </summary>
    /// 
    public partial class BluetoothGlobalsControl : UserControl, INotifyPropertyChanged
    {
        // -------------------- External ------------------------
        public static readonly DependencyProperty DeviceUIProperty =
            DependencyProperty.Register(nameof(DeviceUI), typeof(IDeviceUI), typeof(BluetoothGlobalsControl), new PropertyMetadata(null));

        /// <summary>
        /// Starts null by default; the send handler returns early until a device UI with a model
        /// and a device is set.
        /// </summary>
        public IDeviceUI DeviceUI
        {
            get { return (IDeviceUI)GetValue(DeviceUIProperty); }
            set { SetValue(DeviceUIProperty, value); }
        }

        /// <summary>
        /// These public fields hold the state behind the properties below; writing them directly
        /// skips both the send-button update and the change notification.
        /// </summary>
        public bool isCannotPairEnabled;  //cannot Pair issue
        public bool isBluetoothLagEnabled; // bluetooth lag
        public bool isLostConnectionEnabled; // bt lost connection

        public bool IsCannotPairEnabled
        {
            get { return isCannotPairEnabled; }
            set
            {
                // The field is stored first so Enable_DisableBugReportButton sees the new value
                // when it recomputes the button.
                this.isCannotPairEnabled = value;
                Enable_DisableBugReportButton();
                OnPropertyChanged("IsCannotPairEnabled");   
            }
        }


        public bool IsLostConnectionEnabled
        {
            get { return isLostConnectionEnabled; }
            set
            {
                this.isLostConnectionEnabled = value;
                Enable_DisableBugReportButton();
                OnPropertyChanged("IsLostConnectionEnabled");
            }
        }

        public bool IsBluetoothLagEnabled
        {
            get { return isBluetoothLagEnabled; }
            set
            {
                this.isBluetoothLagEnabled = value;
                Enable_DisableBugReportButton();
                OnPropertyChanged("IsBluetoothLagEnabled");
            }
        }

        public bool isConfirmationMessageVisible;
        /// <summary>
        /// Bound visibility of the confirmation message; set true on send and set back to false by
        /// TimerTick.
        /// </summary>
        public bool IsConfirmationMessageVisible
        {
            get { return isConfirmationMessageVisible; }
            set
            {
                this.isConfirmationMessageVisible = value;
                OnPropertyChanged("IsConfirmationMessageVisible");
            }
        }


        /// <summary>
        /// Enables the send button when at least one of the three flags is true and disables it
        /// when all are false, so it must run after every flag change.
        /// </summary>
        public void Enable_DisableBugReportButton()
        {
            if ((this.isCannotPairEnabled == true) || (this.isLostConnectionEnabled == true) || (this.isBluetoothLagEnabled == true))
            {
                this.BluetoothSendBugReport.IsEnabled = true;
            }
            else 
            {
                this.BluetoothSendBugReport.IsEnabled = false;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local before the null check so a handler removed between
            // the check and the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }



        public BluetoothGlobalsControl()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties rather than an inherited context.
            this.DataContext = this;
            InitializeComponent();

            
        }

        private void BluetoothGlobalsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Send starts disabled until an issue is checked.
            Enable_DisableBugReportButton();
        }

        private void ReportDetails_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            // Opens the regional page when the user's geo id is GEO_ID_JAPAN and the global page
            // otherwise; the two other link handlers follow the same rule.
            if (RegionHelper.GetUserGeoId() == GEOID.GEO_ID_JAPAN)
            {
                Process.Start("https://support.regional.example/article/Options-Bluetooth-Feedback-Report");
            }
            else
            {
                Process.Start("https://support.global.example/article/Options-Bluetooth-Feedback-Report");
            }
        }

        private void BluetoothFAQ_MouseDown (object sender, MouseButtonEventArgs e) 
        {
            GarlanixTracer.TraceInformation("Start");
            if (RegionHelper.GetUserGeoId() == GEOID.GEO_ID_JAPAN)
            {
                Process.Start("https://support.regional.example/article/Bluetooth-troubleshooting-for-Bluetooth-Mice-Keyboards-and-Presentation-remotes ");
            }
            else
            {
                 Process.Start("https://support.global.example/article/Bluetooth-troubleshooting-for-Bluetooth-Mice-Keyboards-and-Presentation-remotes ");
            }
        }

        private void BluetoothReportPrivacyPolicy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            if (RegionHelper.GetUserGeoId() == GEOID.GEO_ID_JAPAN)
            {
                Process.Start("https://www.regional.example/legal/product-privacy-policy.html");
            }
            else
            {
                Process.Start("https://www.global.example/legal/product-privacy-policy.html");
            }
        }

        private void BluetoothSendBugReport_Click(object sender, RoutedEventArgs e)
        {
            // Without a device nothing is sent and no confirmation shows, and the flags stay
            // checked.
            if (DeviceUI == null || DeviceUI.DeviceModel == null || DeviceUI.DeviceModel.Device == null)
            {
                return;
            }
            IsConfirmationMessageVisible = true;
            // Each checked issue maps to a reason code: cannot pair is 0, lost connection is 1 and
            // lag is 2, listed in ascending order. The seven branches cover every non-empty
            // combination, so for example pair and lag checked gives {0, 2}. With none checked no
            // branch runs and nothing is posted.
            if ((IsCannotPairEnabled == true) && (IsLostConnectionEnabled == false) && (IsBluetoothLagEnabled == false)) // cannot Pair enabled
            {
                int[] feedbackReasons = { 0 };
                PostToMgr.SendBluetoothFeedbackReport(DeviceUI.DeviceId, DeviceUI.ExtendedId, feedbackReasons);
            }
            else if ((IsCannotPairEnabled == false) && (IsLostConnectionEnabled == true) && (IsBluetoothLagEnabled == false)) // Lost connection enabled
            {
                int[] feedbackReasons = { 1 };
                PostToMgr.SendBluetoothFeedbackReport(DeviceUI.DeviceId, DeviceUI.ExtendedId, feedbackReasons);
            }
            else if ((IsCannotPairEnabled == false) && (IsLostConnectionEnabled == false) && (IsBluetoothLagEnabled == true))  // Bluetooth Lag enabled
            {
                int[] feedbackReasons = { 2 };
                PostToMgr.SendBluetoothFeedbackReport(DeviceUI.DeviceId, DeviceUI.ExtendedId, feedbackReasons);
            }
            else if ((IsCannotPairEnabled == true) && (IsLostConnectionEnabled == true) && (IsBluetoothLagEnabled == false) ) // cannot Pair & Lost connection
            {
                int[] feedbackReasons = { 0,1 };
                PostToMgr.SendBluetoothFeedbackReport(DeviceUI.DeviceId, DeviceUI.ExtendedId, feedbackReasons);
            }
            else if ((IsCannotPairEnabled == true) && (IsLostConnectionEnabled == false) && (IsBluetoothLagEnabled == true))  // cannot Pair and Lag
            {
                int[] feedbackReasons = { 0, 2 };
                PostToMgr.SendBluetoothFeedbackReport(DeviceUI.DeviceId, DeviceUI.ExtendedId, feedbackReasons);
            }
            else if ((IsCannotPairEnabled == false) && (IsLostConnectionEnabled == true) && (IsBluetoothLagEnabled == true))  // Lost connection and Bluetooth Lag
            {
                int[] feedbackReasons = { 1, 2 };
                PostToMgr.SendBluetoothFeedbackReport(DeviceUI.DeviceId, DeviceUI.ExtendedId, feedbackReasons);
            }
            else if ((IsCannotPairEnabled == true) && (IsLostConnectionEnabled == true) && (IsBluetoothLagEnabled == true))  // cannot Pair & Lost connection and Bluetooth Lag
            {
                int[] feedbackReasons = { 0, 1, 2 };
                PostToMgr.SendBluetoothFeedbackReport(DeviceUI.DeviceId, DeviceUI.ExtendedId, feedbackReasons);
            }

            // Clearing the flags through their setters also disables the send button and updates
            // the bound checkboxes.
            ResetUI();
            // A new timer is made for each send; TimerTick stops the instance that fired, so each
            // one hides the message once after ten seconds.
            DispatcherTimer m_timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(10)
            };
            m_timer.Tick += TimerTick;
            m_timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // The sender is the timer that fired, which lets one handler serve every timer created
            // by the send handler.
            DispatcherTimer t = (DispatcherTimer)sender;
            IsConfirmationMessageVisible = false;
            t.Stop();
        }

        private void ResetUI()
        {
            IsCannotPairEnabled = false;
            IsLostConnectionEnabled = false;
            IsBluetoothLagEnabled = false;
        }
    }
}
