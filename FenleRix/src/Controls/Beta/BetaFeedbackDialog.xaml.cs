/*
 * Overlay control for beta feedback that shows and hides a "more" layer with a shade, and chains
 * storyboards from registration to an All Done view. The ICoreUI constructor looks up four
 * storyboards in MoreGrid's resources, and Open, Close and TransitionToAllDone start them, each
 * falling back or doing nothing when one was not found. On load it makes sure the core object has
 * a Beta instance built from the global beta ID.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Threading;


namespace FenleRix.Controls.Beta
{
    public partial class BetaFeedbackDialog : UserControl, INotifyPropertyChanged
    {
        private const uint c_dicoveryTimeout = 15;
        private static AutoResetEvent s_event = new AutoResetEvent(false);

        public event PropertyChangedEventHandler PropertyChanged;

        Storyboard _moreTransitionIn;
        Storyboard _moreTransitionOut;
        Storyboard _registrationTransitionOut;
        Storyboard _allDoneTransitionIn;

        public static readonly DependencyProperty CoreUIProperty =
            DependencyProperty.Register("CoreUI", typeof(FenleRix.Util.ICoreUI), typeof(BetaFeedbackDialog), new PropertyMetadata(null));

        public FenleRix.Util.ICoreUI CoreUI
        {
            get { return (FenleRix.Util.ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); }
        }

        #region Constructor

        public BetaFeedbackDialog()
        {
            // Set before InitializeComponent so bindings created while the XAML loads already
            // resolve against this control.
            this.DataContext = this;
            this.InitializeComponent();
        }

        /// <summary>
        /// Only this constructor loads the storyboards; with the parameterless one all four stay
        /// null and the methods use their fallbacks.
        /// </summary>
        public BetaFeedbackDialog(FenleRix.Util.ICoreUI dev)
        {
            this.DataContext = this;
            this.CoreUI = dev;

            InitializeComponent();

            // TryFindResource returns null instead of throwing when a key is absent, which is why
            // every storyboard is null-checked before use.
            _moreTransitionIn = MoreGrid.TryFindResource("HostTransitionInStoryboard") as Storyboard;
            _moreTransitionOut = MoreGrid.TryFindResource("HostTransitionOutStoryboard") as Storyboard;
            _registrationTransitionOut = MoreGrid.TryFindResource("RegistrationTransitionOutStoryboard") as Storyboard;
            _allDoneTransitionIn = MoreGrid.TryFindResource("AllDoneTransitionInStoryboard") as Storyboard;
        }

        #endregion

        #region Functions
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // Right edges line up and the popup's bottom sits 6 px above the target: a 200x100
            // popup on a 50x30 target gets offset (-150, -106).
            CustomPopupPlacement ttplace1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, (-6 - popupSize.Height)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { ttplace1 };
        }

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Same right-edge alignment but 6 px below the target, giving (-150, 36) for the same
            // sizes.
            CustomPopupPlacement ttplace1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { ttplace1 };
        }

        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Left edge 2 px left of the target's, top 2 px below its bottom, e.g. (-2, 32) for a
            // 30 px high target.
            CustomPopupPlacement ttplace1 = new CustomPopupPlacement(new Point(0 - 2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { ttplace1 };
        }

        private void TransitionOut_Completed(object sender, EventArgs e)
        {
            MoreShade.Visibility = Visibility.Collapsed;
            MoreLayer.Visibility = Visibility.Collapsed;
        }

        private void AllDoneTransitionIn_Completed(object sender, EventArgs e)
        {
        }

        private void RegistrationTransitionOutStoryboard_Completed(object sender, EventArgs e)
        {
            // start transitioning in the All Done grid
            if (_allDoneTransitionIn != null)
            {
                _allDoneTransitionIn.Begin();
            }

        }

        public void TransitionToAllDone()
        {
            // start transitioning out the registration grid
            if (_registrationTransitionOut != null)
            {
                _registrationTransitionOut.Begin();
            }
        }

        public void Open()
        {
            if (_moreTransitionIn != null)
            {
                _moreTransitionIn.Begin();
            }
            // Without a storyboard the layer simply appears.
            MoreShade.Visibility = Visibility.Visible;
            MoreLayer.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            if (_moreTransitionOut != null)
            {
                _moreTransitionOut.Begin();
            }
            else
            {
                TransitionOut_Completed(this, EventArgs.Empty);
            }
        }

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed on another thread between the check and the
            // call from causing a NullReferenceException.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void BetaFeedbackDialogActual_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception, such as a null CoreUI or a BetaID that Convert.ToInt32 cannot parse,
            // is caught and Beta is left unchanged.
            try
            {
                if (CoreUI.Actual.Beta == null)
                {
                    CoreUI.Actual.Beta = new BetaRegistrationCore.Beta(
                        Convert.ToInt32(CoreUI.Actual.GlobalBetaSettings.BetaID));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
