/*
 * Drives a WPF login overlay for email sign-in, account creation, password reset and Facebook or
 * Google social sign-in, and tracks the active flow in _loginPageState. Button handlers check
 * input locally, post requests through PostToMgr and start the shared spinner. The public
 * *StatusResponse methods take the manager's replies and either report an error through
 * ShowErrorMessage or move on to the success views. After a successful user-info reply the control
 * asks for the email subscription status, and that reply decides whether a subscription question
 * appears before LoginFinished plays the closing animation. ShowLoginScreen must run first,
 * because it creates the embedded browser that the Facebook flow and LogoutEvent use.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using FenleRix;
using FenleRix.Util;
using MgrToUiMessages = FenleRix.Util.MgrToUiMessages;
using GarlanixAnalytics;
using LanbeTro;
using LanbeTro.Helpers;
using LanbeTro.LipLogin;
using System.Windows.Controls.Primitives;

namespace FenleRix.Controls.Login
{
    public partial class LoginControl : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// CLR wrapper over DeviceUIProperty whose setter also raises PropertyChanged. Null is
        /// allowed: every analytics call here that reads DeviceId checks DeviceUI for null first
        /// and skips the event when it is missing.
        /// </summary>
        public FenleRix.Util.IDeviceUI DeviceUI
        {
            get
            {
                return (FenleRix.Util.IDeviceUI)GetValue(LoginControl.DeviceUIProperty);
            }
            set
            {
                SetValue(LoginControl.DeviceUIProperty, value);
                OnPropertyChanged("DeviceUI");
            }
        }
        /// <summary>
        /// Gives access to the main window, the shared spinner layer and the subscription-status
        /// event. Every use in this control is guarded by a null check, so while it is unset,
        /// spinners, the subscription hookup and the next onboarding step are skipped without
        /// error.
        /// </summary>
        public FenleRix.Util.ICoreUI CoreUI
        {
            get
            {
                return (FenleRix.Util.ICoreUI)GetValue(LoginControl.CoreUIProperty);
            }
            set
            {
                SetValue(LoginControl.CoreUIProperty, value);
                OnPropertyChanged("CoreUI");
            }
        }


        /// <summary>
        /// Set to true by ShowLoginScreen and back to false by the two close-animation completion
        /// handlers. ShowLoginScreen returns early while it is true, and subscription-status
        /// replies are ignored while it is false.
        /// </summary>
        public bool IsLoginControlOpen
        {
            get
            {
                return (bool)GetValue(IsLoginControlOpenProperty);
            }
            set
            {
                SetValue(LoginControl.IsLoginControlOpenProperty, value);
            }
        }

        public string UserFirstName
        {
            get { return (string)GetValue(UserFirstNameProperty); }
            set { SetValue(UserFirstNameProperty, value); }
        }

        public string UserEmail
        {
            get { return (string)GetValue(UserEmailProperty); }
            set { SetValue(UserEmailProperty, value); }
        }

        /// <summary>
        /// Bound error text. It is assigned only inside ShowErrorMessage, and the OK and
        /// CONFLICT_EMAIL states both set it to empty.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return (string)GetValue(ErrorMessageProperty);
            }
            set
            {
                SetValue(ErrorMessageProperty, value);
            }
        }

        /// <summary>
        /// Set to true each time ShowLoginScreen runs. Nothing in this control sets it back to
        /// false.
        /// </summary>
        public bool IsSocialLoginVisible
        {
            get { return (bool)GetValue(IsSocialLoginVisibleProperty); }
            set { SetValue(IsSocialLoginVisibleProperty, value); }
        }
        /// <summary>
        /// Plain CLR property with no change notification. It is reset to false before each status
        /// request and set to true only when the status reply is NoContent. It then decides whether
        /// the subscription question page is shown.
        /// </summary>
        public bool UserEmailSubscriptionStatusUnknown
        {
            get { return _userEmailSubscriptionStatusUnknown; }
            set { _userEmailSubscriptionStatusUnknown = value; }
        }
        #region Popup Positioning Methods

        /// <summary>
        /// Callback for a popup with custom placement. It lines the popup's right edge up with the
        /// target's right edge and puts the popup 6 pixels above the target. For a 200x40 popup on
        /// a 300x30 target the point is (100, -46). The offset argument is not used.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize,
                                                  Size targetSize,
                                                  Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, (0 - 6) - popupSize.Height),
                                                    PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }


        /// <summary>
        /// Same right-edge alignment, but the popup sits 6 pixels below the target. For a 200x40
        /// popup on a 300x30 target the point is (100, 36).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize,
                                                  Size targetSize,
                                                  Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, (targetSize.Height + 6)),
                                                    PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }
        #endregion
        #region Popup Positioning Methods

        /// <summary>
        /// Puts the popup 2 pixels left of the target's left edge and 2 pixels below its bottom
        /// edge. For a 30-pixel-high target the point is (-2, 32), whatever the popup size.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize,
                                                  Size targetSize,
                                                  Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(0 - 2,
                                                                             targetSize.Height + 2),
                                                    PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }
        #endregion

        public LoginControl()
        {
            GarlanixTracer.TraceInformation("Start");

            // Bindings without an explicit source resolve against this control's own properties,
            // such as ErrorMessage and UserFirstName.
            DataContext = this;
            InitializeComponent();

            // CoreUI may not be assigned yet while the constructor runs, so the
            // subscription-status event is hooked in Loaded instead.
            Loaded += LoginControl_Loaded;

            // Starts with every view collapsed and the layer hidden and fully transparent, which
            // is the state ShowLoginScreen expects before it plays the opening animation.
            HideAllViews();

            _loginPageState = LoginPageState.CLOSED;

            // Each storyboard is looked up once by key and stays null if the key is missing. A
            // missing transition-in storyboard makes ShowLoginScreen skip opening the layer.
            _loginTransitionIn = LoginGrid.TryFindResource("LoginTransitionInStoryboard") as Storyboard;
            _loginTransitionOut = LoginGrid.TryFindResource("LoginTransitionOutStoryboard") as Storyboard;
            _logedInSuccesFadeInStoryboard = LoginGrid.TryFindResource("LogedInTransitionInStoryboard") as Storyboard;
            _logedInSuccesFadeOutStoryboard = LoginGrid.TryFindResource("LogedInTransitionOutStoryboard") as Storyboard;
            _createAccountSuccesStoryboard = LoginGrid.TryFindResource("AccountCreatedTransitionInStoryboard") as Storyboard;
            _forgotPasswordSuccesStoryboard = LoginGrid.TryFindResource("ForgotPasswordCompleteTransitionInStoryboard") as Storyboard;

            // Puts the error banner into its empty, collapsed state before anything is shown.
            ClearErrors();

            // The two social providers report their results through these events. The Google one
            // is raised after LoginAsync, and the Facebook one is fed by ExtractSocialAccessCode
            // in the browser navigation handler.
            _googleLogin.OnGoogleLoginStatusChanged += _googleLogin_OnGoogleLoginStatusChanged;
            _facebookLogin.OnFacebookLoginStatusChanged += _facebookLogin_OnFacebookLoginStatusChanged;

            // When either entry page becomes visible, its handler moves focus to the first empty
            // field on that page.
            LogInViewGrid.IsVisibleChanged += LogInViewGrid_IsVisibleChanged;
            EmailSignUpGrid.IsVisibleChanged += EmailSignUpGrid_IsVisibleChanged;
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, even though WPF
        /// can raise Loaded more than once when the control re-enters the visual tree.
        /// </summary>
        void LoginControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (null != CoreUI)
            {
                CoreUI.Actual.GetEmailSubscriptionStatusResponseUpdate -= Actual_GetEmailSubscriptionStatusUpdate;
                CoreUI.Actual.GetEmailSubscriptionStatusResponseUpdate += Actual_GetEmailSubscriptionStatusUpdate;
            }
        }

        /// <summary>
        /// Handles the subscription-status reply that GetUserInfoStatusResponse requested. While
        /// the control is closed the reply is only traced. Otherwise the spinner is hidden, the
        /// flag is recomputed and the next page is chosen.
        /// </summary>
        void Actual_GetEmailSubscriptionStatusUpdate(object sender, GetEmailSubscriptionStatusResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation($"Email Subscription status received with server result: {e.Data.result}, login control open status:{IsLoginControlOpen}");
            if (IsLoginControlOpen)
            {
                HideSpinner();
                UserEmailSubscriptionStatusUnknown = false;
                // Only NoContent marks the status as unknown. A null Data or any other result
                // leaves it known, and a known status later skips the subscription question.
                switch (e.Data?.result)
                {
                    case Calbelia.HttpStatusCodes.NoContent:
                        UserEmailSubscriptionStatusUnknown = true;
                        break;
                }
                // In the create flow this call does nothing; the Continue button reads the flag
                // later instead.
                ShowSubscriptionStatusPage();
            }
        }

        /// <summary>
        /// Acts only in the LOGIN flow. An unknown status swaps the logged-in view for the
        /// subscription question. A known status starts the fade-in, whose completion starts the
        /// fade-out, whose completion closes the layer and moves onboarding forward.
        /// </summary>
        public void ShowSubscriptionStatusPage()
        {
            if (_loginPageState == LoginPageState.LOGIN)
            {
                if (UserEmailSubscriptionStatusUnknown)
                {
                    LogedInTransitionViewGrid.Visibility = Visibility.Collapsed;
                    SubscriptionViewGrid.Visibility = Visibility.Visible;
                }
                else
                    _logedInSuccesFadeInStoryboard.Begin();
            }
        }

        /// <summary>
        /// Set the focus to the first empty field on the page.
        /// </summary>
        void EmailSignUpGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible matters. Posting through the dispatcher lets the pending
            // layout pass finish before focus is requested.
            if ((bool)e.NewValue)
            {
                Dispatcher.BeginInvoke(
                    new Action(FocusOnCreateAccountPage));
            }
        }

        /// <summary>
        /// Set the focus to the first empty field on the page.
        /// </summary>
        void LogInViewGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same deferred focus as the sign-up page, but for the login fields.
            if ((bool)e.NewValue)
            {
                Dispatcher.BeginInvoke(
                    new Action(FocusOnLoginPage));
            }
        }

        /// <summary>
        /// Runs on every navigation of the embedded browser, and only the URI path is compared.
        /// When it matches the Facebook login success page, the URI is passed to _facebookLogin and
        /// the browser view is closed.
        /// </summary>
        void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // Debug prints
            GarlanixTracer.TraceInformation(
                "Navigating web view to: " + e.Uri.AbsolutePath);
            // End Debug

            if (e.Uri.AbsolutePath == "/connect/login_success.html")
            {
                _facebookLogin.ExtractSocialAccessCode(e.Uri);
                // HideWebView also runs LogoutEvent, so the browser session and the Facebook
                // session cookie are cleared right after the code is taken.
                HideWebView();
            }
        }

        /// <summary>
        /// Completion of the close animation started by LoginFinished. Clearing IsLoginControlOpen
        /// here, rather than when the animation starts, keeps ShowLoginScreen from reopening the
        /// layer while it is still fading out.
        /// </summary>
        void LoginTransitionOut_Completed(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            LoginLayer.Visibility = Visibility.Hidden;
            IsLoginControlOpen = false;
        }

        /// <summary>
        /// First half of the logged-in animation chain. The entry page is collapsed and the
        /// fade-out starts once the fade-in ends.
        /// </summary>
        void LogedInTransitionInStoryboard_OnCompleted(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            LogInViewGrid.Visibility = Visibility.Collapsed;
            _logedInSuccesFadeOutStoryboard.Begin();
        }

        /// <summary>
        /// End of the login success chain. It hides the layer, advances onboarding and marks the
        /// control closed, without going through LoginFinished.
        /// </summary>
        void LogedInTransitionOutStoryboard_OnCompleted(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            LogedInTransitionViewGrid.Visibility = Visibility.Collapsed;
            LoginLayer.Visibility = Visibility.Hidden;

            if (null != CoreUI)
            {
                CoreUI.Actual.MainWindow_ShowNextOnboarding();
            }
            IsLoginControlOpen = false;
        }

        /// <summary>
        /// Common exit used by the close button, the Continue button and both subscription answers.
        /// Onboarding advances at once, while IsLoginControlOpen stays true until the close
        /// animation completes.
        /// </summary>
        void LoginFinished()
        {
            GarlanixTracer.TraceInformation("Start");

            if (null != CoreUI)
            {
                CoreUI.Actual.MainWindow_ShowNextOnboarding();
            }

            _loginTransitionOut.Begin();
        }

        /// <summary>
        /// Continue on the account-created view. When the subscription status is unknown, the
        /// created view is faded out and the subscription question takes its place; otherwise the
        /// control closes.
        /// </summary>
        void CreateAccountContinueButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
            if (UserEmailSubscriptionStatusUnknown)
            {
                CreateAccountTransitionViewGrid.Opacity = 0;
                SubscriptionViewGrid.Visibility = Visibility.Visible;
            }
            else
                LoginFinished();
        }

        /// <summary>
        /// Records a Yes answer before closing.
        /// </summary>
        void SubscriptionYesButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start ");

            PostToMgr.SendEmailSubscriptionStatus(true);
            LoginFinished();
        }

        /// <summary>
        /// Records a No answer before closing.
        /// </summary>
        void SubscriptionNoButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start ");
            PostToMgr.SendEmailSubscriptionStatus(false);
            LoginFinished();
        }

        /// <summary>
        /// Closing while the subscription question is on screen counts as answering No. The
        /// analytics checks below run after LoginFinished, which only starts an animation and
        /// changes no view visibility itself. If several views are visible, the first match in the
        /// order below is the one reported.
        /// </summary>
        void LoginLayerClose_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            if (SubscriptionViewGrid.IsVisible)
            {
                PostToMgr.SendEmailSubscriptionStatus(false);
            }
            ClearErrors();
            LoginFinished();
            if (LogInViewGrid.Visibility == Visibility.Visible)
            {
                UIToAnalytics.AddEvent("ui", "sso_dismiss_page","login", "", "", "", null);
            }
            else if (EmailSignUpGrid.Visibility == Visibility.Visible)
            {
                UIToAnalytics.AddEvent("ui", "sso_dismiss_page", "signup", "", "", "", null);
            }
            else if (SubscriptionViewGrid.Visibility == Visibility.Visible)
            {
                UIToAnalytics.AddEvent("ui", "sso_dismiss_page", "subscription", "", "", "", null);
            }
            else if (ForgotPasswordViewGrid.Visibility == Visibility.Visible)
            {
                UIToAnalytics.AddEvent("ui", "sso_dismiss_page", "reset_password", "", "", "", null);
            }
        }

        /// <summary>
        /// Login-page variant; it differs from the sign-up handler only in the analytics label.
        /// </summary>
        void Login_PrivacyPolicyButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
            PrivacyLinkProcessing();
            if (DeviceUI != null)
                UIToAnalytics.AddEvent("ui", "button_click", "sso_privacy_policy_login", DeviceUI.DeviceId.GetUDID("0"), DeviceUI.DeviceId.ToString("x"));
        }

        void Signup_PrivacyPolicyButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
            PrivacyLinkProcessing();
            if (DeviceUI != null)
                UIToAnalytics.AddEvent("ui", "button_click", "sso_privacy_policy_signup", DeviceUI.DeviceId.GetUDID("0"), DeviceUI.DeviceId.ToString("x"));
        }
        /// <summary>
        /// Picks the privacy page by the user's region: Japan gets its own page and every other
        /// region gets the default one. The link is logged to analytics and then opened in the
        /// system's default handler through Process.Start.
        /// </summary>
        void PrivacyLinkProcessing()
        {
            if(RegionHelper.GetUserGeoId() == GEOID.GEO_ID_JAPAN)
            {
                UIToAnalytics.AddEvent("external_web_link_opened", @"https://www.vendor-jp.example/legal/product-privacy-policy.html");
                System.Diagnostics.Process.Start(@"https://www.vendor-jp.example/legal/product-privacy-policy.html");
            }
            else
            {
                UIToAnalytics.AddEvent("external_web_link_opened", @"https://www.vendor.example/legal/product-privacy-policy.html");
                System.Diagnostics.Process.Start(@"https://www.vendor.example/legal/product-privacy-policy.html");
            }
        }

        /// <summary>
        /// Focusing the email field dismisses any error that is showing.
        /// </summary>
        void EmailLoginTextBlock_OnGotFocus(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
        }

        /// <summary>
        /// Any text edit dismisses the current error.
        /// </summary>
        void TextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
        }

        /// <summary>
        /// Password edits dismiss the current error as well.
        /// </summary>
        void Password_TextChanged(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
        }

        /// <summary>
        /// Because ShowErrorMessage hides the spinner on every call, clearing errors also stops any
        /// running spinner and detaches its timeout handler.
        /// </summary>
        void ClearErrors()
        {
            GarlanixTracer.TraceInformation(
                "Dismissing all error messages");

            ShowErrorMessage(LoginErrorStates.OK);
        }

        /// <summary>
        /// The spinner layer belongs to CoreUI and is shared. Removing the timeout handler before
        /// adding it keeps a single subscription across repeated calls. The button is passed
        /// through to the layer and is null for the Facebook flow.
        /// </summary>
        private void ShowSpinner(ButtonWithSpinner buttonWithSpinner)
        {
            GarlanixTracer.TraceInformation("Start");

            if (null != CoreUI)
            {
                CoreUI.Actual.SpinnerLayerCtl.OnTimerExpiredStatusChanged -= SpinnerControl_OnTimerExpiredStatusChanged;
                CoreUI.Actual.SpinnerLayerCtl.OnTimerExpiredStatusChanged += SpinnerControl_OnTimerExpiredStatusChanged;
                CoreUI.Actual.SpinnerLayerCtl.ShowSpinnerLayer(buttonWithSpinner);
            }
        }

        /// <summary>
        /// Detaching the timeout handler first means a timer that expires after the spinner is
        /// hidden raises no error here.
        /// </summary>
        private void HideSpinner()
        {
            GarlanixTracer.TraceInformation("Start");

            if (null != CoreUI)
            {
                CoreUI.Actual.SpinnerLayerCtl.OnTimerExpiredStatusChanged -= SpinnerControl_OnTimerExpiredStatusChanged;
                CoreUI.Actual.SpinnerLayerCtl.HideSpinnerLayer();
            }
        }

        /// <summary>
        /// Turns a spinner timeout into the error for the current flow. CREATE and LOGIN also log a
        /// CUSTOM result to analytics, FORGOT_PASSWORD uses the 99 margin of the reset page, and
        /// CLOSED shows nothing but is still traced.
        /// </summary>
        private void SpinnerControl_OnTimerExpiredStatusChanged(object sender, TimerExpiredStatusChangedEventArgs e)
        {
            switch (_loginPageState)
            {
                case LoginPageState.CREATE:
                    ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:CreateAccount") as string);
                    UIToAnalytics.AddEvent("ui", "sso_signup_result", "", "", LoginErrorStates.CUSTOM.ToString(), "");
                    break;
                case LoginPageState.LOGIN:
                    ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:LogIn") as string);
                    UIToAnalytics.AddEvent("ui", "sso_login_result", "", "", LoginErrorStates.CUSTOM.ToString(), "");
                    break;
                case LoginPageState.FORGOT_PASSWORD:
                    ShowErrorMessage(LoginErrorStates.CUSTOM, 99, TryFindResource("SSO:Error:Generic") as string);
                    break;
            }
            GarlanixTracer.TraceError(String.Format("Spinner timeout happened for login state :{0}",_loginPageState));
        }


        /// <summary>
        /// The single place that sets up the error banner. It first hides the spinner. OK collapses
        /// the container and any other state shows it, pushed down by topMargin. Sign-up calls use
        /// 0, 48, 96 and 144 for first name, last name, email and password, and reset-page calls
        /// use 99. The message argument is read only for CUSTOM.
        /// </summary>
        void ShowErrorMessage(LoginErrorStates errorState, int topMargin = 0, string message = "")
        {
            GarlanixTracer.TraceInformation(
                $"Error state: {errorState}, margin: {topMargin}, message: {message}");
            HideSpinner();
            if (errorState == LoginErrorStates.OK)
                ErrorGridContainer.Visibility = Visibility.Collapsed;
            else
                ErrorGridContainer.Visibility = Visibility.Visible;
            ErrorGrid.Margin = new Thickness(0, topMargin, 0, 0);
            // The hyperlink block is collapsed on every call and made visible again only by
            // CONFLICT_EMAIL, so switching to another error removes the link.
            ErrorGridTextBlockWithButton.Visibility = Visibility.Collapsed;

            switch (errorState)
            {
                case LoginErrorStates.OK:
                    {
                        ErrorMessage = "";
                        break;
                    }
                case LoginErrorStates.CUSTOM:
                    {
                        ErrorMessage = message;
                        break;
                    }
                case LoginErrorStates.FIELDS_EMPTY:
                    {
                        ErrorMessage = TryFindResource("SSO:Error:PleaseFillAllFields") as string;
                        break;
                    }
                case LoginErrorStates.INVALID_CREDENTIALS:
                    {
                        ErrorMessage = TryFindResource("SSO:Error:InvalidCredentials") as string;
                        break;
                    }
                case LoginErrorStates.EMAIL_EMPTY:
                    {
                        ErrorMessage = TryFindResource("SSO:Error:EmailEmpty") as string;
                        break;
                    }
                case LoginErrorStates.PASSWORD_EMPTY:
                    {
                        ErrorMessage = TryFindResource("SSO:Error:PasswordEmpty") as string;
                        break;
                    }
                case LoginErrorStates.PASSWORD_SHORT:
                    {
                        ErrorMessage = TryFindResource("SSO:Error:PasswordShort") as string;
                        break;
                    }
                // Builds the message as the conflict text, a space, a clickable run that opens the
                // login view, and a trailing period. ErrorMessage is emptied so that only this
                // inline version shows. If the conflict resource is missing or blank, the leading
                // text and space are left out.
                case LoginErrorStates.CONFLICT_EMAIL:
                    {
                        ErrorMessage = "";
                        // Clearing the inlines first stops repeated conflicts from stacking copies
                        // of the text and link.
                        ErrorGridTextBlockWithButton.Inlines.Clear();
                        string conflictMessage = TryFindResource("SSO:LogiIdExists") as string;
                        if (!String.IsNullOrWhiteSpace(conflictMessage))
                        {
                            ErrorGridTextBlockWithButton.Inlines.Add(conflictMessage);
                            ErrorGridTextBlockWithButton.Inlines.Add(" ");
                        }
                        Run emailRun = new Run(TryFindResource("SSO:Login") as string);
                        // EmailLoginButtonOnClick takes RoutedEventArgs, so delegate
                        // contravariance lets it serve as the run's mouse handler.
                        emailRun.MouseDown += EmailLoginButtonOnClick;
                        emailRun.Style = TryFindResource("TealInLineHyperlinkStyle") as Style;
                        ErrorGridTextBlockWithButton.Inlines.Add(emailRun);
                        ErrorGridTextBlockWithButton.Inlines.Add(".");
                        ErrorGridTextBlockWithButton.Visibility = Visibility.Visible;
                        break;
                    }
                case LoginErrorStates.INVALID_EMAIL:
                    {
                        ErrorMessage = TryFindResource("SSO:Error:InvalidEmail") as string;
                        break;
                    }
            }
        }

        /// <summary>
        /// Sign-up variant; it differs from the login handler only in the analytics label.
        /// </summary>
        void Signup_FaceBookSignInButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            FaceBookSignInButtonOnClick();
            UIToAnalytics.AddEvent("ui", "sso_signup_mode", "facebook");
        }

        void Login_FaceBookSignInButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            FaceBookSignInButtonOnClick();
            UIToAnalytics.AddEvent("ui", "sso_login_mode", "facebook");
        }

        /// <summary>
        /// Shared by both Facebook buttons. It depends on _webBrowser, which ShowLoginScreen
        /// creates. Loading about:blank first drops any page left from an earlier session before
        /// the login dialog URL loads, and the result then comes back through WebBrowser_Navigated.
        /// </summary>
        void FaceBookSignInButtonOnClick()
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();

            _webBrowser.Navigate("about:blank");
            _webBrowser.Navigate(_facebookLogin.GetLoginDialogUrl());
            WebBrowserViewGrid.Visibility = Visibility.Visible;
            _webBrowserOverlay.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A null event is ignored. On OK the tokens go to the manager with a button-less spinner,
        /// and UserLoginWithSocialStatusResponse handles the reply. Any other status logs a CUSTOM
        /// login result and shows the generic error.
        /// </summary>
        void _facebookLogin_OnFacebookLoginStatusChanged(object sender, FacebookLoginStatusChangedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            if (e != null)
            {
                if (e.Status == System.Net.HttpStatusCode.OK)
                {
                    ShowSpinner(null);
                    PostToMgr.SendLoginWithSocial("facebook", e.IdToken, e.AccessToken);
                }
                else
                {
                    UIToAnalytics.AddEvent("ui", "sso_login_result", "", "", LoginErrorStates.CUSTOM.ToString(), "");
                    ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:Generic") as string);
                }
            }
        }

        /// <summary>
        /// Sign-up variant; it differs from the login handler only in the analytics label.
        /// </summary>
        void Signup_GoogleSignInButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            GoogleButton_OnClick();
            UIToAnalytics.AddEvent("ui", "sso_signup_mode", "google");
        }

        void Login_GoogleSignInButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            GoogleButton_OnClick();
            UIToAnalytics.AddEvent("ui", "sso_login_mode", "google");
        }

        /// <summary>
        /// Starts the asynchronous Google sign-in. Its result comes back through
        /// _googleLogin_OnGoogleLoginStatusChanged, and AbortAllThreads can cancel it.
        /// </summary>
        void GoogleButton_OnClick()
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
            _googleLogin.LoginAsync();
        }

        /// <summary>
        /// Unlike the Facebook handler, this one has no status check and starts no spinner; any
        /// non-null event forwards its tokens to the manager.
        /// </summary>
        void _googleLogin_OnGoogleLoginStatusChanged(object sender, GoogleLoginStatusChangedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            if (e != null)
            {
                PostToMgr.SendLoginWithSocial("google", e.IdToken, e.AccessToken);
            }
        }

        /// <summary>
        /// Switches to the sign-up page. Its visibility handler then clears the password and
        /// focuses the first empty field.
        /// </summary>
        void EmailCreateAccountButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();

            ForgotPasswordViewGrid.Visibility = Visibility.Collapsed;
            LogInViewGrid.Visibility = Visibility.Collapsed;
            EmailSignUpGrid.Visibility = Visibility.Visible;
            ForgotPasswordConfirmationViewGrid.Visibility = Visibility.Collapsed;

            if (DeviceUI != null)
            {
                UIToAnalytics.AddEvent("ui", "button_click", "sso_signup_via_login", DeviceUI.DeviceId.GetUDID("0"), DeviceUI.DeviceId.ToString("x"));
            }
        }

        /// <summary>
        /// Switches to the login page. It is also the MouseDown target of the link built for
        /// CONFLICT_EMAIL.
        /// </summary>
        void EmailLoginButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();

            ForgotPasswordViewGrid.Visibility = Visibility.Collapsed;
            EmailSignUpGrid.Visibility = Visibility.Collapsed;
            LogInViewGrid.Visibility = Visibility.Visible;
            ForgotPasswordConfirmationViewGrid.Visibility = Visibility.Collapsed;

            if (DeviceUI != null)
            {
                UIToAnalytics.AddEvent("ui", "sso_login_page_entry", "signup", DeviceUI.DeviceId.GetUDID("0"), DeviceUI.DeviceId.ToString("x"));
            }
        }

        /// <summary>
        /// Focus is requested directly here because the reset page has no visibility handler.
        /// </summary>
        void ForgotPasswordButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();

            ForgotPasswordViewGrid.Visibility = Visibility.Visible;
            EmailSignUpGrid.Visibility = Visibility.Collapsed;
            LogInViewGrid.Visibility = Visibility.Collapsed;
            ForgotPasswordConfirmationViewGrid.Visibility = Visibility.Collapsed;
            EmailForgotTextBlock.FocusRequest();
        }

        /// <summary>
        /// Leaving the reset confirmation clears the email shown there and returns to the login
        /// page.
        /// </summary>
        void ForgotPasswordConfirmButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
            ForgotPasswordConfirmPageEmail.Text = "";

            ForgotPasswordViewGrid.Visibility = Visibility.Collapsed;
            EmailSignUpGrid.Visibility = Visibility.Collapsed;
            LogInViewGrid.Visibility = Visibility.Visible;
            ForgotPasswordConfirmationViewGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks run in this order: empty email, invalid email, empty password (margin 48), then
        /// server reachability. The first failure shows its error, logs its result and returns
        /// before anything is sent.
        /// </summary>
        void EmailSignInButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();
            string email = EmailLoginTextBlock.TextBoxText;
            string password = PasswordLoginTextBlock.PasswordBoxText;

            if (String.IsNullOrWhiteSpace(email))
            {
                ShowErrorMessage(LoginErrorStates.EMAIL_EMPTY);
                UIToAnalytics.AddEvent("ui", "sso_login_result", "", "", LoginErrorStates.EMAIL_EMPTY.ToString(), "");
                return;
            }
            else
            {
                if (!email.IsValidEmail())
                {
                    ShowErrorMessage(LoginErrorStates.INVALID_EMAIL);
                    UIToAnalytics.AddEvent("ui", "sso_login_result", "", "", LoginErrorStates.INVALID_EMAIL.ToString(), "");
                    return;
                }
            }

            // A password made only of whitespace counts as empty.
            if (String.IsNullOrWhiteSpace(password))
            {
                ShowErrorMessage(LoginErrorStates.PASSWORD_EMPTY, 48);
                UIToAnalytics.AddEvent("ui", "sso_login_result", "", "", LoginErrorStates.PASSWORD_EMPTY.ToString(), "");
                return;
            }

            // A server that cannot be reached is logged to analytics as NETWORK and shown with the
            // login error text.
            if (false == LoginHelper.IsLIDSServerRunning())
            {
                ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:LogIn") as string);
                UIToAnalytics.AddEvent("ui", "sso_login_result", "", "", "NETWORK", "");
                return;
            }

            // The state is set before sending so that the spinner timeout and the user-info reply
            // both know this is the login flow.
            _loginPageState = LoginPageState.LOGIN;
            // The password goes through CryptographyHelper.EncryptData before it is passed to the
            // manager.
            PostToMgr.SendLoginWithCredentials(email, CryptographyHelper.EncryptData(password));
            UIToAnalytics.AddEvent("ui", "sso_login_mode", "email");
            ShowSpinner(sender as ButtonWithSpinner);
        }

        /// <summary>
        /// Fields are checked in on-screen order, and the first failing one shows its error with
        /// the margin of its row: first name 0, last name 48, email 96, password 144. The server
        /// check comes last, before the state is set to CREATE and the request is sent.
        /// </summary>
        void EmailSignUpButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();

            string email = EmailCreateTextBlock.TextBoxText;
            string password = PasswordCreateTextBlock.PasswordBoxText;
            string firstName = FirstNameCreateTextBlock.TextBoxText;
            string lastName = LastNameCreateTextBlock.TextBoxText;

            if (String.IsNullOrWhiteSpace(firstName))
            {
                ShowErrorMessage(LoginErrorStates.FIELDS_EMPTY);
                UIToAnalytics.AddEvent("ui", "sso_signup_result", "", "", LoginErrorStates.FIELDS_EMPTY.ToString(), "");
                return;
            }

            if (String.IsNullOrWhiteSpace(lastName))
            {
                ShowErrorMessage(LoginErrorStates.FIELDS_EMPTY, 48);
                UIToAnalytics.AddEvent("ui", "sso_signup_result", "", "", LoginErrorStates.FIELDS_EMPTY.ToString(), "");
                return;
            }

            if (String.IsNullOrWhiteSpace(email))
            {
                ShowErrorMessage(LoginErrorStates.EMAIL_EMPTY, 96);
                UIToAnalytics.AddEvent("ui", "sso_signup_result", "", "", LoginErrorStates.EMAIL_EMPTY.ToString(), "");
                return;
            }
            else
            {
                if (!email.IsValidEmail())
                {
                    ShowErrorMessage(LoginErrorStates.INVALID_EMAIL, 96);
                    UIToAnalytics.AddEvent("ui", "sso_signup_result", "", "", LoginErrorStates.INVALID_EMAIL.ToString(), "");
                    return;
                }
            }

            // Length counts UTF-16 characters, so a 7-character password fails and an 8-character
            // one passes. A whitespace-only password fails whatever its length.
            if (String.IsNullOrWhiteSpace(password) || password.Length < 8)
            {
                ShowErrorMessage(LoginErrorStates.PASSWORD_SHORT, 144);
                UIToAnalytics.AddEvent("ui", "sso_signup_result", "", "", LoginErrorStates.PASSWORD_SHORT.ToString(), "");
                return;
            }

            if (false == LoginHelper.IsLIDSServerRunning())
            {
                ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:CreateAccount") as string);
                UIToAnalytics.AddEvent("ui", "sso_signup_result", "", "", "NETWORK", "");
                return;
            }

            _loginPageState = LoginPageState.CREATE;

            // The user's locale is sent before the create-account request.
            PostToMgr.SendSetUserLocale(CultureHelper.Instance.CultureObject.FullNameCode);
            PostToMgr.SendCreateAccount(email, CryptographyHelper.EncryptData(password), firstName, lastName);
            UIToAnalytics.AddEvent("ui", "sso_signup_mode", "email");
            ShowSpinner(sender as ButtonWithSpinner);
        }

        /// <summary>
        /// Same checks as sign-in, all shown at the reset page's margin of 99 and with no analytics
        /// on failure. The email is copied to the confirmation page before the request goes out, so
        /// it is ready when ForgotPasswordStatusResponse shows that page.
        /// </summary>
        void EmailForgotPasswordButtonOnClick(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            ClearErrors();

            string email = EmailForgotTextBlock.TextBoxText;

            if (String.IsNullOrWhiteSpace(email))
            {
                ShowErrorMessage(LoginErrorStates.EMAIL_EMPTY, 99);
                return;
            }
            else
            {
                if (!email.IsValidEmail())
                {
                    ShowErrorMessage(LoginErrorStates.INVALID_EMAIL, 99);
                    return;
                }
            }

            if (false == LoginHelper.IsLIDSServerRunning())
            {
                ShowErrorMessage(LoginErrorStates.CUSTOM, 99, TryFindResource("SSO:Error:Generic") as string);
                return;
            }

            ForgotPasswordConfirmPageEmail.Text = email;
            _loginPageState = LoginPageState.FORGOT_PASSWORD;
            PostToMgr.SendForgotPassword(email);

            if (DeviceUI != null)
            {
                UIToAnalytics.AddEvent("ui", "button_click", "sso_reset_password", DeviceUI.DeviceId.GetUDID("0"), DeviceUI.DeviceId.ToString("x"));
            }
            ShowSpinner(sender as ButtonWithSpinner);
        }

        /// <summary>
        /// Closing the browser view by hand also clears the web session.
        /// </summary>
        void WebLayerClose_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            HideWebView();
        }

        /// <summary>
        /// Clears the browser session and cookies through LogoutEvent before hiding the overlay and
        /// the browser grid.
        /// </summary>
        void HideWebView()
        {
            GarlanixTracer.TraceInformation("Start");

            LogoutEvent();

            _webBrowserOverlay.Visibility = Visibility.Collapsed;
            WebBrowserViewGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs each time the sign-up page becomes visible. It always clears the password and then
        /// focuses the first empty field among first name, last name and email. If all three are
        /// filled, focus goes to the password field.
        /// </summary>
        void FocusOnCreateAccountPage()
        {
            GarlanixTracer.TraceInformation("Start");

            PasswordCreateTextBlock.ClearPasswordText();

            if (String.IsNullOrWhiteSpace(FirstNameCreateTextBlock.TextBoxText))
            {
                FirstNameCreateTextBlock.FocusRequest();
            }
            else if (String.IsNullOrWhiteSpace(LastNameCreateTextBlock.TextBoxText))
            {
                LastNameCreateTextBlock.FocusRequest();
            }
            else if (String.IsNullOrWhiteSpace(EmailCreateTextBlock.TextBoxText))
            {
                EmailCreateTextBlock.FocusRequest();
            }
            else
            {
                PasswordCreateTextBlock.FocusRequest();
            }
        }

        /// <summary>
        /// Runs each time the login page becomes visible. It clears the password and focuses the
        /// email field when that is blank, otherwise the password field.
        /// </summary>
        void FocusOnLoginPage()
        {
            GarlanixTracer.TraceInformation("Start");

            PasswordLoginTextBlock.ClearPasswordText();

            if (String.IsNullOrWhiteSpace(EmailLoginTextBlock.TextBoxText))
            {
                EmailLoginTextBlock.FocusRequest();
            }
            else
            {
                PasswordLoginTextBlock.FocusRequest();
            }
        }

        /// <summary>
        /// Resets the layer, the transition views and every page to hidden. The opacities are
        /// zeroed so the storyboards fade in from transparent. _loginPageState is left unchanged.
        /// </summary>
        void HideAllViews()
        {
            GarlanixTracer.TraceInformation("Start");

            HideSpinner();

            LoginLayer.Opacity = 0;
            LogedInTransitionViewGrid.Opacity = 0;
            CreateAccountTransitionViewGrid.Opacity = 0;

            LoginLayer.Visibility = Visibility.Hidden;
            LogedInTransitionViewGrid.Visibility = Visibility.Collapsed;
            CreateAccountTransitionViewGrid.Visibility = Visibility.Collapsed;
            ForgotPasswordConfirmationViewGrid.Visibility = Visibility.Collapsed;

            ForgotPasswordViewGrid.Visibility = Visibility.Collapsed;
            EmailSignUpGrid.Visibility = Visibility.Collapsed;
            LogInViewGrid.Visibility = Visibility.Collapsed;
            WebBrowserViewGrid.Visibility = Visibility.Collapsed;
            ErrorGridContainer.Visibility = Visibility.Collapsed;
            SubscriptionViewGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Allow calling code to navigate immediately to the
        /// "create new account" screen instead of the login one.
        /// </summary>
        public void ShowLoginScreen(bool showCreateView = false)
        {
            // A second call while the layer is open leaves the current page and state unchanged.
            GarlanixTracer.TraceInformation("Start");

            // Ignore if the Login Control is already shown
            if (IsLoginControlOpen)
            {
                return;
            }

            IsSocialLoginVisible = true;
            // Called on every open, before any web view is shown.
            WebBrowserHelper.SupressCookiePersist();

            // Without the transition-in storyboard the views are not reset and the layer is not
            // shown, so the control stays closed.
            if (null != _loginTransitionIn)
            {
                HideAllViews();
                _loginTransitionIn.Begin();

                LoginLayer.Visibility = Visibility.Visible;
                IsLoginControlOpen = true;

                // The page shown and the flow state are set together, so a later timeout or reply
                // is read against the page the user started on.
                if (showCreateView)
                {
                    EmailSignUpGrid.Visibility = Visibility.Visible;
                    _loginPageState = LoginPageState.CREATE;
                }
                else
                {
                    LogInViewGrid.Visibility = Visibility.Visible;
                    _loginPageState = LoginPageState.LOGIN;
                }
            }
            // The browser overlay is created once on the first open and reused after that, so the
            // Navigated handler is attached only once.
            if (_webBrowserOverlay == null)
            {
                _webBrowserOverlay = new WebBrowserOverlay(this._webBrowserPlacementTarget)
                {
                    Visibility = Visibility.Collapsed,
                };
                _webBrowser = _webBrowserOverlay.WebBrowser;
                _webBrowser.Navigated += WebBrowser_Navigated;
            }
        }

        /// <summary>
        /// Marks the login flow. OK does nothing here, and the spinner keeps running until the
        /// user-info reply or the timeout. Each error case goes through ShowErrorMessage, which
        /// also hides the spinner. The raw result is cast to the status enum, so unmatched codes
        /// reach the default case.
        /// </summary>
        public void UserLoginWithEmailStatusResponse(
            MgrToUiMessages.UserLoginResponseMessage userLoginResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start"); 


            _loginPageState = LoginPageState.LOGIN;

            switch ((Calbelia.HttpStatusCodes)userLoginResponseMessage.result)
            {
                case Calbelia.HttpStatusCodes.Unauthorized:
                {
                    ShowErrorMessage(LoginErrorStates.INVALID_CREDENTIALS);
                    break;
                }
                case Calbelia.HttpStatusCodes.Locked:
                {
                    ShowErrorMessage(LoginErrorStates.CUSTOM, 0, "Your account has been locked. You had too many failed login attempts. You can try again in 30min.");
                    break;
                }
                case Calbelia.HttpStatusCodes.ServiceUnavailable:
                {
                    ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:LogIn") as string);
                    break;
                }
                case Calbelia.HttpStatusCodes.OK:
                    break;
                default:
                    {
                        ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:LogIn") as string);
                        GarlanixTracer.TraceError(String.Format("Login status error code: {0}",
                                                            userLoginResponseMessage.result));
                        break;
                    }
            }
        }

        /// <summary>
        /// Social replies count as the login flow. OK waits for the user-info reply, and every
        /// other result shows the generic error.
        /// </summary>
        public void UserLoginWithSocialStatusResponse(
            MgrToUiMessages.GenericHttpResponseMessage genericHttpResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start");

            _loginPageState = LoginPageState.LOGIN;

            switch (genericHttpResponseMessage.result)
            {
                case Calbelia.HttpStatusCodes.OK:
                    break;
                default:
                    {
                        ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:Generic") as string);
                        GarlanixTracer.TraceError(String.Format("Login with social status error code: {0}",
                                                            genericHttpResponseMessage.result));
                        break;
                    }
            }
        }

        /// <summary>
        /// On OK it stores the user's name and email and collapses both success views. CREATE then
        /// shows the account-created view with a spinner on Continue and starts its animation;
        /// LOGIN shows the logged-in view. Both request the subscription status, whose reply is
        /// handled by Actual_GetEmailSubscriptionStatusUpdate. NotFound is only traced, and other
        /// results are ignored here.
        /// </summary>
        public void GetUserInfoStatusResponse(
            MgrToUiMessages.UserInfoResponseMessage userInfoResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start");

            switch (userInfoResponseMessage.result)
            {
                case Calbelia.HttpStatusCodes.OK:
                {
                    HideSpinner();

                    UserFirstName = userInfoResponseMessage.UserInfo.GivenName;
                    UserEmail = userInfoResponseMessage.UserInfo.Email;

                    LogedInTransitionViewGrid.Opacity = 0;
                    CreateAccountTransitionViewGrid.Opacity = 0;

                    LogedInTransitionViewGrid.Visibility = Visibility.Collapsed;
                    CreateAccountTransitionViewGrid.Visibility = Visibility.Collapsed;

                    if (_loginPageState == LoginPageState.CREATE)
                    {
                        CreateAccountTransitionViewGrid.Visibility = Visibility.Visible;
                        // The Continue button's spinner runs until the subscription-status reply
                        // hides it.
                        ShowSpinner(CreateAccountContinueButton);
                        UserEmailSubscriptionStatusUnknown = false;
                        PostToMgr.SendGetEmailSubscriptionStatus();
                        _createAccountSuccesStoryboard.Begin();
                    }
                    else if (_loginPageState == LoginPageState.LOGIN)
                    {
                        LogedInTransitionViewGrid.Visibility = Visibility.Visible;
                        UserEmailSubscriptionStatusUnknown = false;
                        PostToMgr.SendGetEmailSubscriptionStatus();
                    }

                    // The entry pages are hidden in every flow, including when the state is
                    // neither CREATE nor LOGIN.
                    EmailSignUpGrid.Visibility = Visibility.Collapsed;
                    LogInViewGrid.Visibility = Visibility.Collapsed;

                    break;
                }
                case Calbelia.HttpStatusCodes.NotFound:
                    {
                        GarlanixTracer.TraceError(String.Format("GetUserInfo status error code: {0}",
                                                            userInfoResponseMessage.result));
                        break;
                    }
            }
        }

        /// <summary>
        /// OK only confirms the CREATE state, and the user-info reply moves the flow on. Conflict
        /// shows the inline link to the login page at the email row's margin of 96.
        /// PreconditionFailed reuses the short-password error at 144. Any other result shows the
        /// create-account error and is traced.
        /// </summary>
        public void UserCreateAccountStatusResponse(
            MgrToUiMessages.GenericHttpResponseMessage genericHttpResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start");

            switch (genericHttpResponseMessage.result)
            {
                case Calbelia.HttpStatusCodes.OK:
                    {
                        _loginPageState = LoginPageState.CREATE;
                        break;
                    }
                case Calbelia.HttpStatusCodes.Conflict:
                    {
                        ShowErrorMessage(LoginErrorStates.CONFLICT_EMAIL, 96);
                        break;
                    }
                case Calbelia.HttpStatusCodes.PreconditionFailed:
                    {
                        ShowErrorMessage(LoginErrorStates.PASSWORD_SHORT, 144);
                        break;
                    }
                default:
                    {
                        ShowErrorMessage(LoginErrorStates.CUSTOM, 0, TryFindResource("SSO:Error:CreateAccount") as string);
                        GarlanixTracer.TraceError(String.Format("Create account status error code: {0}",
                                                            genericHttpResponseMessage.result));
                        break;
                    }
            }
        }

        public void ForgotPasswordStatusResponse(
            MgrToUiMessages.GenericHttpResponseMessage genericHttpResponseMessage)
        {
            GarlanixTracer.TraceInformation("Start");

            // The spinner is hidden before the switch so that both the success and error paths
            // stop it.
            HideSpinner();

            switch (genericHttpResponseMessage.result)
            {
                case Calbelia.HttpStatusCodes.OK:
                    // The server always returns OK even when the account does not exist
                    // So for consistency consider user with no account enrolled
                    // as a valid case since the user does not know the difference
                case Calbelia.HttpStatusCodes.Unauthorized:
                {
                        // Shows the confirmation page, which already holds the email copied in
                        // when the request was sent.
                        ForgotPasswordConfirmationViewGrid.Visibility = Visibility.Visible;
                    _forgotPasswordSuccesStoryboard.Begin();
                    break;
                }
                default:
                    {
                        // Any other status shows the generic error at the reset page's margin of
                        // 99.
                        ShowErrorMessage(LoginErrorStates.CUSTOM, 99, TryFindResource("SSO:Error:Generic") as string);
                        GarlanixTracer.TraceError(String.Format("Forgot password status error code: {0}",
                                                            genericHttpResponseMessage.result));
                        break;
                    }
            }
        }

        /// <summary>
        /// Only the pending Google sign-in is cancelled; the Facebook flow has nothing running in
        /// the background.
        /// </summary>
        public void AbortAllThreads()
        {
            GarlanixTracer.TraceInformation("Start");

            _googleLogin.AbortLoginAsync();
        }

        /// <summary>
        /// Ends the embedded browser's session, blanks the page and expires the Facebook session
        /// cookie. Any exception, including a null _webBrowser before ShowLoginScreen has run, is
        /// traced and not rethrown.
        /// </summary>
        public void LogoutEvent()
        {
            GarlanixTracer.TraceInformation("Start");

            try
            {
                WebBrowserHelper.EndBrowserSession();
                _webBrowser.Navigate("about:blank");

                // The R format gives the RFC 1123 date form that cookie expiry needs. An expiry
                // one day in the past makes the browser discard the c_user cookie for the whole
                // domain.
                string cookie = string.Format("c_user=; expires={0:R}; path=/; domain=.facebook.com", DateTime.UtcNow.AddDays(-1));
                Application.SetCookie(new Uri("https://www.facebook.com"), cookie);
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceError(
                    "Exception loading a blank page and clearing cookies.");
                GarlanixTracer.TraceException(e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot lead to a null invocation. Only the DeviceUI and CoreUI setters raise
        /// this event.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var local = this.PropertyChanged;

            if (local != null)
            {
                local(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static readonly DependencyProperty DeviceUIProperty = DependencyProperty.Register("DeviceUI", typeof(FenleRix.Util.IDeviceUI), typeof(LoginControl), new PropertyMetadata(null));

        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register("CoreUI", typeof(FenleRix.Util.ICoreUI), typeof(LoginControl), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to closed.
        /// </summary>
        public static readonly DependencyProperty IsLoginControlOpenProperty = DependencyProperty.Register("IsLoginControlOpen", typeof(bool), typeof(LoginControl), new PropertyMetadata(false));

        public static readonly DependencyProperty UserFirstNameProperty =DependencyProperty.Register("UserFirstName", typeof(string), typeof(LoginControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UserEmailProperty =DependencyProperty.Register("UserEmail", typeof(string), typeof(LoginControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorMessageProperty =DependencyProperty.Register("ErrorMessage", typeof(string), typeof(LoginControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsSocialLoginVisibleProperty =DependencyProperty.Register("IsSocialLoginVisible", typeof(bool), typeof(LoginControl), new PropertyMetadata(false));

        /// <summary>
        /// Each value has its own case in ShowErrorMessage that picks the text. Only CUSTOM uses
        /// the caller's message, and only CONFLICT_EMAIL builds the clickable inline text.
        /// </summary>
        private enum LoginErrorStates
        {
            OK = 0,
            INVALID_CREDENTIALS = 1,
            EMAIL_EMPTY = 2,
            PASSWORD_EMPTY = 3,
            PASSWORD_SHORT = 4,
            FIELDS_EMPTY = 5,
            INVALID_EMAIL = 6,
            CONFLICT_EMAIL = 7,
            CUSTOM = 8,
        }

        // Bunch o states
        
        private enum LoginPageState
        {
            LOGIN = 0, // First page the user sees
            CREATE = 1,
            /// <summary>
            /// Assigned only by the constructor. Closing the layer does not set it back, so the
            /// last flow's value stays until ShowLoginScreen or a button handler replaces it.
            /// </summary>
            CLOSED = 2,
            FORGOT_PASSWORD = 3,
        }

        /// <summary>
        /// Looked up once in the constructor and may be null if a resource key is missing.
        /// </summary>
        private readonly Storyboard _loginTransitionIn;
        private readonly Storyboard _loginTransitionOut;
        private readonly Storyboard _logedInSuccesFadeInStoryboard;
        private readonly Storyboard _logedInSuccesFadeOutStoryboard;
        private readonly Storyboard _createAccountSuccesStoryboard;
        private readonly Storyboard _forgotPasswordSuccesStoryboard;

        /// <summary>
        /// Read by the spinner timeout handler, GetUserInfoStatusResponse and
        /// ShowSubscriptionStatusPage to decide which flow a timeout or reply belongs to.
        /// </summary>
        LoginPageState _loginPageState;
        /// <summary>
        /// Both providers are created with the control and live as long as it does, with their
        /// events hooked in the constructor.
        /// </summary>
        private readonly GoogleLogin _googleLogin = new GoogleLogin();
        private readonly FacebookLogin _facebookLogin = new FacebookLogin();

        bool _userEmailSubscriptionStatusUnknown;

        /// <summary>
        /// Both stay null until the first ShowLoginScreen call creates them.
        /// </summary>
        WebBrowserOverlay _webBrowserOverlay;
        WebBrowser _webBrowser;
    }
}
