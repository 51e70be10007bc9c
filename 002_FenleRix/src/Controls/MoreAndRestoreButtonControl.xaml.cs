using System.Windows.Controls;

namespace FenleRix.Controls
{
    public partial class MoreAndRestoreButtonControl : UserControl
    {
        /// <summary>
        /// The code-behind only loads the XAML.
        /// </summary>
        public MoreAndRestoreButtonControl()
        {
            InitializeComponent();
        }
    }
}
