/*
 * A confirmation screen whose OK button finds the enclosing BetaDialogControl in the visual tree
 * and closes the beta dialog through it, passing true to CloseTryBeta.
 */
using FenleRix.Util;
using System.Windows;
using System.Windows.Controls;

namespace FenleRix.Controls.Beta
{
    public partial class BetaRegistrationAllDone : UserControl
    {
        public BetaRegistrationAllDone()
        {
            InitializeComponent();
        }

        #region Button Clicks
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // This screen closes only through the BetaDialogControl this lookup returns.
            var beta = Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaDialogControl>(this);
            beta.CloseTryBeta(true);
        } 
        #endregion
    }
}
