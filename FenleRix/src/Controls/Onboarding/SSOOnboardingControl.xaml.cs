/*
 * A hidden, collapsed overlay control that shows a localized prompt with animated entry and exit,
 * and reports to its subscribers whether the user closed it or chose to log in. It reads its
 * title, description and button text once, in the constructor, from a quoted-string file under the
 * common local application data folder. ShowOnboarding makes the control visible, runs the fade-in
 * and arrow storyboards, and sets IsOnboardingOpen. The close and log-in clicks start the fade-out
 * and raise OnboardingCommand. The fade-out completion handler then stops the arrow, collapses the
 * control and clears the flag. A JavaScript callback class parses JSON messages and passes the
 * lowercased command and its parameters to an OnboardingCtl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.IO;
using LanbeTro;

namespace FenleRix.Controls.Onboarding
{
    /// <summary>
    /// Code-behind for SSOOnboardingControl.xaml
    /// </summary>
    public partial class SSOOnboardingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled from resources in the constructor and possibly null if a key is missing or is not
        /// a Storyboard, which is why every use checks for null first.
        /// </summary>
        private readonly Storyboard _onboardingTransitionIn;
        private readonly Storyboard _onboardingTransitionOut;
        private readonly Storyboard _animateArrow;
        #region IsOnboardingOpenProperty
        /// <summary>
        /// Defaults to false; ShowOnboarding sets it true, and only the fade-out completion handler
        /// sets it back, so it stays true while the exit animation is still running.
        /// </summary>
        public static readonly DependencyProperty IsOnboardingOpenProperty =
                    DependencyProperty.Register("IsOnboardingOpen", typeof(bool), typeof(SSOOnboardingControl), new PropertyMetadata(false));
        public bool IsOnboardingOpen
        {
            get { return (bool)GetValue(IsOnboardingOpenProperty); }
            set { SetValue(IsOnboardingOpenProperty, value); }
        }
        #endregion

        /// <summary>
        /// Declared as a plain EventHandler but always raised with OnboardingCommandEventArgs, so
        /// subscribers must cast the arguments to read the command.
        /// </summary>
        public event EventHandler OnboardingCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local so an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region PopupPlacement_Right

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
        {
            // Right-aligns the popup with the target and places it 6 px above; e.g. a 200-wide
            // target and a 150-wide, 40-high popup give (50, -46). The offset argument is ignored.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, -1 * popupSize.Height - 6), PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
        {
            // Same right-edge alignment as above, but the popup starts 6 px below the target's
            // bottom edge.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }

        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
        {
            // Puts the popup 2 px left of the target's left edge and 2 px below its bottom,
            // whatever the popup's size.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(-2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }

        #endregion PopupPlacement_Right

        //--------------------------------------------------------------------------
        // CONSTRUCTOR
        //--------------------------------------------------------------------------
        #region Constructor Region
        /// <summary>
        /// Constructor for the SSOOnboardingControl.
        /// </summary>
        public SSOOnboardingControl()
        {
            GarlanixTracer.TraceInformation("Start");
            // Set before InitializeComponent so XAML bindings resolve against this control's own
            // properties, such as IsOnboardingOpen.
            DataContext = this;
            this.InitializeComponent();

            // pre-emptively, a priori, hide it from human eyes as well:
            OnboardingLayer.Opacity = 0;
            // The control stays collapsed until ShowOnboarding is called.
            this.Visibility = System.Windows.Visibility.Collapsed;

            // TryFindResource returns null rather than throwing when the key is not found.
            _onboardingTransitionIn = OnboardingGrid.TryFindResource("OnboardingTransitionInStoryboard") as Storyboard;
            _onboardingTransitionOut = OnboardingGrid.TryFindResource("OnboardingTransitionOutStoryboard") as Storyboard;
            _animateArrow = OnboardingGrid.TryFindResource("AnimateCloudLink") as Storyboard;

            // Must run after InitializeComponent because it writes to the named text blocks and
            // the button.
            LoadTranslation();
        }

        /// <summary>
        /// Loads the localized title, description and button text.
        /// </summary>
        private void LoadTranslation()
        {
            GarlanixTracer.TraceInformation("Start");
            string sOnboardingModelName = @"\Onboarding\SSO\onboarding";
            // Prefixes the common local application data folder to the relative onboarding path,
            // giving the folder that holds the localization data.
            sOnboardingModelName = string.Format("{0}{1}", Calbelia.SpecialFolder.GetFolderPath(Calbelia.SpecialFolder.SpecialFolderId.CommonLocalApplicationData), sOnboardingModelName);
            string sTranslationPathWildCard = OnboardingCtl.BuildLanguageCultureCode(sOnboardingModelName + @"\localization", false);
            // If no file exists at the built path, the texts defined in XAML stay unchanged.
            if (File.Exists(sTranslationPathWildCard))
            {

                string test = File.ReadAllText(sTranslationPathWildCard);
                // Splitting on double quotes gives seven parts for exactly three quoted values;
                // e.g. "A","B","C" yields empty, A, comma, B, comma, C, empty, so the values sit
                // at odd indices.
                string[] sCulturedTranslatableUiStrings = test.Split(new char[] { '\"' });

                // Any other count, such as a value containing a quote or a missing entry, leaves
                // all three texts at their XAML defaults rather than filling some of them.
                if (sCulturedTranslatableUiStrings.Length == 7)
                {
                    TitleTextBlock.Text = sCulturedTranslatableUiStrings[1];
                    DescriptionTextBlock.Text = sCulturedTranslatableUiStrings[3];
                    LogInButton.Content = sCulturedTranslatableUiStrings[5];
                }
            }
        }

        #endregion Constructor Region

        #region Private event handlers

        /// <summary>
        /// Called when onboarding "fade-out-and-out" animation has completed. 
        /// Turn off the onboarding by hiding it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnboardingTransitionOut_Completed(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            if (_animateArrow != null)
            {
                // release animation for next time
                _animateArrow.Stop(this);
            }

            this.Visibility = Visibility.Collapsed;
            IsOnboardingOpen = false;
        }
        /// <summary>
        /// close the existing onboarding panel gracefully.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnboardingLayerClose_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            if (_onboardingTransitionOut != null)
            {
                _onboardingTransitionOut.Begin(this);
            }

            //This needs to happen after the transition out
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                NotifyListeners(OnboardingCommandEnum.Close);
            }));
        }
        /// <summary>
        /// Hides the panel and tells the listeners to proceed with signing in.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LogInButton_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            if (_onboardingTransitionOut != null)
            {
                _onboardingTransitionOut.Begin(this);
            }

            //This needs to happen after the transition out
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                NotifyListeners(OnboardingCommandEnum.Proceed);
            }));

        }
        #endregion Private event handlers

        //--------------------------------------------------------------------------
        // PUBLIC METHODS
        //--------------------------------------------------------------------------
        #region Public Method Region
        /// <summary>
        /// Raises the OnboardingCommand event with the given command.
        /// </summary>
        private void NotifyListeners(OnboardingCommandEnum onboardingClosingParameter = OnboardingCommandEnum.None)
        {
            GarlanixTracer.TraceInformation(string.Format("[SSO Onboarding] NotifyListeners()"));
            try
            {
                // The null-conditional call skips raising the event when nobody has subscribed.
                // Calling with no argument sends None.
                OnboardingCommand?.Invoke(this, new OnboardingCommandEventArgs(onboardingClosingParameter));
            }
            catch (Exception ex)
            {
                // Any exception thrown by a subscriber is logged and swallowed, so it never
                // escapes the click handlers.
                GarlanixTracer.TraceError(string.Format("[SSO Onboarding] This happens, don't worry about it! The user probably double clicked close! ex:{0}", ex));
            }
        }

        /// <summary>
        /// Shows the onboarding panel and starts its animations.
        /// </summary>
        public void ShowOnboarding()
        {
            GarlanixTracer.TraceInformation("Start");
            this.Visibility = Visibility.Visible;
            if (_onboardingTransitionIn != null)
            {
                // Started without the controllable flag, unlike the arrow animation below, so this
                // storyboard is not stopped explicitly anywhere here.
                _onboardingTransitionIn.Begin(this);
            }
            if (_animateArrow != null)
            {
                // The controllable flag lets OnboardingTransitionOut_Completed stop this animation
                // later.
                _animateArrow.Begin(this, true);
            }
            IsOnboardingOpen = true;
        }
        #endregion Public Method Region
    }

    #region Support classes
    /// <summary>
    /// Derives from RoutedEventArgs but is delivered through a plain EventHandler. CommandParameter
    /// is an empty string when it is not given.
    /// </summary>
    public class OnboardingCommandEventArgs : RoutedEventArgs
    {
        public OnboardingCommandEnum CommandArg { get; set; }
        public string CommandParameter { get; set; }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="commandArg"></param>
        /// <param name="commandParameter"></param>
        public OnboardingCommandEventArgs(OnboardingCommandEnum commandArg, string commandParameter = "")
        {
            this.CommandArg = commandArg;
            this.CommandParameter = commandParameter;
        }
    }

    /// <summary>
    /// Receives messages from javascript and forwards them to the onboarding control.
    /// </summary>
    public class CallbackObjectForJs
    {
        /// <summary>
        /// The control that the javascript commands are reported to.
        /// </summary>
        private OnboardingCtl _reportToControl { get; set; }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="reportToControl"></param>
        public CallbackObjectForJs(OnboardingCtl reportToControl)
        {
            // If this is null, every later sendMessage call throws and logs an error instead of
            // forwarding the command.
            _reportToControl = reportToControl;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cmd"></param>
        public void sendMessage(string cmd)
        {
            try
            {
                // Parse throws on malformed JSON or on input that is not a JSON object; the catch
                // below logs the error and ignores the message.
                Newtonsoft.Json.Linq.JObject sCommandJson = Newtonsoft.Json.Linq.JObject.Parse(cmd);
                if (sCommandJson == null)
                {
                    return;
                }
                if (_reportToControl != null) // this was the only way to dispatch via the subscribed object with out making a polymorphic command interface
                {
                    // Lowercasing lets the command name match regardless of case. A missing
                    // "command" key makes the indexer return null, so ToString throws and the
                    // error is logged. The "parameters" token is passed on as is, and it may be
                    // null.
                    _reportToControl.HandleCommand(sCommandJson["command"].ToString().ToLower(), sCommandJson["parameters"]);
                }
                else
                {
                    throw new Exception("The command dictionary coming from javascript is either missing or not readable.");
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("[Onboarding] onboardingCallackCommand() Error:{0}", ex));
            }
        }
    }

    /// <summary>
    /// Follows the usual set of three exception constructors: none, message only, and message with
    /// an inner exception.
    /// </summary>
    public class OptionsBrowserSecurityException : Exception
    {
        public OptionsBrowserSecurityException() : base() { }
        public OptionsBrowserSecurityException(string message) : base(message) { }
        public OptionsBrowserSecurityException(string message, Exception inner) : base(message, inner) { }
    }
    #endregion Support classes

}
