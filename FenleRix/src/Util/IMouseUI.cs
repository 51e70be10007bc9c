/*
 * Adds mouse-specific calls to IDeviceUI: button swap, DPI shift and pointer speed.
 */
namespace FenleRix.Util
{
    public interface IMouseUI: IDeviceUI
    {
        void ButtonSwapState(ButtonSwapStateEventArgs e);
        void DpiShiftUpdated(DpiShiftUpdatedEventArgs e);
        void UpdatePointerSpeed(uint devId, string guid);
    }
}
