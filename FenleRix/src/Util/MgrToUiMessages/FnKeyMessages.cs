using System;

namespace FenleRix.Util.MgrToUiMessages
{
    /// <summary>
    /// Fn-key state of one keyboard. The UI also sends this class, with fn_state set, to change it.
    /// </summary>
    public class FnKeyState : MessageDeviceBase
    {
        public uint unit_id;
        public Boolean fn_state;
    }

    /// <summary>
    /// Backlight state of one keyboard. The UI also sends this class, with backlight_state set, to
    /// change it.
    /// </summary>
    public class BacklightState : MessageDeviceBase
    {
        public uint unit_id;
        public Boolean backlight_state;
        public Boolean power_save_state;
    }

    /// <summary>
    /// The connected keyboards that have the Fn-key setting.
    /// </summary>
    public class FnDeviceList : MessageBase
    {
        public DeviceIdNamePair[] device_infos;
    }

    /// <summary>
    /// compatible_pair is 1 when the Fn-key setting can be shown; a device_id of 0 applies it to
    /// every device.
    /// </summary>
    public class FnKeyCompatibility : MessageBase
    {
        public uint device_id;
        public uint compatible_pair;
    }
}
