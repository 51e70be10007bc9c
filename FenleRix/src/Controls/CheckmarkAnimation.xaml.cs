/*
 * Plays the ShowCheckStoryboard resource each time the control becomes visible. If that resource
 * is missing or is not a Storyboard, nothing happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FenleRix.Controls
{
    public partial class CheckmarkAnimation : UserControl
    {
        public CheckmarkAnimation()
        {
            InitializeComponent();

            this.IsVisibleChanged += CheckmarkAnimation_IsVisibleChanged;
        }

        private void CheckmarkAnimation_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible starts the animation; becoming hidden does nothing.
            if (e.NewValue is bool && (bool)e.NewValue)
            {
                var animation = this.TryFindResource(@"ShowCheckStoryboard") as Storyboard;
                if(animation != null)
                {
                    animation.Begin();
                }
            }

        }
    }
}
