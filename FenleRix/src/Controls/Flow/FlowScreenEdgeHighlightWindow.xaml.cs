/*
 * Draws a strip along one edge of the whole virtual desktop and shows or hides it by animating the
 * Opacity of ColorGrid. Construction sizes the window, builds three storyboards on that one
 * property, sets the grid to zero opacity and shows the window, so it exists but is invisible.
 * ShowEdge raises the window and jumps to a requested opacity, HideEdge drops it to zero at once,
 * and FadeEdge lowers it over three seconds. Each storyboard's Completed handler writes an end
 * value into ColorGrid.Opacity.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace FenleRix.Controls.Flow
{
    /// <summary>
    /// Interaction logic for FlowScreenEdgeHighlightWindow.xaml
    /// </summary>
    public partial class FlowScreenEdgeHighlightWindow : Window
    {
        /// <summary>
        /// Constant variable for store default opacity value.
        /// </summary>
        private const double _defaultOpacity = 0.8;

        /// <summary>
        /// Store Current HidenStory Board.
        /// </summary>
        private Storyboard _hideStoryboard = new Storyboard();

        /// <summary>
        /// Store Current FadeIn Story Board.
        /// </summary>
        private Storyboard _fadeInStoryboard = new Storyboard();
        /// <summary>
        /// Store Current FadeOut Story Board.
        /// </summary>
        private Storyboard _fadeOutStoryboard = new Storyboard();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FlowScreenEdgeHighlightWindow()
        {
            // This constructor skips InitializeGridSize, so the window keeps whatever size and
            // position its XAML gives it.
            InitializeComponent();
            InitializeStoryboard();
            ColorGrid.Opacity = 0;
            this.Show();
        }

        /// <summary>
        /// Constructor for a highlighter on the given screen edge.
        /// </summary>
        /// <param name="edge">screen edge</param>
        /// <param name="size">edge thickness</param>
        public FlowScreenEdgeHighlightWindow(FenleRix.Models.Side edge, int size)
        {
            InitializeComponent();
            // Sizing comes before Show so the window first appears at its edge position.
            InitializeGridSize(edge, size);
            InitializeStoryboard();
            ColorGrid.Opacity = 0;
            this.Show();
        }

        private void InitializeStoryboard()
        {
            // Fade-in copies its own To value on completion, while fade-out and hide share one
            // handler that writes zero.
            _fadeInStoryboard.Completed += new EventHandler(_fadeInStoryboard_Completed);
            _fadeOutStoryboard.Completed += new EventHandler(_currentStoryboard_Completed);
            _hideStoryboard.Completed += new EventHandler(_currentStoryboard_Completed);

            // Zero duration makes fade-in a jump, not a ramp. Its To value starts at 0.8 and is
            // overwritten by ShowEdge before each Begin.
            var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(FlowScreenEdgeHighlightWindow._defaultOpacity, new Duration(new TimeSpan(0, 0, 0)))
            {
                BeginTime = new TimeSpan(0, 0, 0)
            };
            System.Windows.Media.Animation.Storyboard.SetTarget(fadeIn, this.ColorGrid);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(fadeIn, new PropertyPath(System.Windows.Controls.Grid.OpacityProperty));
            _fadeInStoryboard.Children.Add(fadeIn);


            // With only To set, the three-second fade starts from the grid's current opacity,
            // whatever the previous storyboard left.
            var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 3)))
            {
                BeginTime = new TimeSpan(0, 0, 0)
            };
            System.Windows.Media.Animation.Storyboard.SetTarget(fadeOut, this.ColorGrid);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(fadeOut, new PropertyPath(System.Windows.Controls.Grid.OpacityProperty));
            _fadeOutStoryboard.Children.Add(fadeOut);

            // Same end value as fade-out but with zero duration, so the edge vanishes immediately.
            var hide = new System.Windows.Media.Animation.DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0)))
            {
                BeginTime = new TimeSpan(0, 0, 0)
            };
            System.Windows.Media.Animation.Storyboard.SetTarget(hide, this.ColorGrid);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(hide, new PropertyPath(System.Windows.Controls.Grid.OpacityProperty));
            _hideStoryboard.Children.Add(hide);
        }

        private void _fadeInStoryboard_Completed(object sender, EventArgs e)
        {
            // To is nullable; it is set at construction and again in ShowEdge, so Value has a
            // value here.
            ColorGrid.Opacity = ((System.Windows.Media.Animation.DoubleAnimation)_fadeInStoryboard.Children[0]).To.Value;
        }

        /// <summary>
        /// Positions use virtual-screen coordinates so the strip spans all monitors. For example,
        /// with VirtualScreenLeft -1920, VirtualScreenWidth 3840 and a Right edge of size 5, Left =
        /// 3840 - 5 - 1920 = 1915, the last five pixels of the rightmost screen.
        /// </summary>
        private void InitializeGridSize(FenleRix.Models.Side edge, int edgeSize)
        {
            switch (edge)
            {
                case FenleRix.Models.Side.Bottom:
                    this.Height = edgeSize;
                    this.Left = SystemParameters.VirtualScreenLeft;
                    // With VirtualScreenTop 0, VirtualScreenHeight 1080 and size 10, Top = 1070,
                    // so the strip fills rows 1070 to 1079.
                    this.Top = SystemParameters.VirtualScreenHeight - edgeSize + SystemParameters.VirtualScreenTop;
                    this.Width = SystemParameters.VirtualScreenWidth;
                    break;
                case FenleRix.Models.Side.Top:
                    this.Height = edgeSize;
                    this.Left = SystemParameters.VirtualScreenLeft;
                    this.Top = SystemParameters.VirtualScreenTop;
                    this.Width = SystemParameters.VirtualScreenWidth;
                    break;
                case FenleRix.Models.Side.Left:
                    this.Height = SystemParameters.VirtualScreenHeight;
                    this.Left = SystemParameters.VirtualScreenLeft;
                    this.Top = SystemParameters.VirtualScreenTop;
                    this.Width = edgeSize;
                    break;
                case FenleRix.Models.Side.Right:
                    this.Height = SystemParameters.VirtualScreenHeight;
                    this.Left = SystemParameters.VirtualScreenWidth - edgeSize + SystemParameters.VirtualScreenLeft;
                    this.Top = SystemParameters.VirtualScreenTop;
                    this.Width = edgeSize;
                    break;
                // Any other side leaves a zero-sized window at the origin, so nothing visible is
                // drawn.
                default:
                    this.Height = 0;
                    this.Left = 0;
                    this.Top = 0;
                    this.Width = 0;
                    break;
            }
        }

        /// <summary>
        /// Callback method for storoboard completed event.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void _currentStoryboard_Completed(object sender, EventArgs e)
        {
            this.ColorGrid.Opacity = 0;
        }

        /// <summary>
        /// method to show highlighter.
        /// </summary>
        public void ShowEdge(double opacity = FlowScreenEdgeHighlightWindow._defaultOpacity)
        {
            // The window is raised before the animation starts so the strip appears above other
            // windows.
            this.ShowOnTop();
            ((System.Windows.Media.Animation.DoubleAnimation)_fadeInStoryboard.Children[0]).To = opacity;
            // All three storyboards target the same property; starting one with WPF's default
            // handoff replaces any animation still running on Opacity.
            _fadeInStoryboard.Begin();
        }

        public void HideEdge()
        {
            // HideEdge and FadeEdge both end at zero; they differ only in duration.
            this._hideStoryboard.Begin();
        }

        public void FadeEdge()
        {
            this._fadeOutStoryboard.Begin();
        }

        /// <summary>
        /// Method show window on top of the all windows
        /// </summary>
        private void ShowOnTop()
        {
            // Activate brings the window forward and Topmost keeps it above non-topmost windows
            // afterwards.
            this.Activate();
            this.Topmost = true;
        }
    }
}
