/*
 * Hosts the beta dialog as a shade and a layer that are shown and hidden by storyboards looked up
 * in MoreGrid's resources. Open, OpenTryBeta and OpenEnterCode each start the storyboard for one
 * panel and then call ShowModal, which sets IsControlOpen and makes both layers visible. All three
 * return early while IsControlOpen is set. Closing raises ModalClosing or BetaModalClosed for the
 * host and starts the out storyboard, and TransitionOut_Completed then hides the layers and clears
 * the flag. Child forms find this control as an ancestor and call NavigateToEnterCode,
 * CloseTryBeta or TryBetaClick to move between panels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using FenleRix.Util;
using Microsoft.Win32;

namespace FenleRix.Controls.Beta
{
    /// <summary>
    /// Interaction logic for BetaDialogControl.xaml
    /// </summary>
    public partial class BetaDialogControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Registered under the name CoreUI, so XAML bindings address it by that name while code
        /// uses this field.
        /// </summary>
        public static readonly DependencyProperty CoreWindowProperty =
            DependencyProperty.Register("CoreUI", typeof(ICoreUI), typeof(BetaDialogControl), new PropertyMetadata(null));
        public ICoreUI CoreUI
        {
            get { return (ICoreUI)GetValue(CoreWindowProperty); }
            set { SetValue(CoreWindowProperty, value); }
        }

        #endregion

        #region Members

        public event ModalClosingHandler ModalClosing;
        public event BetaModalCloseHandler BetaModalClosed;
        /// <summary>
        /// Set by ShowModal and cleared by TransitionOut_Completed; within this class it is the
        /// only guard against opening the dialog twice.
        /// </summary>
        public bool IsControlOpen = false;
        /// <summary>
        /// Each storyboard stays null when its resource key is not found, and every use checks for
        /// null, so a missing resource skips only that animation and not the visibility and flag
        /// changes.
        /// </summary>
        Storyboard _moreTransitionIn = null;
        Storyboard _moreTransitionOut = null;
        Storyboard _registrationTransitionOut = null;
        Storyboard _allDoneTransitionIn = null;
        Storyboard _showTryBeta;
        Storyboard _showEnterCode;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for mini designer
        /// </summary>
        public BetaDialogControl()
        {
            // This constructor leaves every storyboard null and CoreUI unset, so the open and
            // close methods only toggle visibility, set flags and raise events.
            this.DataContext = this;
            InitializeComponent();
        }

        public BetaDialogControl(ICoreUI core)
        {
            this.DataContext = this;

            // CoreUI is already set when InitializeComponent runs and the XAML is loaded against
            // this DataContext.
            this.CoreUI = core;
            InitializeComponent();


            // The lookups must follow InitializeComponent, because MoreGrid and its resources
            // exist only after the XAML has been loaded.
            _moreTransitionIn = MoreGrid.TryFindResource("HostTransitionInStoryboard") as Storyboard;
            _moreTransitionOut = MoreGrid.TryFindResource("HostTransitionOutStoryboard") as Storyboard;
            
            _showTryBeta = MoreGrid.TryFindResource("TryBetaTransitionInStoryboard") as Storyboard;

            _registrationTransitionOut = MoreGrid.TryFindResource("RegisterTransitionInStoryboard") as Storyboard;

            _allDoneTransitionIn = MoreGrid.TryFindResource("AllDoneTransitionInStoryboard") as Storyboard;

            _showEnterCode = MoreGrid.TryFindResource("EnterCodeTransitionInStoryboard") as Storyboard;
        }

        #endregion

        #region Popup Placements

        /// <summary>
        /// Popup placement callback that puts the popup above the target, right edges aligned, with
        /// a 6-unit gap. For a 200x100 popup on a 300x40 target the point is (100, -106).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement verticalPlacement = new CustomPopupPlacement(
                new System.Windows.Point(targetSize.Width - popupSize.Width,
                0 - 6.0 - popupSize.Height),
                PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { verticalPlacement };

            return ttplaces;
        }

        /// <summary>
        /// Same right-edge alignment but below the target: a 200x100 popup on a 300x40 target lands
        /// at (100, 46), 6 units under the target's bottom edge.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {

            CustomPopupPlacement verticalPlacement =
                 new CustomPopupPlacement(
                    new System.Windows.Point(targetSize.Width - popupSize.Width, targetSize.Height + 6.0),
                    PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] ttplaces =
                        new CustomPopupPlacement[] { verticalPlacement };

            return ttplaces;
        }

        /// <summary>
        /// Puts the popup 2 units left of the target's left edge and 2 units below it, e.g. (-2,
        /// 42) for a 40-high target, whatever the popup's size.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {

            CustomPopupPlacement verticalPlacement =
                 new CustomPopupPlacement(
                    new System.Windows.Point(0 - 2.0, targetSize.Height + 2.0),
                    PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] ttplaces =
                        new CustomPopupPlacement[] { verticalPlacement };

            return ttplaces;
        }

        #endregion

        #region Animation Events

        /// <summary>
        /// Undoes ShowModal once the closing animation ends. The close methods do not clear the
        /// flag, so the open methods refuse to reopen while the out animation is still running.
        /// </summary>
        private void TransitionOut_Completed(object sender, EventArgs e)
        {
            MoreShade.Visibility = Visibility.Hidden;
            MoreLayer.Visibility = Visibility.Hidden;
            IsControlOpen = false;
        }

        /// <summary>
        /// Changes only what its storyboard animates; visibility and IsControlOpen are left as they
        /// are.
        /// </summary>
        public void TransitionToAllDone()
        {
            if (_allDoneTransitionIn != null)
            {
                _allDoneTransitionIn.Begin();
            }
        }

        #endregion

        #region Click To Launch

        private void ShowModal()
        {
            // The flag is set before the storyboard starts, so a second open call made in the
            // meantime returns early.
            IsControlOpen = true;
            if (_moreTransitionIn != null)
            {
                _moreTransitionIn.Begin();
            }

            MoreShade.Visibility = Visibility.Visible;
            MoreLayer.Visibility = Visibility.Visible;
        }

        public void Open()
        {
            if (IsControlOpen)
            {
                return;
            }

            // The caller's storyboard starts first, so the wanted panel is chosen before ShowModal
            // makes the layers visible.
            if (this._registrationTransitionOut != null)
            {
                this._registrationTransitionOut.Begin();
            }

            ShowModal();
        }

        public void OpenTryBeta()
        {
            if (IsControlOpen)
            {
                return;
            }

            if (this._showTryBeta != null)
            {
                this._showTryBeta.Begin();
            }

            ShowModal();
        }

        public void OpenEnterCode()
        {
            if (IsControlOpen)
            {
                return;
            }

            if (this._showEnterCode != null)
            {
                this._showEnterCode.Begin();
            }

            ShowModal();
        }

        #endregion

        #region Click To Close
        /// <summary>
        /// ModalClosing is raised before the out animation starts, so handlers run while the dialog
        /// is still visible and IsControlOpen is still true. No open-state check is made, so a
        /// repeated call raises the event again.
        /// </summary>
        public void Close(bool wasCanceled, bool isRegistered)
        {
            if (ModalClosing != null)
            {
                ModalClosing(this, new ModalClosingEventArgs(wasCanceled, isRegistered));
            }

            if (_moreTransitionOut != null)
            {
                _moreTransitionOut.Begin();
            }

        }

        /// <summary>
        /// Works like Close, except that the event always reports isRegistered as true.
        /// </summary>
        public void CloseAllDone(bool wasCanceled)
        {
            if (ModalClosing != null)
            {
                ModalClosing(this, new ModalClosingEventArgs(wasCanceled, true));
            }

            if (_moreTransitionOut != null)
            {
                _moreTransitionOut.Begin();
            }
        }

        /// <summary>
        /// Moves a shown dialog to the enter-code panel. Unlike OpenEnterCode, it neither checks
        /// nor changes IsControlOpen and does not touch visibility.
        /// </summary>
        public void NavigateToEnterCode()
        {
            if (this._showEnterCode != null)
            {
                this._showEnterCode.Begin();
            }
        }

        public void CloseTryBeta(bool NavigateToBeta)
        {
            //We should never have this problem but there are times when this event
            //gets fired more than once, preventing it is easier than more analysis.
            if (this.IsControlOpen == false)
            {
                return;
            }

            //Hide the the control
            if (this._moreTransitionOut != null)
            {
                this._moreTransitionOut.Begin();
            }
            
            //Bubble event up to MainWindow control for further handling.
            if (this.BetaModalClosed != null)
            {
                this.BetaModalClosed(this, new BetaModalClosingEventArgs(NavigateToBeta));
            }
        }

        /// <summary>
        /// With register true the dialog stays open and runs the registration storyboard. Otherwise
        /// it closes through CloseTryBeta with NavigateToBeta false, which raises BetaModalClosed
        /// but not ModalClosing.
        /// </summary>
        public void TryBetaClick(bool register)
        {
            if (register)
            {
                if (_registrationTransitionOut != null)
                {
                    this._registrationTransitionOut.Begin();
                }
            }
            else
            {
                this.CloseTryBeta(false);
            }
        }

        #endregion

    }//End of class
}//End of namespace
