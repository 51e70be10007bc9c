/*
 * Shows one of three brushes as a Border's Background, picked by the CurrentState property. Four
 * property-changed callbacks keep Background in step: a change of state copies in that state's
 * brush, and a change to a brush copies it in only when its state is the current one. A brush set
 * for a state that is not current is stored and read later, when that state is chosen. Anything
 * that sets Background directly is overwritten at the next state or brush change.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace FenleRix.Controls
{
    internal class ThreeStateVisual : Border
    {
        #region DependencyProperties

        /// <summary>
        /// The default state is One; WPF runs the change callback only when the value really
        /// changes, so no Background is set from this default until StateOneBrush is given a value
        /// or the state changes.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register("CurrentState", typeof(ThreeStateVisualStates), typeof(ThreeStateVisual), new FrameworkPropertyMetadata(ThreeStateVisualStates.One, FrameworkPropertyMetadataOptions.AffectsRender, OnCurrentStateChanged));
        public static readonly DependencyProperty StateOneBrushProperty = DependencyProperty.Register("StateOneBrush", typeof(Brush), typeof(ThreeStateVisual), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnStateOneBrushChanged));
        public static readonly DependencyProperty StateTwoBrushProperty = DependencyProperty.Register("StateTwoBrush", typeof(Brush), typeof(ThreeStateVisual), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnStateTwoBrushChanged));
        public static readonly DependencyProperty StateThreeBrushProperty = DependencyProperty.Register("StateThreeBrush", typeof(Brush), typeof(ThreeStateVisual), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnStateThreeBrushChanged));

        #endregion

        #region Properties

        /// <summary>
        /// Actual current state of the control.
        /// </summary>
        public ThreeStateVisualStates CurrentState
        {
            get { return (ThreeStateVisualStates)GetValue(ThreeStateVisual.CurrentStateProperty); }
            set { SetValue(ThreeStateVisual.CurrentStateProperty, value); }
        }

        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ThreeStateVisual owner = d as ThreeStateVisual;
            ThreeStateVisualStates state = (ThreeStateVisualStates)e.NewValue;

            // Any state other than One or Two takes StateThreeBrush, so State One picks
            // StateOneBrush, Two picks StateTwoBrush and everything else picks the third brush.
            owner.Background = (state == ThreeStateVisualStates.One)
                                    ? owner.StateOneBrush
                                    : (state == ThreeStateVisualStates.Two)
                                        ? owner.StateTwoBrush
                                        : owner.StateThreeBrush;
        }

        public Brush StateOneBrush
        {
            get { return (Brush)GetValue(ThreeStateVisual.StateOneBrushProperty); }
            set { SetValue(ThreeStateVisual.StateOneBrushProperty, value); }
        }

        private static void OnStateOneBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ThreeStateVisual owner = d as ThreeStateVisual;
            Brush brush = e.NewValue as Brush;

            // Setting StateOneBrush while the control is in state One updates Background at once;
            // in any other state only the stored value changes.
            if (owner.CurrentState == ThreeStateVisualStates.One)
                owner.Background = brush;
        }

        public Brush StateTwoBrush
        {
            get { return (Brush)GetValue(ThreeStateVisual.StateTwoBrushProperty); }
            set { SetValue(ThreeStateVisual.StateTwoBrushProperty, value); }
        }

        private static void OnStateTwoBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ThreeStateVisual owner = d as ThreeStateVisual;
            Brush brush = e.NewValue as Brush;

            if (ThreeStateVisualStates.Two == owner.CurrentState)
                owner.Background = brush;
        }

        public Brush StateThreeBrush
        {
            get { return (Brush)GetValue(ThreeStateVisual.StateThreeBrushProperty); }
            set { SetValue(ThreeStateVisual.StateThreeBrushProperty, value); }
        }

        private static void OnStateThreeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ThreeStateVisual owner = d as ThreeStateVisual;
            Brush brush = e.NewValue as Brush;

            if (ThreeStateVisualStates.Three == owner.CurrentState)
                owner.Background = brush;
        }

        #endregion

        #region Constructors

        public ThreeStateVisual() : base()
        { }

        /// <summary>
        /// Passing One here leaves the value equal to the default, so no callback runs and
        /// Background stays unset until a brush is assigned.
        /// </summary>
        public ThreeStateVisual(ThreeStateVisualStates state)
        {
            CurrentState = state;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calling with the state the control already has returns without setting anything, so
        /// Background is left as it is.
        /// </summary>
        public void ChangeState(ThreeStateVisualStates state)
        {
            if (CurrentState == state)
                return;

            CurrentState = state;
        }

        #endregion


    }
}
