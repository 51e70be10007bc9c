/*
 * Code-behind for a WPF user control, where construction only loads the content declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace FenleRix.Controls.Crown
{
    /// <summary>
    /// Interaction logic for CrownPressAnimationControl.xaml
    /// </summary>
    public partial class CrownPressAnimationControl : UserControl
    {
        public CrownPressAnimationControl()
        {
            // Named XAML elements stay null until this runs.
            this.InitializeComponent();
        }
    }
}
