/*
 * Drives a logout overlay for a signed-in user: it fades in a shade and layer, asks for the user's
 * verification and email subscription status, and lets the user resend a verification email,
 * toggle the subscription checkbox or log out. Requests go out through PostToMgr, and replies
 * arrive as events on CoreUI.Actual, which the Loaded handler subscribes to; the user-info and
 * subscription reply handlers drop events while the control is not visible. A shared spinner layer
 * on CoreUI covers each pending request and turns a timeout into a generic error. Checkbox changes
 * are debounced by a one-shot timer, and the last value known to match the server is kept so that
 * only real changes are sent.
 */
using FenleRix.Util;
using LanbeTro;
using GarlanixAnalytics;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Calbelia;
using System.Threading;
using System.Windows.Media.Animation;
using static FenleRix.MainWindow;
using System.Timers;

namespace FenleRix.Controls.Login
{
    /// <summary>
    /// Interaction logic for LogoutControl.xaml
    /// </summary>
    ///
    public partial class LogoutControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Looked up by resource key in the Loaded handler, so either can be null if LogoutGrid has
        /// no matching resource; ShowLogoutScreen skips its display steps when the in-storyboard is
        /// null.
        /// </summary>
        private Storyboard _logoutTransitionIn;
        private Storyboard _logoutTransitionOut;

        /// <summary>
        /// One-shot debounce timer for the subscription checkbox: it starts at 2000 ms, but
        /// ResetGlobalOptionsTimer replaces it with a 1500 ms instance, so every later debounce
        /// waits 1.5 s. Its Elapsed event runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer subscriptionStatusChangeTimer = new System.Timers.Timer(2000);

        public static readonly DependencyProperty DeviceUIProperty = DependencyProperty.Register("DeviceUI", typeof(IDeviceUI),
        typeof(LogoutControl), new PropertyMetadata(null));

        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register("CoreUI", typeof(ICoreUI),
        typeof(LogoutControl), new PropertyMetadata(null));


        public static readonly DependencyProperty IsUserLoggedInProperty = DependencyProperty.Register("IsUserLoggedIn", typeof(bool),
        typeof(LogoutControl), new PropertyMetadata(false));

