using System.Windows.Controls;
using FenleRix.Controls.Flow;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types;
using FenleRix.Util;
using LanbeTro;

namespace FenleRix.Controls
{
    /// <summary>
    /// Base of the mouse pages: the device page with the mouse-only notifications of IMouseUI
    /// (global button swap, DPI shift, pointer speed).
    /// </summary>
    public class DeviceMouseBase : DeviceBase, IMouseUI
    {
        private TabItem _flowTabItem = null;

        public DeviceMouseBase()
            : base()
        {
        }

        public DeviceMouseBase(ICoreUI parent, uint devId, DeviceType devType, uint extId)
            : base(parent, devId, devType, extId)
        {
        }

        /// <summary>
        /// The manager reported the global button swap state: the page's checkbox shows it.
        /// </summary>
        public void ButtonSwapState(ButtonSwapStateEventArgs e)
        {
            GarlanixTracer.TraceInformation($"DeviceMouseBase.ButtonSwapState() - Device {DeviceId:x} : {e.State}");
            if (BaseGlobalButtonSwapCheckbox != null)
            {
                BaseGlobalButtonSwapCheckbox.IsChecked = (e.State == GlobalButtonSwapState.Swapped);
            }
        }

        /// <summary>
        /// A DPI shift changed the device's pointer speed: the option rows and labels of the
        /// profile show the new value.
        /// </summary>
        public void DpiShiftUpdated(DpiShiftUpdatedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"DeviceMouseBase.DpiShiftUpdated() - Device {e.DeviceId:x}, profile {e.ProfileGuid}");
            UpdatePointerSpeed(e.DeviceId, e.ProfileGuid);
        }

        /// <summary>
        /// Reloads the option rows when the pointer speed of the shown profile changed.
        /// </summary>
        public void UpdatePointerSpeed(uint devId, string guid)
        {
            if (devId != DeviceId || (guid ?? string.Empty) != GetProfileGuid())
            {
                return;
            }
            LoadAdditionalOptions();
            RefreshPointers();
        }

        /// <summary>
        /// The mouse's unit works with Flow (the manager sent its Flow frame): the Flow page,
        /// on this page as its DataContext, becomes the last tab.
        /// </summary>
        protected override void ShowFlowPage()
        {
            if (_flowTabItem != null || BaseDeviceTabControl == null)
            {
                return;
            }
            _flowTabItem = new TabItem() { Header = TryFindResource("Flow:Tab"), Content = new FlowConfigurationControl() { DataContext = this } };
            BaseDeviceTabControl.Items.Add(_flowTabItem);
        }
    }
}
