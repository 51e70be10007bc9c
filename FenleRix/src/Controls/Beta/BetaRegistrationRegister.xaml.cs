/*
 * A WPF sign-up page for a beta program. It checks the email and name against regexes, and the
 * results in EmailOkay and NameOkay tint the text boxes. When the email box loses focus, a
 * BackgroundWorker runs GetTester to see whether the address is already known. Submit builds a
 * TesterRoot and calls ApplyTester. If the lookup is still running, Submit waits, and the worker's
 * completion handler resumes the submission. The flags _waitingForEmailVerification,
 * _networkErrorOccurred and _networkErrorCount carry that handoff and are reset when a lookup
 * cycle ends. The NDA link loads a localized RTF file, falling back through several culture
 * folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BetaRegistrationCore;
using FenleRix.Util;
using Calbelia;
using LanbeTro;
using FenleRix.Models;
using System.IO;

namespace FenleRix.Controls.Beta
{
    /// <summary>
    /// Control for the Beta Registration sign-up (Register) page.
    /// </summary>
    public partial class BetaRegistrationRegister : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Most handlers dereference CoreUI.Actual, so this must be set before the user can
        /// interact with the control.
        /// </summary>
        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register("CoreUI", typeof(ICoreUI), typeof(BetaRegistrationRegister));
        public ICoreUI CoreUI
        {
            get { return (ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); }
        }
        /// <summary>
        /// -1 means never checked, 1 means the format matched, and 0 means a mismatch or an address
        /// already known. Only values above 0 count as good, and the box is tinted only after the
        /// first change away from -1.
        /// </summary>
        public static readonly DependencyProperty EmailOkayProperty =
            DependencyProperty.Register("EmailOkay", typeof(int), typeof(BetaRegistrationRegister), new UIPropertyMetadata(-1));
        public int EmailOkay
        {
            get { return (int)GetValue(EmailOkayProperty); }
            set { SetValue(EmailOkayProperty, value); }
        }

        public static readonly DependencyProperty NameOkayProperty =
            DependencyProperty.Register("NameOkay", typeof(int), typeof(BetaRegistrationRegister), new UIPropertyMetadata(-1));
        public int NameOkay
        {
            get { return (int)GetValue(NameOkayProperty); }
            set { SetValue(NameOkayProperty, value); }
        }
        #endregion

        /// <summary>
        /// These are compared against DeviceId formatted with "X2", which is uppercase hex, so
        /// entries must be uppercase hex strings.
        /// </summary>
        private List<string> _flowDeviceIDs = new List<string> { "6B012", "6B013", "6B017", "6B018" };

        // This validates emails with a 'name followed by at least one domain after an @ symbol' pattern.
        private System.Text.RegularExpressions.Regex _EmailReg = new System.Text.RegularExpressions.Regex("^\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$");

        // This validates that the name does not have numbers.
        private System.Text.RegularExpressions.Regex _NameReg = new System.Text.RegularExpressions.Regex("^[^0-9]+$");

        /// <summary>
        /// One worker serves both focus-driven lookups and submissions, so every start is guarded
        /// by IsBusy. The worker is no longer busy inside its completed handler, which lets that
        /// handler restart it or call DoSubmission.
        /// </summary>
        private BackgroundWorker BackgroundWorker;
        private bool _networkErrorOccurred = false;
        private int _networkErrorCount = 0;
        /// <summary>
        /// Overwritten from the Tag of the checked radio button. Loading checks the default button,
        /// which sets this value.
        /// </summary>
        private int _numComputers = 1;
        /// <summary>
        /// True only while a submission is parked behind a running lookup. It tells the completion
        /// handler to resume DoSubmission.
        /// </summary>
        private bool _waitingForEmailVerification = false;
        // ExistingEmail is the list of emails that have already tried to register
        private List<string> ExistingEmail = new List<string>();

        private SolidColorBrush _badBrush;
        private SolidColorBrush _goodBrush;

        /// <summary>
        /// TryFindResource yields null for a missing key, which is why every Begin call on these is
        /// null-checked.
        /// </summary>
        private Storyboard _NDAIn, _NDAOut, _ShowSpinner, _HideSpinner;

        private CultureObject co = null;

        public BetaRegistrationRegister()
        {
            InitializeComponent();

            BackgroundWorker = new BackgroundWorker();
            BackgroundWorker.WorkerSupportsCancellation = true;
            BackgroundWorker.WorkerReportsProgress = false;
            BackgroundWorker.DoWork += BackgroundWorker_DoWork;
            BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            _badBrush = new SolidColorBrush(Colors.Red);
            _badBrush.Opacity = 0.25;
            _goodBrush = new SolidColorBrush(Colors.Green);
            _goodBrush.Opacity = 0.25;

            _NDAIn = LandingContainerGrid.TryFindResource("NDAInStoryboard") as Storyboard;
            _NDAOut = LandingContainerGrid.TryFindResource("NDAOutStoryboard") as Storyboard;
            _ShowSpinner = LandingContainerGrid.TryFindResource("ShowSpinner") as Storyboard;
            _HideSpinner = LandingContainerGrid.TryFindResource("HideSpinner") as Storyboard;

            // Change notification is attached through property descriptors rather than metadata
            // callbacks. Each change recolors its text box.
            DependencyPropertyDescriptor emailDp = DependencyPropertyDescriptor.FromProperty(EmailOkayProperty, typeof(BetaRegistrationRegister));
            emailDp.AddValueChanged(this, delegate
            {
                EmailOkayPropertyChanged();
            });

            DependencyPropertyDescriptor nameDp = DependencyPropertyDescriptor.FromProperty(NameOkayProperty, typeof(BetaRegistrationRegister));
            nameDp.AddValueChanged(this, delegate
            {
                NameOkayPropertyChanged();
            });
        }

        private void EmailOkayPropertyChanged()
        {
            tb_Email.Background = (EmailOkay > 0) ? _goodBrush : _badBrush;
        }

        private void NameOkayPropertyChanged()
        {
            tb_Name.Background = (NameOkay > 0) ? _goodBrush : _badBrush;
        }
        
        #region Click Handlers

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            _waitingForEmailVerification = false;
            // The spinner stays visible until DoSubmission or the lookup completion handler hides
            // it.
            if (_ShowSpinner != null) _ShowSpinner.Begin();
            tb_Notification.Visibility = Visibility.Hidden;
            tb_AddCode.Visibility = Visibility.Hidden;
            DoSubmission();
        }

        private void EnterCode_Click(object sender, MouseButtonEventArgs e)
        {
            CoreUI.Actual.GlobalBetaSettings.BetaEmail = tb_Email.TextBoxText;
            CoreUI.Actual.GlobalBetaSettings.BetaName = CoreUI.Actual.Beta.TesterRoot.tester.profile.first_name;
            Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this).NavigateToEnterCode();
        }

        private void NDA_Click(object sender, MouseButtonEventArgs e)
        {
            // co doubles as the loaded-once marker, so the NDA text is read only on the first
            // click.
            if (co == null)
            {
                int userGeoId = RegionHelper.GetUserGeoId();
                co = CultureHelper.Instance.CultureObject;
                var rtfDirectory = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CurrentAppLocation);
                var rtfFilename = "NDA";
                List<string> rtfPaths = new List<string>();
                // Candidates are tried in order: the language with -JP (Japan geo ID only), the
                // full culture name, the bare language code, then en. A Japan user gets four
                // candidates, and everyone else gets three.
                if (GEOID.GEO_ID_JAPAN == userGeoId)
                {
                    // Japan region: try the language with the -JP suffix first
                    rtfPaths.Add($"{rtfDirectory}\\BetaRegistrationResources\\{co.LanguageCode}-JP\\{rtfFilename}.rtf");

                }
                rtfPaths.Add($"{rtfDirectory}\\BetaRegistrationResources\\{co.FullNameCode}\\{rtfFilename}.rtf");
                rtfPaths.Add($"{rtfDirectory}\\BetaRegistrationResources\\{co.LanguageCode}\\{rtfFilename}.rtf");
                rtfPaths.Add($"{rtfDirectory}\\BetaRegistrationResources\\{"en"}\\{rtfFilename}.rtf");
                if (rtfPaths.Count > 0)
                {
                    foreach (var path in rtfPaths)
                    {
                        if (File.Exists(path))
                        {
                            // Only the first existing file is loaded, then the loop stops.
                            var ms = new MemoryStream(File.ReadAllBytes(path));
                            rtb_NDA.Selection.Load(ms, DataFormats.Rtf);
                            break;
                        }
                    }
                }
                // Still empty means no candidate existed or the file held nothing, so a localized
                // error text is shown instead.
                if (rtb_NDA.Selection.IsEmpty)
                {
                    rtb_NDA.Selection.Text = CoreUI.Actual.TryFindResource("Beta:NDAError") as string;
                }
            }
            if (_NDAIn != null) _NDAIn.Begin();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this).Close(true, false);
            if (_HideSpinner != null) _HideSpinner.Begin();
        }
        #endregion

        #region Value Handlers

        private void Radio_Button_Checked(object sender, RoutedEventArgs e)
        {
            var rb = (RadioButton)sender;
            // The Tag must convert to an integer, or Convert.ToInt32 throws.
            _numComputers = Convert.ToInt32(rb.Tag);
        }

        private void tb_Email_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Convert.ToInt32 turns the match result into 1 or 0, so any edit replaces the initial
            // -1.
            EmailOkay = Convert.ToInt32(_EmailReg.Match(tb_Email.TextBoxText).Success);
        }

        private void tb_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            NameOkay = Convert.ToInt32(_NameReg.Match(tb_Name.TextBoxText).Success);
        }

        private void tb_Email_LostFocus(object sender, RoutedEventArgs e)
        {
            // If email is in ExistingEmail this means that email has already tried to register
            if (ExistingEmail.Contains(tb_Email.TextBoxText.ToLower()))
            {
                // EmailExists sets EmailOkay to 0, so the check below skips a second server lookup
                // for an address already known.
                EmailExists(tb_Email.TextBoxText);
            }
            if (EmailOkay > 0 && !BackgroundWorker.IsBusy)
            {
                // A new lookup starts only for a well-formed address when none is running.
                // Otherwise this focus change starts nothing.
                BackgroundWorker.RunWorkerAsync(new WorkerArgs(CoreUI.Actual.Beta, tb_Email.TextBoxText));
            }
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                defaultRadioButton.IsChecked = true;
                // The Beta object is created from the configured ID only if none exists yet. Any
                // exception here is caught and ignored.
                if (CoreUI.Actual.Beta == null)
                {
                    CoreUI.Actual.Beta = new BetaRegistrationCore.Beta(Convert.ToInt32(CoreUI.Actual.GlobalBetaSettings.BetaID));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Click handlers

        private void NDA_OK_Click(object sender, RoutedEventArgs e)
        {
            if (_NDAOut != null) _NDAOut.Begin();
        }
        #endregion

        /// <summary>
        /// Two callers reach this: Submit_Click, and the completion handler once an email is
        /// confirmed new. If a lookup is running, the method records that a submission is waiting
        /// and returns, and bw_RunWorkerCompleted calls it again when the lookup reports code 2.
        /// </summary>
        private void DoSubmission()
        {
            if (BackgroundWorker.IsBusy)
            {
                _waitingForEmailVerification = true;
                return;
            }

            tb_Notification.Visibility = Visibility.Collapsed;
            GetDeviceList();
            CoreUI.Actual.GlobalBetaSettings.BetaEmail = tb_Email.TextBoxText;
            CoreUI.Actual.GlobalBetaSettings.BetaName = tb_Name.TextBoxText;
            CoreUI.Actual.Beta.TesterRoot = new TesterRoot(tb_Email.TextBoxText, tb_Name.TextBoxText, _numComputers, GetDeviceList());
            // With either flag set, the email is looked up again instead of applying, and the
            // completion handler takes over.
            if (_networkErrorOccurred || _waitingForEmailVerification)
            {
                BackgroundWorker.RunWorkerAsync(new WorkerArgs(CoreUI.Actual.Beta, tb_Email.TextBoxText));
                return;
            }
            else
            {
                // In the result, 0 means success and closes the flow. 1 means a network error, and
                // 2310 means the email already exists, which also reveals the add-code link. 2301
                // and all other codes show the generic error.
                uint result = CoreUI.Actual.Beta.ApplyTester();
                if (result == 0)
                {
                    Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this).TransitionToAllDone();
                }
                else
                {
                    switch (result)
                    {
                        case 1:
                            tb_Notification.Text = TryFindResource("Beta:NetworkError").ToString();
                            break;
                        case 2301:
                            tb_Notification.Text = TryFindResource("Beta:Error").ToString();
                            break;
                        case 2310:
                            tb_AddCode.Visibility = Visibility.Visible;
                            tb_Notification.Text = TryFindResource("Beta:EmailExists").ToString();
                            break;
                        default:
                            tb_Notification.Text = TryFindResource("Beta:Error").ToString();
                            break;
                    }
                    tb_Notification.Visibility = Visibility.Visible;
                }
            }
            if (_HideSpinner != null) _HideSpinner.Begin();
        }

        /// <summary>
        /// Keeps only active devices whose hex ID is in _flowDeviceIDs and joins them with ", ".
        /// For example, devices 6B012 and 6B018 give "6B012, 6B018". No match gives an empty
        /// string, and a repeated ID appears twice.
        /// </summary>
        private string GetDeviceList()
        {
            string id = "";
            string deviceList = "";
            List<SharedDeviceStatus> mainWindowActual = CoreUI.Actual.MainWindowActual.GetActiveDeviceList();
            foreach (SharedDeviceStatus d in mainWindowActual)
            {
                id = d.DeviceId.ToString("X2");
                if (_flowDeviceIDs.Contains(id))
                {
                    // After the first ID the string is already five characters, so every later ID
                    // gets a separator.
                    if (deviceList.Length > 1)
                    {
                        deviceList += ", ";
                    }
                    deviceList += id;
                }
            }
            return deviceList;
        }

        /// <summary>
        /// Records the address lowercased for tb_Email_LostFocus, shows the exists message with the
        /// add-code link, and sets EmailOkay to 0, which tints the box red.
        /// </summary>
        private void EmailExists(string email)
        {
            tb_AddCode.Visibility = Visibility.Visible;
            tb_Notification.Text = TryFindResource("Beta:EmailExists").ToString();
            ExistingEmail.Add(email.ToString().ToLower());
            tb_Notification.Visibility = Visibility.Visible;
            EmailOkay = 0;
        }

        /// <summary>
        /// Runs on a worker thread and only calls GetTester. Its tuple's first item is the status
        /// code read by bw_RunWorkerCompleted.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WorkerArgs workerArgs = e.Argument as WorkerArgs;
            Tuple<uint, APITesterResponse> result = workerArgs.Beta.GetTester(workerArgs.Email);
            e.Result = result;
        }

        /// <summary>
        /// Status 2 means the address is unknown, 0 means it is registered, and 1 means a network
        /// failure. Every path except a retry falls through to the reset at the end.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Tuple<uint, APITesterResponse> result = e.Result as Tuple<uint, APITesterResponse>;
            if (result.Item1 == 2)
            {
                // Hidden before a resumed DoSubmission, so a failure that it shows stays visible.
                tb_AddCode.Visibility = Visibility.Hidden;
                tb_Notification.Visibility = Visibility.Hidden;
                if (_waitingForEmailVerification || _networkErrorOccurred)
                {
                    EmailOkay = 1;
                    _waitingForEmailVerification = false;
                    _networkErrorOccurred = false;
                    DoSubmission();
                }
            }
            else if (result.Item1 == 0)
            {
                EmailExists(result.Item2.email);
                // A TesterRoot already built by a submission is kept. One is built from the
                // response only when none exists.
                if (CoreUI.Actual.Beta.TesterRoot == null)
                {
                    CoreUI.Actual.Beta.TesterRoot = new TesterRoot(result.Item2);
                }
            }
            else if (result.Item1 == 1)
            {
                _networkErrorOccurred = true;
                // The counter runs 0, 1, 2 through three retries, so the fourth consecutive
                // failure lands in the else branch. Each retry reads the current email text.
                if (_networkErrorCount < 3)
                {
                    BackgroundWorker.RunWorkerAsync(new WorkerArgs(CoreUI.Actual.Beta, tb_Email.TextBoxText));
                    _networkErrorCount++;
                    // Returning here keeps the spinner and the flags for the pending retry.
                    return;
                }
                else
                {
                    // The network error message is shown only when a submission was waiting. A
                    // lookup started by a focus change fails without a message.
                    if (_waitingForEmailVerification)
                    {
                        tb_Notification.Text = TryFindResource("Beta:NetworkError").ToString();
                        tb_Notification.Visibility = Visibility.Visible;
                        _networkErrorOccurred = false;
                    }
                    _networkErrorCount = 0;
                }
            }

            // Ends the lookup cycle by hiding the spinner and clearing all three flags so that the
            // next lookup starts fresh.
            if (_HideSpinner != null) _HideSpinner.Begin();
            _networkErrorOccurred = false;
            _networkErrorCount = 0;
            _waitingForEmailVerification = false;
        }
    }
}