        public static readonly DependencyProperty UserFirstNameProperty = DependencyProperty.Register("UserFirstName", typeof(string),
        typeof(LogoutControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UserLastNameProperty = DependencyProperty.Register("UserLastName", typeof(string),
        typeof(LogoutControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UserEmailProperty = DependencyProperty.Register("UserEmail", typeof(string),
        typeof(LogoutControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Changing this property re-runs UpdateView and hides the spinner, so a verification
        /// result doubles as the end of a pending request.
        /// </summary>
        public static readonly DependencyProperty IsUserVerifiedProperty = DependencyProperty.Register("IsUserVerified", typeof(bool),
        typeof(LogoutControl), new FrameworkPropertyMetadata(false, OnUserVerifiedChanged));

        public static readonly DependencyProperty IsUserSubscribedProperty = DependencyProperty.Register("IsUserSubscribed", typeof(bool),
        typeof(LogoutControl), new FrameworkPropertyMetadata(false));


        /// LIP Device UI
        public IDeviceUI DeviceUI
        {
            get { return (IDeviceUI)GetValue(DeviceUIProperty); }
            // PropertyChanged is raised only when code goes through this wrapper; a XAML binding
            // or SetValue call sets the dependency property directly and skips it.
            set { SetValue(DeviceUIProperty, value); OnPropertyChanged("DeviceUI"); }
        }



        /// <summary>LIP Core UI</summary>
        public ICoreUI CoreUI
        {
            get { return (ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); OnPropertyChanged("CoreUI"); }
        }


        /// Is user logged in
        public bool IsUserLoggedIn
        {
            get { return (bool)GetValue(IsUserLoggedInProperty); }
            set { SetValue(IsUserLoggedInProperty, value); }
        }

        /// First name
        public string UserFirstName
        {
            get { return (string)GetValue(UserFirstNameProperty); }
            set { SetValue(UserFirstNameProperty, value); }
        }

        /// Last name
        public string UserLastName
        {
            get { return (string)GetValue(UserLastNameProperty); }
            set { SetValue(UserLastNameProperty, value); }
        }

        /// Email address
        public string UserEmail
        {
            get { return (string)GetValue(UserEmailProperty); }
            set { SetValue(UserEmailProperty, value); }
        }

        /// Is user verified?
        public bool IsUserVerified
        {
            get { return (bool)GetValue(IsUserVerifiedProperty); }
            set { SetValue(IsUserVerifiedProperty, value); }
        }
        /// <summary>
        /// Static callback for IsUserVerified changes; the sender check guards against a
        /// non-LogoutControl owner before it touches instance members.
        /// </summary>
        private static void OnUserVerifiedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            LogoutControl p = sender as LogoutControl;
            if (p == null)
            {
                return;
            }
            p.UpdateView();
            p.HideSpinner();
        }

        /// Is user subscribed to email notifications
        public bool IsUserSubscribed
        {
            get { return (bool)GetValue(IsUserSubscribedProperty); }
            set { SetValue(IsUserSubscribedProperty, value); }
        }

        /// <summary>
		///	Popup Placement to right aligned to top of popOver TextBox
		/// </summary>
		public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // Places the popup's right edge on the target's right edge and its bottom 6 units
            // above the target. Example: target 200 wide, popup 150x40 gives the point (50, -46).
            System.Windows.Controls.Primitives.CustomPopupPlacement placement1 = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, (-1 * 6) - popupSize.Height), PopupPrimaryAxis.Vertical);

            return new System.Windows.Controls.Primitives.CustomPopupPlacement[] { placement1 };
        }


        /// <summary>
        ///	Popup Placement to right aligned to bottom of popOver TextBox
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Right-aligns as above and drops the popup 6 units below the target; a target 30 high
            // with a popup 150 wide and target 200 wide gives (50, 36).
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }


        /// <summary>
        ///	Popup Placement to left aligned to bottom of popOver TextBox
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Shifts 2 units left of the target's left edge and 2 units below its bottom, whatever
            // the popup's size.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(-2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }

        /// <summary>
        /// Plain CLR backing fields with manual notification: the setter raises PropertyChanged
        /// even when the new value equals the old one.
        /// </summary>
        private string _statusOkMessage;
        public string StatusOkMessage
        {
            get { return _statusOkMessage; }
            set { _statusOkMessage = value; OnPropertyChanged("StatusOkMessage"); }
        }
        private string _statusErrorMessage;
        public string StatusErrorMessage
        {
            get { return _statusErrorMessage; }
            set { _statusErrorMessage = value; OnPropertyChanged("StatusErrorMessage"); }
        }

        private string _subsriptionErrorMessage;
        public string SubsriptionErrorMessage
        {
            get { return _subsriptionErrorMessage; }
            set { _subsriptionErrorMessage = value; OnPropertyChanged("SubsriptionErrorMessage"); }
        }

        /// <summary>
        /// The subscription value last received from or sent to the server;
        /// SaveNewSupscriptionStatus compares against it, and restores it when the server cannot be
        /// reached.
        /// </summary>
        private bool _lastKnownSubscriptionStatus = false;

        public LogoutControl()
        {
            // Set before InitializeComponent so bindings created by the XAML resolve against this
            // control's own properties.
            DataContext = this;
            InitializeComponent();
            subscriptionStatusChangeTimer.Elapsed += GlobalSettingsChangeTimer_Elapsed;
            // AutoReset false makes the timer fire once per Start, which is what lets Enabled
            // serve as a "change still pending" flag in LogoutButtonOnClick.
            subscriptionStatusChangeTimer.AutoReset = false;
            this.Loaded += LogoutControl_Loaded;
            GarlanixTracer.TraceInformation("Constructor completed");
        }

        private void LogoutControl_Loaded(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            // Starts hidden at zero opacity so the in-storyboard can fade the overlay up from
            // nothing.
            LogoutShade.Visibility = Visibility.Collapsed;
            LogoutShade.Opacity = 0;
            LogoutLayer.Visibility = Visibility.Collapsed;
            LogoutLayer.Opacity = 0;
            _logoutTransitionIn = LogoutGrid.TryFindResource("LogoutTransitionInStoryboard") as Storyboard;
            _logoutTransitionOut = LogoutGrid.TryFindResource("LogoutTransitionOutStoryboard") as Storyboard;
            UserNotVerifiedView.Visibility = Visibility.Hidden;
            

            // Removing each handler before adding it keeps one subscription even when Loaded fires
            // again after the control is re-added to the tree. With no CoreUI at load time, no
            // reply is ever handled.
            if (CoreUI != null)
            {
                CoreUI.Actual.GetUserInfoUpdate -= Actual_GetUserInfoUpdate;
                CoreUI.Actual.GetUserInfoUpdate += Actual_GetUserInfoUpdate;

                CoreUI.Actual.UserResendVerificationEmailUpdate -= Actual_UserResendVerificationEmailUpdate;
                CoreUI.Actual.UserResendVerificationEmailUpdate += Actual_UserResendVerificationEmailUpdate;

                CoreUI.Actual.GetEmailSubscriptionStatusResponseUpdate -= Actual_GetEmailSubscriptionStatusResponseUpdate;
                CoreUI.Actual.GetEmailSubscriptionStatusResponseUpdate += Actual_GetEmailSubscriptionStatusResponseUpdate;
            }
        }

        private void Actual_GetEmailSubscriptionStatusResponseUpdate(object sender, GetEmailSubscriptionStatusResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation(string.Format("Email Subscription status received with server result: {0}, login control open status:{1}", e.Data != null ? (object)e.Data.result : null, IsVisible));

            // Check if control is visble
            if(!IsVisible)
            {
                GarlanixTracer.TraceInformation("Control is not visible so ignoring the event");
                return;
            }

            HideSpinner();
            ClearStatusMessages();
            if (e.Data != null)
            {
                IsUserSubscribed = e.Data.email_subscription;
                // Both values are updated together so the checkbox and the saved baseline agree; a
                // later save then only sends a value the user has actually changed.
                _lastKnownSubscriptionStatus = e.Data.email_subscription;

                switch (e.Data.result)
                {
                    case HttpStatusCodes.OK:
                        break;
                    case HttpStatusCodes.INTERNAL_SERVER_ERROR:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs once the user has left the checkbox alone for the debounce interval.
        /// </summary>
        private void GlobalSettingsChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GarlanixTracer.TraceInformation(string.Format("Start"));

            // disable the timer since the IM server call being made right away
            ResetGlobalOptionsTimer();

            // The save touches dependency properties and resources, which must be done on the UI
            // thread, so it is marshalled through the Dispatcher.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Save new settings
                    SaveNewSupscriptionStatus();
                })
            );
        }

