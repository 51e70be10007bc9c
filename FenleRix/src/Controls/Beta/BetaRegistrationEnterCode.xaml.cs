/*
 * Collects an email address and an access code, checks both as they are typed, and submits the
 * email on a BackgroundWorker to look up the tester. Text changes set EmailOkay and AccessCodeOkay
 * to 1 or 0, and property-change listeners turn those values into white or faint red field
 * backgrounds. When the lookup returns on the UI thread, the completion handler maps status codes
 * to notices. Otherwise it validates the invite code, stores the tester's details, activates the
 * tester and closes the parent BetaDialogControl. The file also declares the event-argument types
 * that the dialog raises.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using FenleRix.Util;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using BetaRegistrationCore;
using Microsoft.Win32;

namespace FenleRix.Controls.Beta
{
    /// <summary>
    /// Interaction logic for BetaRegistrationEnterCode.xaml
    /// </summary>
    public partial class BetaRegistrationEnterCode : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register("CoreUI", typeof(ICoreUI), typeof(BetaRegistrationEnterCode), new PropertyMetadata(null));
        public ICoreUI CoreUI
        {
            get { return (ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); }
        }

        /// <summary>
        /// -1 is the starting value and, like 0, counts as bad. The background changes only when
        /// the value changes, so a field keeps its XAML background until its first edit.
        /// </summary>
        public static readonly DependencyProperty EmailOkayProperty = DependencyProperty.Register("EmailOkay", typeof(int), typeof(BetaRegistrationEnterCode), new PropertyMetadata(-1));
        public int EmailOkay
        {
            get { return (int)GetValue(EmailOkayProperty); }
            set { SetValue(EmailOkayProperty, value); }
        }

        public static readonly DependencyProperty AccessCodeOkayProperty = DependencyProperty.Register("AccessCodeOkay", typeof(int), typeof(BetaRegistrationEnterCode), new PropertyMetadata(-1));
        public int AccessCodeOkay
        {
            get { return (int)GetValue(AccessCodeOkayProperty); }
            set { SetValue(AccessCodeOkayProperty, value); }
        }

        #endregion

        #region Members

        private Regex _EmailReg = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        private SolidColorBrush _goodBrush;
        private SolidColorBrush _badBrush;
        private bool _submitClicked = false;
        private BackgroundWorker BackgroundWorker;
        private Storyboard _ShowSpinner;

        private Storyboard _HideSpinner;

        #endregion

        #region Constructors

        public BetaRegistrationEnterCode()
        {
            InitializeComponent();

            // Red at 25% opacity marks a rejected field; the good brush is the shared white brush.
            _badBrush = new SolidColorBrush(Colors.Red);
            _badBrush.Opacity = 0.25;
            _goodBrush = Brushes.White;

            BackgroundWorker = new BackgroundWorker();
            // There is no cancellation or progress, so a lookup always runs to completion.
            // Submit_Click relies on IsBusy to refuse a second lookup while one is running.
            BackgroundWorker.WorkerSupportsCancellation = false;
            BackgroundWorker.WorkerReportsProgress = false;
            BackgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted); 

            _ShowSpinner = LandingContainerGrid.TryFindResource("ShowSpinner") as Storyboard;
            _HideSpinner = LandingContainerGrid.TryFindResource("HideSpinner") as Storyboard;

            // These listeners fire on every value change of the two flags, including the changes
            // caused when SetNotificationString empties the fields.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(BetaRegistrationEnterCode.EmailOkayProperty, typeof(BetaRegistrationEnterCode));
            dpd.AddValueChanged(this, (sender, args) =>
            {
                EmailOkayPropertyChanged();
            });

            DependencyPropertyDescriptor dpd2 = DependencyPropertyDescriptor.FromProperty(BetaRegistrationEnterCode.AccessCodeOkayProperty, typeof(BetaRegistrationEnterCode));
            dpd2.AddValueChanged(this, (sender, args) =>
            {
                AccessCodeOkayPropertyChanged();
            });
        }

        #endregion

        #region EventHandlers

        private void EmailOkayPropertyChanged()
        {
            tb_Email.Background = EmailOkay > 0 ? _goodBrush : _badBrush;
        }

        private void AccessCodeOkayPropertyChanged()
        {
            tb_EnterCode.Background = AccessCodeOkay > 0 ? _goodBrush : _badBrush;
        }

        #endregion

        #region Event Delegates

        /// <summary>
        /// The spinner starts before the worker does. WorkerArgs captures the Beta object and the
        /// lower-cased email at click time, so later edits to the field do not affect the running
        /// lookup. The access code is not sent here; it is read again when the result arrives.
        /// </summary>
        private void Submit_Click(object sender, EventArgs e)
        {
            if (this.BackgroundWorker.IsBusy)
            {
                return;
            }

            //Show spinner
            if (_ShowSpinner != null)
            {
                _ShowSpinner.Begin();    
            }


            //Submit to backend
            this.BackgroundWorker.RunWorkerAsync(new WorkerArgs(this.CoreUI.Actual.Beta, this.tb_Email.TextBoxText.ToLower()));
        }

        /// <summary>
        /// Closes the parent as canceled and not registered, which raises its ModalClosing event.
        /// The spinner is hidden only if it is visible and its storyboard exists.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            BetaDialogControl parentControl = Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this) as BetaDialogControl;
            parentControl.Close(true, false);

            if(this.Spinner.Visibility == System.Windows.Visibility.Visible && _HideSpinner!=null)
            {
                _HideSpinner.Begin();
            }
        }

        /// <summary>
        /// Match success converts to 1 or 0, so EmailOkay leaves -1 on the first edit and the
        /// listener recolors the field.
        /// </summary>
        private void tb_Email_TextChanged(object sender, TextChangedEventArgs e)
        {
            EmailOkay = Convert.ToInt32(_EmailReg.Match(tb_Email.TextBoxText).Success);            
        }

        private void tb_EnterCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Gives 1 for text with a non-blank character and 0 for empty or blank text.
            AccessCodeOkay = Convert.ToInt32(!string.IsNullOrEmpty(tb_EnterCode.TextBoxText) && !string.IsNullOrWhiteSpace(tb_EnterCode.TextBoxText));
        }

        #endregion

        #region Async Calls

        /// <summary>
        /// Runs on the worker thread and touches no controls. The tuple pairs a status code with
        /// the tester response, and any exception thrown here surfaces in bw_RunWorkerCompleted.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WorkerArgs args = e.Argument as WorkerArgs;
            Tuple<uint, APITesterResponse> result = args.Beta.GetTester(args.Email.ToLower());
            e.Result = result;
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Tuple<uint, APITesterResponse> response = null;

            try
            {
                // Reading e.Result throws when DoWork threw, and that is what sends a failed
                // lookup into this catch.
                response = e.Result as Tuple<uint, APITesterResponse>;
            }
            catch (Exception)
            {
                //Server reponse is messed up or something bad happened.
                this.SetNotificationString(TryFindResource("Beta:Error") as string);

                if (_HideSpinner != null)
                {
                    _HideSpinner.Begin(); 
                }

                // Returns early because the spinner is already hidden and there is no usable
                // response.
                return;
            }

            //First handle networked connection errors
            if (response.Item1 == 1)
            {
                this.SetNotificationString(TryFindResource("Beta:NetworkError") as string);
            }
            //The server is telling you you sucked.
            else if (response.Item1 == 2301)
            {
                this.SetNotificationString(TryFindResource("Beta:ImproperEntry") as string);
            }
            else
            {
                try
                {
                    // The cached TesterRoot is replaced only when there is none or its email
                    // differs from the response, so repeated submits for the same address keep the
                    // existing object.
                    if (CoreUI.Actual.Beta.TesterRoot == null || CoreUI.Actual.Beta.TesterRoot.tester.email != response.Item2.email)
                    {
                        CoreUI.Actual.Beta.TesterRoot = new TesterRoot(response.Item2);
                    }

                    // The typed code is read now, after the lookup, and checked together with the
                    // lower-cased email.
                    if (CoreUI.Actual.Beta.ValidateInviteCode(this.tb_EnterCode.TextBoxText, this.tb_Email.TextBoxText.ToLower()))
                    {
                        CoreUI.Actual.UpdateBetaOption("email", CoreUI.Actual.Beta.TesterRoot.tester.email);
                        CoreUI.Actual.UpdateBetaOption("name", CoreUI.Actual.Beta.TesterRoot.tester.profile.first_name);

                        // The branches below treat 0 as success, 1 as a network failure and any
                        // other value as a general error.
                        uint result = CoreUI.Actual.Beta.ActivateTester();
                        if (result == 0)
                        {
                            BetaDialogControl parentControl = Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this) as BetaDialogControl;
                            // The parent closes with NavigateToBeta true before the registered
                            // flag and option are stored, so BetaModalClosed handlers run before
                            // either is set.
                            parentControl.CloseTryBeta(true);

                            CoreUI.Actual.GlobalBetaSettings.IsBetaRegistered = true; 
                            CoreUI.Actual.UpdateBetaOption("registered", "1");

                            //Remove key to delay showing beta prompt a month in the future.
                            try
                            {
                                // The key is opened writable. A missing key or value is skipped,
                                // and any registry failure is swallowed, so the registration still
                                // counts as done.
                                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Calbelia\FenleRix\BetaRegistration", true))
                                {
                                    if (key != null)
                                    {
                                        if (key.GetValue("BootNotification") != null)
                                        {
                                            key.DeleteValue("BootNotification");
                                        }
                                    }

                                }//End of registry key
                            }
                            catch (Exception)
                            {
                                //Cant do much here except wait for something to change
                            }
                        }
                        //Kind of sucks but here....
                        else if (result == 1)
                        {
                            this.SetNotificationString(TryFindResource("Beta:NetworkError") as string);
                        }
                        else
                        {
                            this.SetNotificationString(TryFindResource("Beta:Error") as string);
                        }
                    }//end if ValidateInviteCode
                    else
                    {
                        this.SetNotificationString(TryFindResource("Beta:ImproperEntry") as string);
                    }
                }
                catch (Exception ex)
                {
                    Exception exception = ex.InnerException;

                    //This is bad and also shouldn't happen, a valid email address
                    //should always be going in here.
                    this.SetNotificationString(TryFindResource("Beta:Error") as string);
                }
            }

            // Every path that reaches this point hides the spinner. Success sets no notice, so the
            // fields keep their text.
            if (_HideSpinner != null)
            {
                _HideSpinner.Begin();
            }
        }

        #endregion

        #region Inline Notifications

        /// <summary>
        /// A null or blank string changes nothing; this includes a missing resource key, where the
        /// as-cast yields null. Otherwise both fields are marked bad and emptied. Emptying them
        /// raises TextChanged, which sets both flags to 0 and keeps the red background.
        /// </summary>
        private void SetNotificationString(string notification)
        {
            if (!string.IsNullOrWhiteSpace(notification))
            {
                this.tb_Notification.Text = notification;
                this.tb_Notification.Visibility = Visibility.Visible;
                this.tb_Email.Background = this._badBrush;
                this.tb_EnterCode.Background = this._badBrush;
                tb_Email.TextBoxText = string.Empty;
                tb_EnterCode.TextBoxText = string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Runs when the control is shown and when it is hidden. Setting the text raises
        /// TextChanged, so a prefilled email is validated at once.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Prefill the email address if one has already been stored.
            if (!string.IsNullOrEmpty(this.CoreUI.Actual.GlobalBetaSettings.BetaEmail))
            {
                tb_Email.TextBoxText = this.CoreUI.Actual.GlobalBetaSettings.BetaEmail;
            }
        }
    }

    public class BetaModalClosingEventArgs : EventArgs
    {
        public bool NavigateToBeta { get; set; }
        public bool IsRegistered { get; set; }
        /// <summary>
        /// IsRegistered is not set here and stays false unless a caller assigns it.
        /// </summary>
        public BetaModalClosingEventArgs(bool navigateToBeta)
        {
            this.NavigateToBeta = navigateToBeta;
        }
    }

    public class ModalClosingEventArgs : EventArgs
    {
        public bool WasCanceled { get; set; }
        public bool IsRegistered { get; set; }

        /// <summary>
        /// Cancel_Click passes (true, false), and CloseAllDone always passes true for isRegistered.
        /// </summary>
        public ModalClosingEventArgs(bool wasCanceled, bool isRegistered)
        {
            this.WasCanceled = wasCanceled;
            this.IsRegistered = isRegistered;
        }
    }
}
