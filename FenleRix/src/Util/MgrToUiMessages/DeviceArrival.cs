using System;

namespace FenleRix.Util.MgrToUiMessages
{
    public class DeviceArrival : MessageDeviceBase
    {
        public uint extended_model_id;
        public Int32 device_type;
        public Boolean connection_status;
        public Byte connection_type;
        public Byte pairing_method;
        public uint battery_status;
        public uint battery_level;
        public uint battery_numberoflevels;
        public String device_name;
        public Boolean device_support_type;
        public Boolean duolink_supported;
        public uint charging_status;
        /// <summary>
        /// Defaults to 200, the "no percentage" value, when the sender leaves this field out.
        /// </summary>
        public uint state_of_charge = 200;
        public String serial_number;
    }

    /// <summary>
    /// device_path is not sent: the UI fills it in from the user device folder and the device id.
    /// </summary>
    public class KirosDeviceArrival : MessageDeviceBase
    {
        public uint extended_model_id;
        public Byte connection_type;
        public Byte pairing_method;
        public String device_path;
    }

    public class CoreSettingsUpdated : MessageDeviceBase
    {
        public String profile_id;
    }
}
