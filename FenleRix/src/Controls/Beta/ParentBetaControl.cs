/*
 * A WPF user control that loads its XAML layout and exposes a DeviceUI dependency property, so a
 * parent can set or bind a Util.IDeviceUI instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenleRix.Controls.Beta
{
    public partial class ParentBetaControl : UserControl
    {
        /// <summary>
        /// The default is null, so DeviceUI reads null until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty DeviceUIProperty =
            DependencyProperty.Register(nameof(DeviceUI),
            typeof(Util.IDeviceUI),
            typeof(ParentBetaControl),
            new PropertyMetadata(null));
        public Util.IDeviceUI DeviceUI
        {
            get { return (Util.IDeviceUI)GetValue(DeviceUIProperty); }
            set { SetValue(DeviceUIProperty, value); }
        }

        public ParentBetaControl()
        {
            // Builds the elements declared in the XAML.
            InitializeComponent();
        }

        public void GoToRegistration(object sender, EventArgs e)
        {
        }

        private void BetaRegister_Click(object sender, EventArgs e)
        {
        }
        private void EnterCode_Click(object sender, EventArgs e)
        {
        }
    }
}
