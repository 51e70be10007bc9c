using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FenleRix.Controls.Flow
{
    /// <summary>
    /// A Thumb that moves a screen item by rewriting ScreenMargin. ScreenPresenter must be set
    /// before a drag starts.
    /// </summary>
    public class MoveThumb : Thumb
    {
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
        }
        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsMoving = false;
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