        /// <summary>
        /// Sends the checkbox value only when the subscription server check passes and the value
        /// differs from the baseline. Example: unchecking and rechecking within one debounce window
        /// leaves the value equal to the baseline, so nothing is sent. When the check fails, the
        /// checkbox is rolled back and the generic error shows in both message slots.
        /// </summary>
        private void SaveNewSupscriptionStatus()
        {
            GarlanixTracer.TraceInformation(string.Format("Start"));

            ClearStatusMessages();

            if (!LanbeTro.LipLogin.LoginHelper.IsRavigaServerRunning())
            {
                GarlanixTracer.TraceInformation(string.Format("Internet connection is down so ignoring the state change"));

                // Update the checkbox to last known status
                IsUserSubscribed = _lastKnownSubscriptionStatus;

                SubsriptionErrorMessage = TryFindResource("SSO:Error:Generic2") as string;
                StatusErrorMessage = TryFindResource("SSO:Error:Generic2") as string;

                return;
            }

            if(IsUserSubscribed != _lastKnownSubscriptionStatus)
            {
                GarlanixTracer.TraceInformation(string.Format("Setting subscription status to {0}", IsUserSubscribed));

                PostToMgr.SendEmailSubscriptionStatus(IsUserSubscribed);

                // The baseline moves as soon as the request is sent, before any reply, so a repeat
                // save of the same value is skipped.
                _lastKnownSubscriptionStatus = IsUserSubscribed;
            }
        }


        /// <summary>
        /// Stops the current timer, detaches its handler so it cannot fire into this control, and
        /// swaps in a fresh stopped 1500 ms instance; callers must Start it themselves.
        /// </summary>
        private void ResetGlobalOptionsTimer()
        {
            GarlanixTracer.TraceInformation(string.Format("Start"));

            subscriptionStatusChangeTimer.Stop();
            subscriptionStatusChangeTimer.Elapsed -= GlobalSettingsChangeTimer_Elapsed;

            subscriptionStatusChangeTimer = new System.Timers.Timer(1500);
            subscriptionStatusChangeTimer.Elapsed += GlobalSettingsChangeTimer_Elapsed;
            subscriptionStatusChangeTimer.AutoReset = false;
        }

