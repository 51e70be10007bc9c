/*
 * A WPF user control that shows one of four panels to match a device's current connection type and
 * launches the Unifying software when its button is clicked. Panel selection runs on Loaded and
 * again whenever CoreUI is set from code, and needs both CoreUI and DeviceUI to be set. The
 * Unifying button first tries a local install folder, then an executable path read from the
 * registry, and finally opens the URL stored in the button's Tag or a fixed default address.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Calbelia;
using FenleRix.IPC.Types;
using FenleRix.Util;
using Microsoft.Win32;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for ConnectivityControl.xaml
    /// </summary>
    public partial class ConnectivityControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Registered with a null default, so the control starts with no core until one is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register(
          "CoreUI",
          typeof(ICoreUI),
          typeof(ConnectivityControl),
          new PropertyMetadata(null));

        public ICoreUI CoreUI
        {
            get { return (ICoreUI)GetValue(CoreUIProperty); }
            set
            {
                SetValue(CoreUIProperty, value);
                // Re-runs panel selection with null arguments, which the handler ignores. Bindings
                // and XAML set the value through SetValue directly, so this call runs only when
                // the property is assigned in code.
                ConnectivityControl_Loaded(null, null);
            }
        }

        public static readonly DependencyProperty DeviceUIProperty = DependencyProperty.Register(
          "DeviceUI",
          typeof(IDeviceUI),
          typeof(ConnectivityControl),
          new PropertyMetadata(null));

        public IDeviceUI DeviceUI
        {
            get { return (IDeviceUI)GetValue(DeviceUIProperty); }
            set
            {
                SetValue(DeviceUIProperty, value);
            }
        }
        #endregion

        #region Constructor
        public ConnectivityControl()
        {
            this.Loaded += new RoutedEventHandler(ConnectivityControl_Loaded);

            InitializeComponent();
        }
        #endregion

        #region Method

        private void ConnectivityControl_Loaded(object sender, RoutedEventArgs e)
        {
            var core = this.GetValue(CoreUIProperty) as ICoreUI;
            var device = this.GetValue(DeviceUIProperty) as IDeviceUI;

            // If either value is missing, no panel is made visible.
            if (core != null && device != null)
            {

                var connType = core.Actual.GetDeviceCurrentConnectionTypeById(device.DeviceId);
                // Bluetooth, BLE and BleOverHid share one panel. Any connection type not listed
                // falls through to DaggerPanel.
                switch (connType)
                {
                    case ConnectionType.Unifying:
                        UnifyingPanel.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case ConnectionType.Bluetooth:
                    case ConnectionType.BLE:
                    case ConnectionType.BleOverHid:
                        BluetoothPanel.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case ConnectionType.USB:
                        USBPanel.Visibility = System.Windows.Visibility.Visible;
                        break;
                    default:
                        DaggerPanel.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
            }
        }

        public void SetUnifyingUrl(string fullurl)
        {
            // The click handler uses this Tag as its last-resort URL.
            UnifyingButton.Tag = fullurl;
        }

        private void HyperlinkButton_Click(Object sender, RoutedEventArgs e)
        {
            HyperlinkButtonClickHelper.ProcessClick(sender);
        }

        private void UnifyingButton_Click(Object sender, RoutedEventArgs e)
        {
            // Try the local install first, then the install path from the registry, then the web page
            StringBuilder exePath = new StringBuilder(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CALBELIA_UNIFYING_UNINSTALL_PATH));
            // The leading backslash means the folder path is used as returned, with no trailing
            // separator expected.
            exePath.Append("\\Unifying\\DJCUHost.exe");
            if (File.Exists(exePath.ToString()))
            {
                LanbeTro.GarlanixTracer.TraceInformation("DJCU - Launching from LOCAL install");
                Process.Start(exePath.ToString());
                return;
            }

            string installPath = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Calbelia\\Unifying", "ExecutablePath", null) as string;
            string installEXEName = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Calbelia\\Unifying", "ExecutableName", null) as string;

            // Both registry values must be present, or the lookup is skipped and the browser is
            // opened instead.
            if (installPath != null && installEXEName != null)
            {
                exePath = new StringBuilder(installPath);
                // Path and name are joined with nothing between them, so ExecutablePath must end
                // in a separator: "C:\Tools\" and "Host.exe" give "C:\Tools\Host.exe".
                exePath.Append(installEXEName);

                if (File.Exists(exePath.ToString()))
                {
                    LanbeTro.GarlanixTracer.TraceInformation("DJCU - Launching from Registry Key install");
                    Process.Start(exePath.ToString());
                    return;
                }
            }

            // Only this browser launch is wrapped, and a failure is reported to the user through a
            // message box.
            try
            {
                LanbeTro.GarlanixTracer.TraceInformation("DJCU - Launching web browser");
                // A null Tag selects the default address.
                Process.Start(UnifyingButton.Tag != null ? UnifyingButton.Tag as string : "http://www.vendor.example/unifying");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
