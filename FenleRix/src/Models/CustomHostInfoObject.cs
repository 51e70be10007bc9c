/*
 * Wraps one Flow host record from the manager so the device page can bind to it, and turns it back
 * into a record. The constructor copies the record's fields and turns numeric flags into bools. It
 * also shifts the zero-based index to a one-based DisplayId and wraps bridges, monitors and
 * keyboards in observable collections of their model objects, treating a missing array as empty.
 * ConvertToJsonObject reverses each mapping to rebuild a record. Equals builds such a record and
 * compares it field by field with one from the manager, stopping at the first difference.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using FenleRix.Util.MgrToUiMessages;

namespace FenleRix.Models
{
    /// <summary>
    /// One Flow host (computer) of a unit as shown on the device page, from the manager's
    /// FlowHostInfoObject. DisplayId is one-based: host_index 0 is DisplayId 1.
    /// </summary>
    public class CustomHostInfoObject : DependencyObject
    {
        /// <summary>
        /// These five values are dependency properties, so bindings are told when they change;
        /// every other property here is plain and raises no notice when set.
        /// </summary>
        public static readonly DependencyProperty BridgeCollectionProperty =
            DependencyProperty.Register("BridgeCollection", typeof(ObservableCollection<BridgeObject>), typeof(CustomHostInfoObject), new PropertyMetadata(null));

        public static readonly DependencyProperty IsConfiguredProperty =
            DependencyProperty.Register("IsConfigured", typeof(bool), typeof(CustomHostInfoObject), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPairedProperty =
            DependencyProperty.Register("IsPaired", typeof(bool), typeof(CustomHostInfoObject), new PropertyMetadata(false));

        /// <summary>
        /// This is UI state only: it starts false for each new object, ConvertToJsonObject does not
        /// write it and Equals does not compare it.
        /// </summary>
        public static readonly DependencyProperty IsMoreOptionsOpenProperty =
            DependencyProperty.Register("IsMoreOptionsOpen", typeof(bool), typeof(CustomHostInfoObject), new PropertyMetadata(false));

        public static readonly DependencyProperty DisableFlowMultipleMonitorsProperty =
            DependencyProperty.Register("DisableFlowMultipleMonitors", typeof(bool), typeof(CustomHostInfoObject), new PropertyMetadata(false));

        public CustomHostInfoObject(FlowHostInfoObject host)
        {
            // Worked example: host_index 2 gives DisplayId 3, and ConvertToJsonObject writes 3 - 1
            // = 2 back.
            DisplayId = host.host_index + 1;
            HostId = host.host_id;
            DisplayHostName = host.host_name;
            // Any non-zero status counts as paired, but ConvertToJsonObject writes it back as 1. A
            // status of 2 therefore returns as 1, and Equals reports a difference against that
            // original 2.
            IsPaired = host.status != 0;
            BusType = host.bus_type;
            OsType = host.os_type;
            OsMajorVersion = host.os_major_version;
            OsMinorVersion = host.os_minor_version;
            OsPatchVersion = host.os_patch_version;
            LeftEdgeTreshold = host.left_edge_threshold;
            RightEdgeTreshold = host.right_edge_threshold;
            TopEdgeTreshold = host.top_edge_threshold;
            BottomEdgeTreshold = host.bottom_edge_threshold;
            DesktopWorkareaWidth = host.desktop_workarea_width;
            DesktopWorkareaHeight = host.desktop_workarea_height;
            // This follows the same non-zero rule as status, so the flag goes back only as 1 or 0.
            DisableFlowMultipleMonitors = host.disable_flow_multiple_monitor != 0;
            TopleftCoordinateX = host.topleft_coordinate_x;
            TopleftCoordinateY = host.topleft_coordinate_y;
            Revision = host.revision;
            IsConfigured = host.configured;
            // A missing bridges array yields an empty collection, so the conversion and comparison
            // can enumerate it without a null check. It must be filled before the next step, which
            // makes IsInterpolated true when at least one bridge is interpolated and false when
            // none is or there are no bridges.
            BridgeCollection = new ObservableCollection<BridgeObject>((host.bridges ?? new Bridge[0]).Select(x => new BridgeObject(x)));
            // The host carries one interpolation flag; it is written back onto each bridge.
            IsInterpolated = BridgeCollection.Any(x => x.IsInterpolated);
            // Monitors and keyboards keep the same rule: a null array becomes an empty collection.
            MonitorCollection = new ObservableCollection<MonitorObject>((host.monitors ?? new FlowMonitor[0]).Select(x => new MonitorObject(x)));
            KeyboardDeviceCollection = new ObservableCollection<KeyboardLinkObject>((host.keyboards_device_info ?? new KeyboardFlowDevice[0]).Select(x => new KeyboardLinkObject(x)));
        }

        public uint DisplayId { get; set; }
        public string HostId { get; set; }
        public string DisplayHostName { get; set; }
        public string BusType { get; set; }
        public string OsType { get; set; }
        public string OsMajorVersion { get; set; }
        public string OsMinorVersion { get; set; }
        public string OsPatchVersion { get; set; }
        public uint LeftEdgeTreshold { get; set; }
        public uint RightEdgeTreshold { get; set; }
        public uint TopEdgeTreshold { get; set; }
        public uint BottomEdgeTreshold { get; set; }
        public uint DesktopWorkareaWidth { get; set; }
        public uint DesktopWorkareaHeight { get; set; }
        public uint TopleftCoordinateX { get; set; }
        public uint TopleftCoordinateY { get; set; }
        public uint Revision { get; set; }
        /// <summary>
        /// The constructor sets this from the bridges. Equals stamps it onto every bridge copy,
        /// while ConvertToJsonObject keeps each bridge's own flag.
        /// </summary>
        public bool IsInterpolated { get; set; }

        public ObservableCollection<BridgeObject> BridgeCollection
        {
            get { return (ObservableCollection<BridgeObject>)GetValue(BridgeCollectionProperty); }
            set { SetValue(BridgeCollectionProperty, value); }
        }

        public ObservableCollection<MonitorObject> MonitorCollection { get; set; }

        public ObservableCollection<KeyboardLinkObject> KeyboardDeviceCollection { get; set; }

        /// <summary>
        /// True when the host takes part in Flow (the manager's configured flag).
        /// </summary>
        public bool IsConfigured
        {
            get { return (bool)GetValue(IsConfiguredProperty); }
            set { SetValue(IsConfiguredProperty, value); }
        }

        /// <summary>
        /// True while the host's channel is connected (the manager's status).
        /// </summary>
        public bool IsPaired
        {
            get { return (bool)GetValue(IsPairedProperty); }
            set { SetValue(IsPairedProperty, value); }
        }

        public bool IsMoreOptionsOpen
        {
            get { return (bool)GetValue(IsMoreOptionsOpenProperty); }
            set { SetValue(IsMoreOptionsOpenProperty, value); }
        }

        public bool DisableFlowMultipleMonitors
        {
            get { return (bool)GetValue(DisableFlowMultipleMonitorsProperty); }
            set { SetValue(DisableFlowMultipleMonitorsProperty, value); }
        }

        /// <summary>
        /// The host as the manager's FlowHostInfoObject.
        /// </summary>
        public FlowHostInfoObject ConvertToJsonObject()
        {
            // Each call builds new arrays from the collections. The revision and each bridge's own
            // interpolated flag are copied unchanged, and IsMoreOptionsOpen is left out.
            return new FlowHostInfoObject()
            {
                host_index = DisplayId - 1,
                host_id = HostId,
                host_name = DisplayHostName,
                status = IsPaired ? 1u : 0u,
                bus_type = BusType,
                os_type = OsType,
                os_major_version = OsMajorVersion,
                os_minor_version = OsMinorVersion,
                os_patch_version = OsPatchVersion,
                left_edge_threshold = LeftEdgeTreshold,
                right_edge_threshold = RightEdgeTreshold,
                top_edge_threshold = TopEdgeTreshold,
                bottom_edge_threshold = BottomEdgeTreshold,
                desktop_workarea_width = DesktopWorkareaWidth,
                desktop_workarea_height = DesktopWorkareaHeight,
                disable_flow_multiple_monitor = DisableFlowMultipleMonitors ? 1u : 0u,
                topleft_coordinate_x = TopleftCoordinateX,
                topleft_coordinate_y = TopleftCoordinateY,
                revision = Revision,
                configured = IsConfigured,
                bridges = BridgeCollection.Select(x => x.ToBridge()).ToArray(),
                monitors = MonitorCollection.Select(x => x.ToMonitor()).ToArray(),
                keyboards_device_info = KeyboardDeviceCollection.Select(x => x.ToKeyboard()).ToArray()
            };
        }

        /// <summary>
        /// True when the host's settings equal the manager's entry: every field that a save
        /// writes back, bridges (with the host's interpolation flag), monitors and keyboards.
        /// The revision is not compared.
        /// </summary>
        public bool Equals(FlowHostInfoObject host)
        {
            // This overloads rather than overrides object.Equals, so Equals(object) and hash-based
            // collections do not use it. A null record compares as different instead of throwing.
            if (host == null)
            {
                return false;
            }
            FlowHostInfoObject mine = ConvertToJsonObject();
            // Only the fresh copies are changed; the BridgeObjects keep their own flags. Example:
            // with IsInterpolated true, a copy's 0 becomes 1 and then matches a manager bridge
            // holding 1.
            foreach (Bridge bridge in mine.bridges)
            {
                bridge.interpolated = IsInterpolated ? 1u : 0u;
            }
            // Each length check must come before its Zip, because Zip stops at the shorter array
            // and would otherwise report two matching bridges out of three as equal. Items are
            // paired by position, so the same bridges in another order count as different, and a
            // null manager array counts as empty. host_index is not compared.
            return mine.host_id == host.host_id
                && mine.host_name == host.host_name
                && mine.status == host.status
                && mine.bus_type == host.bus_type
                && mine.os_type == host.os_type
                && mine.os_major_version == host.os_major_version
                && mine.os_minor_version == host.os_minor_version
                && mine.os_patch_version == host.os_patch_version
                && mine.left_edge_threshold == host.left_edge_threshold
                && mine.right_edge_threshold == host.right_edge_threshold
                && mine.top_edge_threshold == host.top_edge_threshold
                && mine.bottom_edge_threshold == host.bottom_edge_threshold
                && mine.desktop_workarea_width == host.desktop_workarea_width
                && mine.desktop_workarea_height == host.desktop_workarea_height
                && mine.disable_flow_multiple_monitor == host.disable_flow_multiple_monitor
                && mine.topleft_coordinate_x == host.topleft_coordinate_x
                && mine.topleft_coordinate_y == host.topleft_coordinate_y
                && mine.configured == host.configured
                && (host.bridges ?? new Bridge[0]).Length == mine.bridges.Length
                && mine.bridges.Zip(host.bridges ?? new Bridge[0], (a, b) => a.target_host_index == b.target_host_index
                    && a.edge == b.edge
                    && a.offset_start == b.offset_start
                    && a.offset_end == b.offset_end
                    && a.offset_start_percent == b.offset_start_percent
                    && a.offset_end_percent == b.offset_end_percent
                    && a.interpolated == b.interpolated).All(x => x)
                && (host.monitors ?? new FlowMonitor[0]).Length == mine.monitors.Length
                && mine.monitors.Zip(host.monitors ?? new FlowMonitor[0], (a, b) => a.width == b.width
                    && a.height == b.height
                    && a.work_offset_x == b.work_offset_x
                    && a.work_offset_y == b.work_offset_y).All(x => x)
                && (host.keyboards_device_info ?? new KeyboardFlowDevice[0]).Length == mine.keyboards_device_info.Length
                && mine.keyboards_device_info.Zip(host.keyboards_device_info ?? new KeyboardFlowDevice[0], (a, b) => a.device_id == b.device_id
                    && a.unit_id == b.unit_id
                    && a.host_index == b.host_index).All(x => x);
        }
    }
}