        /// <summary>
        /// Reply to a user-info request: refresh the verified or unverified view, then immediately
        /// chain a subscription-status request under a new spinner, whose reply arrives in
        /// Actual_GetEmailSubscriptionStatusResponseUpdate.
        /// </summary>
        private void Actual_GetUserInfoUpdate(object sender, GetUserInfoResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation(string.Format("Start"));

            // Check if control is visble
            if (!IsVisible)
            {
                GarlanixTracer.TraceInformation("Control is not visible so ignoring the event");
                return;
            }

            UpdateView();
            HideSpinner();

            ShowSpinner(null);
            PostToMgr.SendGetEmailSubscriptionStatus();
        }

        /// <summary>
        /// Reply to a resend request; a null payload only logs, leaving the messages cleared and no
        /// feedback shown.
        /// </summary>
        private void Actual_UserResendVerificationEmailUpdate(object sender, UserSendVerificationResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            HideSpinner();
            ClearStatusMessages();
            if (e.Data == null)
            {
                GarlanixTracer.TraceError("No user data received");

                return;
            }
            if (e.Data.result == HttpStatusCodes.OK)
            {
                StatusOkMessage = TryFindResource("SSO:ConfirmationEmailWasSent") as string;
            }
            else
            {
                StatusErrorMessage = TryFindResource("SSO:Error:Generic2") as string;
            }
        }

        /// <summary>
        /// Collapses the overlay once the fade-out has run; collapsed elements take no space or
        /// mouse input, unlike ones that are only transparent.
        /// </summary>
        private void LogoutTransitionOut_Completed(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            LogoutShade.Visibility = Visibility.Collapsed;
            LogoutLayer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shared end of the logout flow for the close button and the server's logout reply; it
        /// plays the out-storyboard and relies on it having been found at load.
        /// </summary>
        private void LogoutFinished()
        {

            GarlanixTracer.TraceInformation("Start");
            ClearStatusMessages();

            _logoutTransitionOut.Begin();
            
        }

        private void LogoutLayerClose_Click(object sender, RoutedEventArgs e)
        {
            LogoutFinished();
        }

        private void ResendButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearStatusMessages();
            // The connectivity check here is IsLIDSServerRunning, whereas the subscription save
            // checks IsRavigaServerRunning.
            if(!LanbeTro.LipLogin.LoginHelper.IsLIDSServerRunning())
            {
                StatusErrorMessage = TryFindResource("SSO:Error:Generic2") as string;
                return;
            }
            PostToMgr.SendEmailVerification();

            // Analytics
            UIToAnalytics.AddEvent("ui", "sso_resend_verification_email", "profile", "", "", "", null);


            // The spinner is attached to the clicked button when it is a ButtonWithSpinner;
            // otherwise null is passed.
            ShowSpinner(sender as ButtonWithSpinner);
        }

        private void LogoutButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearStatusMessages();

            // Enabled is still true only while a debounced checkbox change has not yet fired, so
            // that change is saved now, before the logout request, instead of being lost.
            if (subscriptionStatusChangeTimer.Enabled)
            {
                subscriptionStatusChangeTimer.Stop();

                // Save the settings now since they haven't been sent to the server yet
                SaveNewSupscriptionStatus();
            }

            PostToMgr.SendUserLogout();

