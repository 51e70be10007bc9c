/*
 * Places the bottom bar's popups through three callbacks that line up a popup's right or left edge
 * with its target and put it just above or below, and collapses the login button grid on load when
 * B2BHelper.IsSSODisabled returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LanbeTro;
using LanbeTro.Helpers;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for DeviceBottomBarControl.xaml
    /// </summary>
    public partial class DeviceBottomBarControl : UserControl
    {
        public DeviceBottomBarControl()
        {
            this.InitializeComponent();
        }

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // Right edges line up: a target 200 wide and a popup 150 wide give x = 50; y = -6 -
            // popup height puts the popup's bottom 6 units above the target's top.
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point((targetSize.Width - popupSize.Width), -6 - popupSize.Height), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Same x as above; y = target height + 6 opens the popup 6 units below the target.
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point((targetSize.Width - popupSize.Width), targetSize.Height + 6), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // The popup's left edge sits 2 units left of the target's and its top 2 units below
            // the target's bottom.
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point((0 - 2), targetSize.Height + 2), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        private void DeviceBottomBarControl_Loaded(object sender, RoutedEventArgs e)
        {
            bool isB2BDisabled = B2BHelper.IsSSODisabled();

            GarlanixTracer.TraceInformation(String.Format("B2b stuff:  Automatic/Manual check for updates, install status, updateDisabled={0}", isB2BDisabled ? "true" : "false"));

            if (isB2BDisabled)
            {
                LoginButtonGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
