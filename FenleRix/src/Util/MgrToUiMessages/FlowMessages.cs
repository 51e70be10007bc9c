/*
 * Data shapes for Flow messages, all plain public fields with no behavior. FlowHostInfoFrame nests
 * one FlowHostGlobalSetting and an array of FlowHostInfoObject, and each host object holds arrays
 * of FlowMonitor, Bridge and KeyboardFlowDevice entries. FlowHostConnectionStatus similarly nests
 * FlowHostConnectionStatusInfo entries, and the remaining classes are small status messages
 * carrying a unit id. Strings and arrays stay null until they are set.
 */
using System;
using FenleRix.IPC.Message;

namespace FenleRix.Util.MgrToUiMessages
{
    public class FlowHostInfoFrame : MessageDeviceBase
    {
        public uint unit_id;
        public Int32 current_host;
        public ulong updated;
        public ulong created;
        public String version;
        public String fw_version;
        public FlowHostGlobalSetting global_settings;
        public FlowHostInfoObject[] hostsinfos;
    }

    public class FlowHostGlobalSetting
    {
        /// <summary>
        /// These settings are uints rather than Booleans, so nothing here limits them to 0 and 1.
        /// </summary>
        public uint enabled;
        public uint clipboard_sync;
        public uint linked_keyboard_device_id;
        public uint linked_keyboard_unit_id;
        public uint hot_corner_enabled;
        public uint ctrl_key_enabled;
        public uint global_revision;
    }

    public class FlowHostInfoObject
    {
        public uint host_index;
        public String host_id;
        public String host_name;
        public uint status;
        /// <summary>
        /// Unlike HostInfo1815Object, the bus type, OS type and OS version parts are strings here,
        /// not numbers.
        /// </summary>
        public String bus_type;
        public String os_type;
        public String os_major_version;
        public String os_minor_version;
        public String os_patch_version;
        public uint left_edge_threshold;
        public uint right_edge_threshold;
        public uint top_edge_threshold;
        public uint bottom_edge_threshold;
        public uint desktop_workarea_width;
        public uint desktop_workarea_height;
        public uint disable_flow_multiple_monitor;
        public uint topleft_coordinate_x;
        public uint topleft_coordinate_y;
        public uint revision;
        /// <summary>
        /// The only Boolean in this type; status and disable_flow_multiple_monitor stay uint.
        /// </summary>
        public Boolean configured;
        public FlowMonitor[] monitors;
        public Bridge[] bridges;
        public KeyboardFlowDevice[] keyboards_device_info;
    }

    /// <summary>
    /// The edge span is given twice, as absolute offsets and as percentages, and nothing here keeps
    /// the two pairs in agreement.
    /// </summary>
    public class Bridge
    {
        public uint target_host_index;
        public String edge;
        public uint offset_start;
        public uint offset_end;
        public uint offset_start_percent;
        public uint offset_end_percent;
        public uint interpolated;
    }

    public class FlowMonitor
    {
        public uint width;
        public uint height;
        public uint work_offset_x;
        public uint work_offset_y;
    }

    public class KeyboardFlowDevice
    {
        public uint device_id;
        public uint unit_id;
        /// <summary>
        /// Signed, like FlowHostInfoFrame.current_host, while FlowHostInfoObject.host_index is
        /// unsigned.
        /// </summary>
        public Int32 host_index;
    }

    /// <summary>
    /// Sent when the manager has stopped the Flow host discovery of a device.
    /// </summary>
    public class FlowStoppedStatus : MessageDeviceBase
    {
        public uint unit_id;
    }

    /// <summary>
    /// Result of testing the connection to one host; status 1 means the host answered, under
    /// host_name.
    /// </summary>
    public class FlowTestConnectionStatus : MessageDeviceBase
    {
        public uint unit_id;
        public uint host_index;
        public String host_name;
        public uint status;
    }

    /// <summary>
    /// The unit id is named unitId here, as in the discovery start and stop messages.
    /// </summary>
    public class FlowDiscoveryStatus : MessageDeviceBase
    {
        public uint unitId;
    }

    public class FlowHostConnectionStatus : MessageDeviceBase
    {
        public uint unit_id;
        public Boolean device_disabled;
        /// <summary>
        /// One entry per channel, null until set; device_disabled is kept apart from the
        /// per-channel status values.
        /// </summary>
        public FlowHostConnectionStatusInfo[] status_info;
    }

    /// <summary>
    /// Connection state of one host channel; a non-zero status means connected.
    /// </summary>
    public class FlowHostConnectionStatusInfo
    {
        public uint channel;
        public uint status;
    }
}