            // Analytics
            if (DeviceUI != null)
            {
                // Analytics are skipped when DeviceUI is unset; the device id is sent both through
                // GetUDID and as a lowercase hex string.
                UIToAnalytics.AddEvent("ui", "button_click", "sso_user_logout", AnalyticsStrings.GetUDID(DeviceUI.DeviceId, "0"), DeviceUI.DeviceId.ToString("x"), "", null);
            }
        }

        /// <summary>
        /// Chooses between the logged-in view and the not-verified view by IsUserVerified; Hidden
        /// keeps both views' layout space reserved while swapping them.
        /// </summary>
        private void UpdateView()
        {
            GarlanixTracer.TraceInformation("Start");
            ClearStatusMessages();
            if (IsUserVerified)
            {
                LogoutViewGrid.Visibility = Visibility.Visible;
                UserNotVerifiedView.Visibility = Visibility.Hidden;
            }
            else
            {
                LogoutViewGrid.Visibility = Visibility.Hidden;
                UserNotVerifiedView.Visibility = Visibility.Visible;
            }
        }

        private void ClearStatusMessages()
        {
            GarlanixTracer.TraceInformation("Start");
            StatusOkMessage = "";
            StatusErrorMessage = "";
            SubsriptionErrorMessage = "";
        }


        /// <summary>
        /// Needs CoreUI to be set. The timeout handler is removed before being added so repeated
        /// calls leave exactly one subscription on the shared spinner layer.
        /// </summary>
        private void ShowSpinner(ButtonWithSpinner buttonWithSpinner)
        {
            GarlanixTracer.TraceInformation("Start");
            CoreUI.Actual.SpinnerLayerCtl.OnTimerExpiredStatusChanged -= SpinnerControl_OnTimerExpiredStatusChanged;
            CoreUI.Actual.SpinnerLayerCtl.OnTimerExpiredStatusChanged += SpinnerControl_OnTimerExpiredStatusChanged;
            CoreUI.Actual.SpinnerLayerCtl.ShowSpinnerLayer(buttonWithSpinner);
        }

        /// <summary>
        /// Detaching the timeout handler first means a timer expiring after the reply has arrived
        /// posts no error from this control.
        /// </summary>
        private void HideSpinner()
        {
            GarlanixTracer.TraceInformation("Start");
            CoreUI.Actual.SpinnerLayerCtl.OnTimerExpiredStatusChanged -= SpinnerControl_OnTimerExpiredStatusChanged;
            CoreUI.Actual.SpinnerLayerCtl.HideSpinnerLayer();
        }

        /// <summary>
        /// Raised for any spinner this control started, not only the resend one; the spinner is
        /// hidden and the generic error shown.
        /// </summary>
        private void SpinnerControl_OnTimerExpiredStatusChanged(object sender, TimerExpiredStatusChangedEventArgs e)
        {
            HideSpinner();
            StatusErrorMessage = TryFindResource("SSO:Error:Generic2") as string;
            GarlanixTracer.TraceError("Spinner timeout happened for resend confirmation email");
        }


        /// <summary>
        /// Public entry point that opens the overlay: it starts the verify-status request under a
        /// spinner first, then, only if the in-storyboard exists, plays it, shows the shade and
        /// layer and picks the view from the current IsUserVerified value.
        /// </summary>
        public void ShowLogoutScreen()
        {
            GarlanixTracer.TraceInformation("Start");
            ClearStatusMessages();

            ShowSpinner(null);
            PostToMgr.SendVerifyUserStatus();

            if (_logoutTransitionIn != null)
            {
                _logoutTransitionIn.Begin();
                LogoutShade.Visibility = Visibility.Visible;
                LogoutLayer.Visibility = Visibility.Visible;

                UpdateView();
            }
        }

        /// <summary>
        /// Called from outside when the logout reply arrives; it closes the overlay the same way
        /// the close button does.
        /// </summary>
        public void UserLogoutStatusResponse()
        {
            GarlanixTracer.TraceInformation("Start");
            LogoutFinished();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void SubscriptionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            // Ignored while hidden so that changes made before the overlay is shown do not start a
            // save.
            if (IsVisible)
            {
                GarlanixTracer.TraceInformation("Logout control is visible");

                var senderControl = sender as CheckBox;

                if (senderControl is CheckBox)
                {
                    var checkBox = senderControl as CheckBox;

                    // Three-state checkboxes report null for the indeterminate state; that state
                    // starts no save.
                    if(checkBox.IsChecked != null)
                    {
                        GarlanixTracer.TraceInformation(string.Format("Start the checkbox changed timer for subscription status."));

                        // A running timer is replaced rather than restarted, which resets the
                        // debounce window. Example: a click at 0 ms starts the 2000 ms timer, a
                        // second click at 1000 ms swaps in a 1500 ms timer, and the save fires at
                        // 2500 ms.
                        if (!subscriptionStatusChangeTimer.Enabled)
                        {
                            subscriptionStatusChangeTimer.Start();
                        }
                        else
                        {
                            ResetGlobalOptionsTimer();
                            subscriptionStatusChangeTimer.Start();
                        }
                    }
                }
            }
        }
    }
}
