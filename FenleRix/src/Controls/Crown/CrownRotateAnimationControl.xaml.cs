/*
 * WPF user control with no behaviour of its own beyond loading its XAML content.
 */
using System.Windows.Controls;

namespace FenleRix.Controls.Crown
{
    /// <summary>
    /// Interaction logic for CrownRotateAnimationControl.xaml
    /// </summary>
    public partial class CrownRotateAnimationControl : UserControl
    {
        public CrownRotateAnimationControl()
        {
            // Loads the markup into this instance.
            this.InitializeComponent();
        }
    }
}
