/*
 * WPF user control whose code-behind only builds the content declared in its XAML markup.
 */
using System.Windows.Controls;

namespace FenleRix.Controls.Crown
{
    /// <summary>
    /// Interaction logic for CrownPressAndRotateAnimationControl.xaml
    /// </summary>
    public partial class CrownPressAndRotateAnimationControl : UserControl
    {
        public CrownPressAndRotateAnimationControl()
        {
            // Without this call the control shows nothing.
            this.InitializeComponent();
        }
    }
}
