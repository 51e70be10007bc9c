using System;
using FenleRix.Util.MgrToUiMessages;

namespace FenleRix.Models
{
    /// <summary>
    /// A keyboard linked to a Flow host, from the manager's KeyboardFlowDevice.
    /// </summary>
    public class KeyboardLinkObject
    {
        public KeyboardLinkObject() { }

        public KeyboardLinkObject(KeyboardFlowDevice keyboard)
        {
            DeviceId = keyboard.device_id;
            UnitId = keyboard.unit_id;
            HostIndex = keyboard.host_index;
        }

        public uint DeviceId { get; set; }
        public uint UnitId { get; set; }
        public int HostIndex { get; set; }

        /// <summary>
        /// Reads a keyboard-link option value: one decimal number holding the device id in its
        /// high 32 bits and the unit id in its low 32 bits ("0" links no keyboard).
        /// </summary>
        public void SetDeviceAndUnitId(string value)
        {
            ulong packed = Convert.ToUInt64(value);
            DeviceId = (uint)(packed >> 32);
            UnitId = (uint)(packed & 0xFFFFFFFF);
        }

        /// <summary>
        /// The keyboard-link option value of this keyboard, as SetDeviceAndUnitId reads it.
        /// </summary>
        public string GetDeviceAndUnitId()
        {
            return (((ulong)DeviceId << 32) | UnitId).ToString();
        }

        public KeyboardFlowDevice ToKeyboard()
        {
            return new KeyboardFlowDevice() { device_id = DeviceId, unit_id = UnitId, host_index = HostIndex };
        }
    }
}
