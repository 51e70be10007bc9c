/*
 * Handles the try-beta prompt's three buttons and passes the choice to the ancestor
 * BetaDialogControl. Register and Never both delete the BootNotification value from the current
 * user's registry and then call TryBetaClick: Register moves on to registration and Never closes
 * the dialog. Later closes the dialog without touching the registry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using FenleRix.Util;

namespace FenleRix.Controls.Beta
{
    /// <summary>
    /// Interaction logic for TryBetaForm.xaml
    /// </summary>
    public partial class TryBetaForm : UserControl
    {
        public TryBetaForm()
        {
            InitializeComponent();
        }

        #region Members

        private string _betaRegistrationRegistryPath = @"HKEY_CURRENT_USER\Software\Calbelia\FenleRix\BetaRegistration";
        private string _valueName = "BootNotification";

        #endregion

        #region Event Handlers

        private void btn_Register_Click(object sender, RoutedEventArgs e)
        {
            this.DontShowTryDialogAgain(true);
        }

        private void btn_Later_Click(object sender, RoutedEventArgs e)
        {
            BetaDialogControl parentControl = Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this) as BetaDialogControl;
            parentControl.CloseTryBeta(false);
        }

        private void btn_Never_Click(object sender, RoutedEventArgs e)
        {
            this.DontShowTryDialogAgain(false);
        }

        private void DontShowTryDialogAgain(bool register)
        {
            // Registry.CurrentUser already names the hive, so the prefix is stripped to leave a
            // subkey path. If the key or the value is missing, nothing is deleted.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_betaRegistrationRegistryPath.Replace(@"HKEY_CURRENT_USER\", ""), true))
            {
                if (key != null)
                {
                    if (key.GetValue(_valueName) != null)
                    {
                        key.DeleteValue(_valueName);
                    }
                }

            }

            BetaDialogControl parentControl = Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this) as BetaDialogControl;
            // With true, the open dialog runs its registration storyboard; with false, it closes
            // through CloseTryBeta(false).
            parentControl.TryBetaClick(register);
        }

        #endregion
    }
}
