/*
 * Plain message classes whose public fields carry device and host state, with no methods or
 * validation. Half of the classes derive from MessageDeviceBase and six from MessageBase.
 * DeviceIdNamePair, HostInfo1815Object and HostInfo4531Object derive from nothing and appear only
 * as array elements inside other messages. Every field keeps its C# default (zero, false or null)
 * until something sets it, except one field in BatteryStat.
 */
using System;
using FenleRix.IPC.Message;

namespace FenleRix.Util.MgrToUiMessages
{
    public class DeviceRemoval : MessageDeviceBase
    {
        public uint extended_model_id;
        public Int32 device_type;
        public Boolean connection_status;
        public Byte connection_type;
        public Byte pairing_method;
        public Boolean duolink_supported;
        public Boolean kiros_owned;
    }

    public class BatteryStat : MessageDeviceBase
    {
        public uint extended_model_id;
        public uint battery_status;
        public uint battery_level;
        public uint battery_numberoflevels;
        public uint charging_status;
        public uint unified_battery_level;
        /// <summary>
        /// Starts at 200 rather than 0, so a BatteryStat that is never given a value here still
        /// reads 200.
        /// </summary>
        public uint state_of_charge = 200;
    }

    public class ConnectivityStat : MessageDeviceBase
    {
        public uint extended_model_id;
        public Boolean conn_status;
        public uint unit_id;
    }

    public class FirmwareVer : MessageDeviceBase
    {
        public UInt16 fw_version;
        public UInt16 fw_revision;
        public UInt16 fw_build;
        public uint extended_model_id;
        public String device_serial_number;
    }

    public class HwndAck : MessageBase
    {
        public uint hwnd;
        public uint process_id;
    }

    public class SwapStat : MessageBase
    {
        public uint button_swap_state;
    }

    public class BlueToothRadioStat : MessageBase
    {
        public Boolean bt_radio_available;
        public Boolean ble_supported;
    }

    public class SwUpdate : MessageBase
    {
        public uint software_id_param;
        public uint software_id;
        public Boolean automatic_check;
        public uint update_result;
    }

    public class HostInfo : MessageDeviceBase
    {
        public uint unit_id;
        public uint number_of_hosts;
        public Int32 current_host;
        /// <summary>
        /// Null until assigned, and nothing ties its length to number_of_hosts.
        /// </summary>
        public uint[] cookies;
    }

    public class OpenLockStatus : MessageDeviceBase
    {
        public uint open_lock_state;
        public uint error;
        public String device_name;
    }

    /// <summary>
    /// Element type shared by CrosslinkDevices and KirosCrosslinkDevices. Those two have the same
    /// shape but stay separate types, so a receiver can tell the messages apart by type alone.
    /// </summary>
    public class DeviceIdNamePair
    {
        public uint device_id;
        public String device_name;
    }

    public class CrosslinkDevices : MessageBase
    {
        public DeviceIdNamePair[] devices;
    }
    
    public class KirosCrosslinkDevices : MessageBase
    {
        public DeviceIdNamePair[] devices;
    }

    /// <summary>
    /// Per-host entry of HostInfo1815Frame. name_len and max_name_len sit beside
    /// host_friendly_name, but nothing here keeps them consistent with it.
    /// </summary>
    public class HostInfo1815Object
    {
        public uint host_index;
        public Boolean status;
        public uint bus_type;
        public uint name_len;
        public uint max_name_len;
        public String host_friendly_name;
        public Int32 osType;
        public uint OSMajorVersion;
        public uint OSMinorVersion;
        public uint OSPatchVersion;
    }

    public class HostInfo1815Frame : MessageDeviceBase
    {
        public uint unit_id;
        public HostInfo1815Object[] hostsinfos;
        /// <summary>
        /// Signed, unlike each entry's unsigned host_index, so it can hold a negative value.
        /// </summary>
        public Int32 current_host_index;
    }

    /// <summary>
    /// Smaller per-host entry of HostInfo4531Frame, which, unlike HostInfo1815Frame, carries no
    /// current host index.
    /// </summary>
    public class HostInfo4531Object
    {
        public uint host_index;
        public Boolean status;
        public Int32 os_type;
    }

    public class HostInfo4531Frame : MessageDeviceBase
    {
        public uint unit_id;
        public HostInfo4531Object[] hosts;
    }

    public class DPIInfo : MessageDeviceBase
    {
        public String profile_id;
    }
}
