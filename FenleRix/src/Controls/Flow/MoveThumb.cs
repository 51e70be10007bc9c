using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FenleRix.Models;

namespace FenleRix.Controls.Flow
{
    /// <summary>
    /// A Thumb that moves a screen item by rewriting ScreenMargin. ScreenPresenter must be set
    /// before a drag starts. A finished drag moves the item's host (its DataContext) by as much.
    /// </summary>
    public class MoveThumb : Thumb
    {
        private Thickness _dragStartMargin;

        #region Dependency Properties
        public static readonly DependencyProperty ScreenPresenterProperty =
            DependencyProperty.Register("ScreenPresenter",
            typeof(System.Windows.Controls.ListBoxItem),
            typeof(MoveThumb));

        public System.Windows.Controls.ListBoxItem ScreenPresenter
        {
            get { return (System.Windows.Controls.ListBoxItem)GetValue(ScreenPresenterProperty); }
            set { SetValue(ScreenPresenterProperty, value); }
        }

        public static readonly DependencyProperty ScreenMarginProperty =
            DependencyProperty.Register("ScreenMargin",
            typeof(Thickness),
            typeof(MoveThumb));

        public Thickness ScreenMargin
        {
            get { return (Thickness)GetValue(ScreenMarginProperty); }
            set { SetValue(ScreenMarginProperty, value); }
        }

        public static readonly DependencyProperty IsMovingProperty =
            DependencyProperty.Register("IsMoving",
            typeof(bool),
            typeof(MoveThumb),
            new PropertyMetadata(false));

        public bool IsMoving
        {
            get { return (bool)GetValue(IsMovingProperty); }
            set { SetValue(IsMovingProperty, value); }
        }
        #endregion

        public MoveThumb()
        {
            DragStarted += MoveThumb_DragStarted;
            DragDelta += MoveThumb_DragDelta;
            DragCompleted += MoveThumb_DragCompleted;
        }

        private void MoveThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            ScreenPresenter.IsSelected = true;
            _dragStartMargin = ScreenMargin;
        }
        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsMoving = false;

            // Nothing places the tiles from the host's coordinates, so the host's top-left moves by
            // the tile's own movement, one to one; the page's save (Thumb.DragCompleted on the
            // tile) then finds the host changed and sends it.
            CustomHostInfoObject host = DataContext as CustomHostInfoObject;
            if (host != null)
            {
                host.TopleftCoordinateX = (uint)Math.Max(0, host.TopleftCoordinateX + ScreenMargin.Left - _dragStartMargin.Left);
                host.TopleftCoordinateY = (uint)Math.Max(0, host.TopleftCoordinateY + ScreenMargin.Top - _dragStartMargin.Top);
            }
        }

        void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (ScreenPresenter == null)
            {
                return;
            }

            // Set only once a delta arrives, so a click without movement never marks the item as
            // moving; DragCompleted clears it.
            IsMoving = true;

            // Move the Thumb to the mouse position during the drag operation
            double yadjust = ScreenMargin.Top + e.VerticalChange;
            double xadjust = ScreenMargin.Left + e.HorizontalChange;

            // Right and Bottom are reset to 0; Left and Top carry the position. Margin (10,20)
            // with change (+5,-3) becomes (15,17).
            ScreenMargin = new Thickness(xadjust, yadjust, 0, 0);
        }
    }
}
