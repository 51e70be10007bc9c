/*
 * Defines the argument objects for the main window's routed UI events: device arrival and
 * departure, battery, connectivity, firmware, host, Flow, Fn key, plugin, account and backup
 * updates. Each class derives from RoutedEventArgs, and its parameterless constructor binds the
 * instance to one static routed event on MainWindow. Every other constructor chains back to that
 * one through this(), so any instance comes out ready to raise without setting RoutedEvent by
 * hand. Constructors that take a device id and an extended id pass both by reference to
 * IchiLogicHandler.IchiHandler before storing them, so the stored ids are the values left after
 * that call.
 */
using System;
using System.Windows;
using FenleRix;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types;
using FenleRix.IPC.Types.DFU;
using FenleRix.Models;
using FenleRix.Util.MgrToUiMessages;

namespace FenleRix
{
    /// <summary>
    /// Carries one battery report for a device slot. There are two report shapes: one built from a
    /// BatteryStatus and one built from a ChargingStatus. IsUnifiedBattery tells a handler which
    /// shape was filled in.
    /// </summary>
    public class BatteryStatusChangedEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public uint ExtendedId { get; set; }
        public BatteryStatus Status { get; set; }
        /// <summary>
        /// Lower-case name kept as is. Only the ChargingStatus constructor sets it; after the
        /// BatteryStatus constructor it holds the enum's default value.
        /// </summary>
        public ChargingStatus chargingStatus { get; set; }
        public uint StateOfCharge { get; set; }
        public uint ChargeLevel { get; set; }
        public uint NumberofLevels { get; set; }
        public string SlotNumber { get; set; }
        /// <summary>
        /// True for a unified battery report (the ChargingStatus overload).
        /// </summary>
        public bool IsUnifiedBattery { get; set; }

        /// <summary>
        /// Every other constructor in this class reaches this one first, so RoutedEvent is always
        /// BatteryStatusChangedEvent before any field is set.
        /// </summary>
        public BatteryStatusChangedEventArgs()
        {
            RoutedEvent = MainWindow.BatteryStatusChangedEvent;
        }
        /// <summary>
        /// The unique id string is stored in SlotNumber; there is no separate unique-id property.
        /// </summary>
        public BatteryStatusChangedEventArgs(string uniqueId) : this ()
        {
            SlotNumber = uniqueId;
        }
        /// <summary>
        /// With fromPipe true (the default), both ids go through IchiHandler before they are
        /// stored. With false, they are stored exactly as passed.
        /// </summary>
        public BatteryStatusChangedEventArgs(string uniqueId, uint devId, uint extId, bool fromPipe = true) : this(uniqueId)
        {
            if(fromPipe)
            {
                // Both ids are passed by ref, so IchiHandler can replace either one in place. The
                // assignments below read the values it leaves behind.
                IchiLogicHandler.IchiHandler(ref devId, ref extId);
            }
            DeviceId = devId;
            ExtendedId = extId;
        }
        /// <summary>
        /// Legacy shape: Status, ChargeLevel and NumberofLevels are filled, chargingStatus stays at
        /// its default and IsUnifiedBattery stays false. The id handling has already run in the
        /// chained constructor before this body executes.
        /// </summary>
        public BatteryStatusChangedEventArgs(string uniqueId, uint devId, uint extId, BatteryStatus stat, uint level, uint numberoflevels, bool fromPipe = true) : this(uniqueId, devId, extId, fromPipe)
        {
            Status = stat;
            ChargeLevel = level;
            NumberofLevels = numberoflevels;
            // 0xC8 is 200, which is above the 0 to 100 range. This matches the default
            // stateOfCharge in DeviceArrivedEventArgs, where a value over 100 means the charging
            // status is not taken.
            StateOfCharge = 0xC8;
        }
        /// <summary>
        /// Unified shape: it fills chargingStatus and the caller's stateOfCharge instead of Status.
        /// Status keeps its enum default, so handlers should branch on IsUnifiedBattery rather than
        /// inspect Status.
        /// </summary>
        public BatteryStatusChangedEventArgs(string uniqueId, uint devId, uint extId, ChargingStatus stat, uint level, uint numberoflevels, uint stateOfCharge, bool fromPipe = true) : this(uniqueId, devId, extId, fromPipe)
        {
            chargingStatus = stat;
            ChargeLevel = level;
            NumberofLevels = numberoflevels;
            StateOfCharge = stateOfCharge;
            // This flag is the only thing marking the report as unified. Without it, a handler
            // cannot tell a default Status apart from an unset one.
            IsUnifiedBattery = true;
        }
    }

    /// <summary>
    /// Carries only the translated device and extended ids for an image change.
    /// </summary>
    public class DeviceImageChangedEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public uint ExtendedId { get; set; }

        public DeviceImageChangedEventArgs()
        {
            // Binds to ConnectivityStatusChangedEvent, the same routed event
            // ConnectivityStatusChangedEventArgs uses. A handler for that event may receive either
            // type and must check the argument type before casting.
            RoutedEvent = MainWindow.ConnectivityStatusChangedEvent;
        }

        public DeviceImageChangedEventArgs(uint deviceId, uint extendedId) : this()
        {
            // Unlike the battery and connectivity constructors, there is no fromPipe switch here.
            // The ids always go through IchiHandler.
            IchiLogicHandler.IchiHandler(ref deviceId, ref extendedId);
            DeviceId = deviceId;
            ExtendedId = extendedId;
        }
    }

    /// <summary>
    /// Reports a connect or disconnect for one slot. Status is the connected flag, and UnitId is
    /// stored untouched.
    /// </summary>
    public class ConnectivityStatusChangedEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public uint ExtendedId { get; set; }
        public uint UnitId { get; set; }
        public string SlotNumber { get; set; }
        public ConnectionType ConnectivityType { get; set; }
        public PairingMethodType PairingType { get; set; }
        public bool Status { get; set; }

        public ConnectivityStatusChangedEventArgs()
        {
            RoutedEvent = MainWindow.ConnectivityStatusChangedEvent;
        }
        public ConnectivityStatusChangedEventArgs(string uniqueId) : this()
        {
            SlotNumber = uniqueId;
        }
        /// <summary>
        /// UnitId and the Status flag are not passed to IchiHandler. Only devId and extId can be
        /// rewritten.
        /// </summary>
        public ConnectivityStatusChangedEventArgs(string uniqueId, bool stat, uint devId, uint extId, uint unitId, bool fromPipe = true) : this(uniqueId)
        {
            if(fromPipe)
            {
                IchiLogicHandler.IchiHandler(ref devId, ref extId);
            }
            DeviceId = devId;
            ExtendedId = extId;
            Status = stat;
            UnitId = unitId;
        }
        /// <summary>
        /// Builds the full set of fields through the previous constructor, then adds the connection
        /// and pairing types. A caller using the shorter form leaves both at their enum defaults.
        /// </summary>
        public ConnectivityStatusChangedEventArgs(string uniqueId, bool stat, uint devId, uint extId, uint unitId, ConnectionType conType, PairingMethodType pairType, bool fromPipe = true) : this(uniqueId, stat, devId, extId, unitId, fromPipe)
        {
            ConnectivityType = conType;
            PairingType = pairType;
        }
    }

    /// <summary>
    /// Reports a firmware version string for a device, along with its receiver, slot and serial
    /// strings. The strings are stored as given, with no null check.
    /// </summary>
    public class FirmwareVersionChangedEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public uint ExtendedId { get; set; }
        public string Version { get; set; }
        public string ParentReceiverId { get; set; }
        public string SlotNumber { get; set; }
        public string SerialNumber { get; set; }

        public FirmwareVersionChangedEventArgs()
        {
            RoutedEvent = MainWindow.FirmwareVersionChangedEvent;
        }
        public FirmwareVersionChangedEventArgs(uint devId, uint extId, string ver, string parentReceiverId, string slotNumber, string serialNumber ) : this()
        {
            // Always translates the ids. There is no fromPipe flag in this class.
            IchiLogicHandler.IchiHandler(ref devId, ref extId);
            DeviceId = devId;
            ExtendedId = extId;
            Version = ver;

            ParentReceiverId = parentReceiverId;
            SlotNumber = slotNumber;
            SerialNumber = serialNumber;
        }
    }

    /// <summary>
    /// Describes a device that has just appeared. It covers identity, connection, pairing, battery,
    /// naming, receiver and slot, in one instance.
    /// </summary>
    public class DeviceArrivedEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public uint ExtendedId { get; set; }
        public DeviceType DeviceType { get; set; }
        public bool ConnectivityStatus { get; set; }
        public bool DeviceSupported { get; set; }
        public ConnectionType ConnectivityType { get; set; }
        public PairingMethodType PairingType { get; set; }
        public BatteryStatus BatteryStatus { get; set; }
        public uint ChargeLevel { get; set; }
        public uint NumberofLevels { get; set; }
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public string ParentReceiverId { get; set; }
        public string SlotNumber { get; set; }
        public bool DuolinkSupported { get; set; }
        public uint StateOfCharge { get; set; }
        public ChargingStatus ChargingStatus { get; set; }
        /// <summary>
        /// No constructor here assigns IsKirosOwned, so it stays false unless a caller sets it
        /// after construction.
        /// </summary>
        public bool IsKirosOwned { get; set; }

        public DeviceArrivedEventArgs()
        {
            RoutedEvent = MainWindow.DeviceArrivedEvent;
        }

        /// <summary>
        /// This minimal form skips IchiHandler and leaves ExtendedId at 0 and every other field at
        /// its default.
        /// </summary>
        public DeviceArrivedEventArgs(uint devId) : this()
        {
            DeviceId = devId;
        }

        /// <summary>
        /// The base form for a full arrival. It translates the ids and records connection and
        /// placement, then resets the battery fields to a known "no data" state.
        /// </summary>
        public DeviceArrivedEventArgs(uint devId, uint extId, DeviceType devType, bool connStat, ConnectionType conType, PairingMethodType pairType, string parentReceiverId, string slotNumber, bool duolinkSupported) : this()
        {
            IchiLogicHandler.IchiHandler(ref devId, ref extId);
            DeviceId = devId;
            ExtendedId = extId;
            DeviceType = devType;
            ConnectivityStatus = connStat;
            ConnectivityType = conType;
            PairingType = pairType;
            // These explicit zeros and Unknown make sure that an arrival built with this
            // constructor reports no battery reading. The longer overload then overwrites them.
            ChargeLevel = 0;
            NumberofLevels = 0;
            BatteryStatus = BatteryStatus.Unknown;
            ParentReceiverId = parentReceiverId;
            SlotNumber = slotNumber;
            DuolinkSupported = duolinkSupported;
        }

        /// <summary>
        /// The full arrival form. It runs the base constructor first, including id translation and
        /// the battery reset, then fills in the battery and identity fields. chargingStatus arrives
        /// as a raw uint, and stateOfCharge defaults to 200.
        /// </summary>
        public DeviceArrivedEventArgs(uint devId, uint extId, DeviceType devType, bool connStat, ConnectionType conType, PairingMethodType pairType, BatteryStatus battStat, uint chargeLevel, uint numberoflevels, string deviceName, bool deviceSupported, string parentReceiverId, string slotNumber, bool duolinkSupported, uint chargingStatus, uint stateOfCharge = 200, string serialNumber = "") : this(devId, extId, devType, connStat, conType, pairType, parentReceiverId, slotNumber, duolinkSupported)
        {
            BatteryStatus = battStat;
            ChargeLevel = chargeLevel;
            NumberofLevels = numberoflevels;
            DeviceSupported = deviceSupported;
            DeviceName = deviceName;
            StateOfCharge = stateOfCharge;
            SerialNumber = serialNumber;
            // The charging status is taken only for a real percentage. For example, stateOfCharge
            // 55 with chargingStatus 2 stores (ChargingStatus)2. With the default of 200,
            // ChargingStatus stays at the enum's zero value.
            if (stateOfCharge <= 100)
            {
                // This is an unchecked cast. Any uint becomes a ChargingStatus value even if it
                // matches no named member.
                ChargingStatus = (ChargingStatus)chargingStatus;
            }
        }
    }

    /// <summary>
    /// Describes a device that has gone away, including whether it was Duolink-capable and whether
    /// it is marked KirosOwned.
    /// </summary>
    public class DeviceDepartedEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public uint ExtendedId { get; set; }
        public DeviceType DeviceType { get; set; }
        public bool ConnectionStatus { get; set; }
        public ConnectionType ConnectivityType { get; set; }
        public PairingMethodType PairingType { get; set; }
        public string ParentReceiverId { get; set; }
        public string SlotNumber { get; set; }
        public bool DuolinkSupported { get; set; }
        public bool KirosOwned { get; set; }

        public DeviceDepartedEventArgs()
        {
            RoutedEvent = MainWindow.DeviceDepartedEvent;
        }
        /// <summary>
        /// The minimal form leaves ExtendedId at 0 and does not call IchiHandler.
        /// </summary>
        public DeviceDepartedEventArgs(uint devId) : this()
        {
            DeviceId = devId;
        }
        /// <summary>
        /// Translates the ids first, then copies every other argument into its matching property.
        /// Note that the ownership flag is named KirosOwned here but IsKirosOwned on the arrival
        /// args.
        /// </summary>
        public DeviceDepartedEventArgs(uint devId, uint extId, DeviceType devType, bool conStatus, ConnectionType conType, PairingMethodType pairType, string parentReceiverId, string slotNumber, bool duolinkSupported, bool kirosOwned) : this()
        {
            IchiLogicHandler.IchiHandler(ref devId, ref extId);
            DeviceId = devId;
            ExtendedId = extId;
            DeviceType = devType;
            ConnectionStatus = conStatus;
            ConnectivityType = conType;
            PairingType = pairType;
            ParentReceiverId = parentReceiverId;
            SlotNumber = slotNumber;
            DuolinkSupported = duolinkSupported;
            KirosOwned = kirosOwned;
        }
    }

    /// <summary>
    /// Carries no data. Only the routed event identifies it, and the end args below follow the same
    /// pattern.
    /// </summary>
    public class EnumerateDeviceBeginEventArgs : RoutedEventArgs
    {
        public EnumerateDeviceBeginEventArgs()
        {
            RoutedEvent = MainWindow.EnumerateDeviceBeginEvent;
        }
    }

    public class EnumerateDeviceEndEventArgs : RoutedEventArgs
    {
        public EnumerateDeviceEndEventArgs()
        {
            RoutedEvent = MainWindow.EnumerateDeviceEndEvent;
        }
    }

    /// <summary>
    /// Result of a software update check. SwIdParameter and SwId are stored side by side, unrelated
    /// to each other in this code. AutomaticCheck records whether the check was automatic.
    /// </summary>
    public class SoftwareUpdateResultsEventArgs : RoutedEventArgs
    {
        public uint SwIdParameter { get; set; }
        public SoftwareUpdateId SwId { get; set; }
        public SoftwareUpdateResult Result { get; set; }
        public bool AutomaticCheck { get; set; }

        public SoftwareUpdateResultsEventArgs()
        {
            RoutedEvent = MainWindow.SoftwareUpdateResultsEvent;
        }
        public SoftwareUpdateResultsEventArgs(uint swIdParameter, SoftwareUpdateId swId, bool automaticCheck, SoftwareUpdateResult res) : this()
        {
            SwIdParameter = swIdParameter;
            SwId = swId;
            AutomaticCheck = automaticCheck;
            Result = res;
        }
    }

    /// <summary>
    /// Firmware update progress for one device. Its DeviceId is stored without IchiHandler. The
    /// packet counts are not checked against each other, so a handler computing a ratio must guard
    /// against MaxPacketCount being 0.
    /// </summary>
    public class FirmwareUpdateStatusEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public DFUState State { get; set; }
        public int MaxPacketCount { get; set; }
        public int CurPacketCount { get; set; }

        public FirmwareUpdateStatusEventArgs()
        {
            RoutedEvent = MainWindow.FirmwareUpdateStatusEvent;
        }
        public FirmwareUpdateStatusEventArgs(uint devId, DFUState state, int max, int cur) : this()
        {
            DeviceId = devId;
            State = state;
            MaxPacketCount = max;
            CurPacketCount = cur;
        }
    }

    /// <summary>
    /// Wraps a single global button-swap state value.
    /// </summary>
    public class ButtonSwapStateEventArgs : RoutedEventArgs
    {
        public GlobalButtonSwapState State { get; set; }
        public ButtonSwapStateEventArgs()
        {
            RoutedEvent = MainWindow.ButtonSwapStateEvent;
        }
        public ButtonSwapStateEventArgs(GlobalButtonSwapState state) : this()
        {
            State = state;
        }
    }
    /// <summary>
    /// Reports whether a Bluetooth radio is available and, separately, whether BLE is supported.
    /// The two flags are independent.
    /// </summary>
    public class BluetoothRadioStatusEventArgs : RoutedEventArgs
    {
        public bool Available { get; set; }
        public bool BLE_Supported { get; set; }

        public BluetoothRadioStatusEventArgs()
        {
            RoutedEvent = MainWindow.BluetoothRadioStatusEvent;
        }

        public BluetoothRadioStatusEventArgs(bool avail, bool isBLESupported) : this()
        {
            Available = avail;
            BLE_Supported = isBLESupported;
        }
    }

    public class HostSwitchUpdatedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// A public field, not a property, so WPF binding paths cannot reach it. The constructor
        /// stores the reference it is given, without a null check.
        /// </summary>
        public HostInfo Data;

        public HostSwitchUpdatedEventArgs()
        {
            RoutedEvent = MainWindow.HostSwitchUpdatedEvent;
        }

        public HostSwitchUpdatedEventArgs(HostInfo hostObj) : this()
        {
            Data = hostObj;
        }
    }

    /// <summary>
    /// DPI shift notice for a device profile. The device id is stored as passed, with no
    /// IchiHandler call. FromUser records the flag the caller supplies.
    /// </summary>
    public class DpiShiftUpdatedEventArgs : RoutedEventArgs
    {
        public uint DeviceId { get; set; }
        public string ProfileGuid { get; set; }
        public bool FromUser { get; set; }

        public DpiShiftUpdatedEventArgs()
        {
            RoutedEvent = MainWindow.DpiShiftUpdatedEvent;
        }

        /// <summary>
        /// The parameter names use underscores, but the properties they set are in Pascal case.
        /// </summary>
        public DpiShiftUpdatedEventArgs(uint devId, string profile_guid, bool from_user) : this()
        {
            DeviceId = devId;
            ProfileGuid = profile_guid;
            FromUser = from_user;
        }
    }

    /// <summary>
    /// Reports a receiver open-lock state and error for a device in a slot. DeviceId is stored as
    /// passed, without id translation.
    /// </summary>
    public class ReceiverOpenLockErrorEventArgs : RoutedEventArgs
    {
        public OpenLockState State { get; set; }
        public OpenLockError Error { get; set; }
        public string ParentReceiverId { get; set; }
        public string SlotNumber { get; set; }
        public string DeviceName { get; set; }
        public uint DeviceId { get; set; }

        public ReceiverOpenLockErrorEventArgs()
        {
            RoutedEvent = MainWindow.ReceiverOpenLockErrorEvent;
        }

        /// <summary>
        /// The argument order puts deviceId before deviceName, the reverse of the property order.
        /// Callers passing positional arguments must follow this signature.
        /// </summary>
        public ReceiverOpenLockErrorEventArgs(OpenLockState state, OpenLockError error, string parentReceiverId, string slotNumber, uint deviceId, string deviceName) : this()
        {
            State = state;
            Error = error;
            ParentReceiverId = parentReceiverId;
            SlotNumber = slotNumber;
            DeviceId = deviceId;
            DeviceName = deviceName;
        }
    }

    public class CrosslinkDevicesUpdatedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Same field-wrapper pattern as HostSwitchUpdatedEventArgs: the given CrosslinkDevices
        /// reference is stored unchecked in a public field.
        /// </summary>
        public CrosslinkDevices Data;

        public CrosslinkDevicesUpdatedEventArgs()
        {
            RoutedEvent = MainWindow.CrosslinkDevicesUpdatedEvent;
        }

        public CrosslinkDevicesUpdatedEventArgs(CrosslinkDevices xLinkDevsObj) : this()
        {
            Data = xLinkDevsObj;
        }
    }

    public class KirosCrosslinkDevicesUpdatedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The Kiros variant uses its own payload type and routed event, so handlers of the plain
        /// crosslink event never receive it.
        /// </summary>
        public KirosCrosslinkDevices Data;

        public KirosCrosslinkDevicesUpdatedEventArgs()
        {
            RoutedEvent = MainWindow.KirosCrosslinkDevicesUpdatedEvent;
        }

        public KirosCrosslinkDevicesUpdatedEventArgs(KirosCrosslinkDevices xLinkDevsObj) : this()
        {
            Data = xLinkDevsObj;
        }
    }

    public class CoreSettingsUpdatedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Public fields with underscore names. Only the constructor below fills them.
        /// </summary>
        public uint Device_id;
        public string Profile_id;

        public CoreSettingsUpdatedEventArgs()
        {
            RoutedEvent = MainWindow.CoreSettingsUpdatedEvent;
        }

        public CoreSettingsUpdatedEventArgs(uint device_id, string profile_id) : this()
        {
            Device_id = device_id;
            // A null profile id becomes an empty string, so handlers can compare or format
            // Profile_id without a null check. Device_id is stored as passed.
            Profile_id = profile_id ?? "";
        }
    }

    public class HostInfo1815EventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The HostInfo1815 and HostInfo4531 args have the same shape but different frame types and
        /// routed events. Each carries its frame in a public Data field.
        /// </summary>
        public HostInfo1815Frame Data;

        public HostInfo1815EventArgs()
        {
            RoutedEvent = MainWindow.HostInfo1815Event;
        }

        public HostInfo1815EventArgs(HostInfo1815Frame data) : this()
        {
            Data = data;
        }
    }

    public class HostInfo4531EventArgs : RoutedEventArgs
    {
        public HostInfo4531Frame Data;

        public HostInfo4531EventArgs()
        {
            RoutedEvent = MainWindow.HostInfo4531Event;
        }

        public HostInfo4531EventArgs(HostInfo4531Frame data) : this()
        {
            Data = data;
        }
    }

    public class FlowHostInfoEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The Flow argument classes that follow each wrap a single payload object in a public Data
        /// field. Each binds to its own routed event.
        /// </summary>
        public FlowHostInfoFrame Data;

        public FlowHostInfoEventArgs()
        {
            RoutedEvent = MainWindow.FlowHostInfoEvent;
        }

        public FlowHostInfoEventArgs(FlowHostInfoFrame data) : this()
        {
            Data = data;
        }
    }

    public class FlowTestConnectionStatusEventArgs : RoutedEventArgs
    {
        public FlowTestConnectionStatus Data;

        public FlowTestConnectionStatusEventArgs()
        {
            RoutedEvent = MainWindow.FlowTestConnectionEvent;
        }

        public FlowTestConnectionStatusEventArgs(FlowTestConnectionStatus data) : this()
        {
            Data = data;
        }
    }

    public class FlowDiscoveryStatusEventArgs : RoutedEventArgs
    {
        public FlowDiscoveryStatus Data;

        public FlowDiscoveryStatusEventArgs()
        {
            RoutedEvent = MainWindow.FlowDiscoveryStatusEvent;
        }

        public FlowDiscoveryStatusEventArgs(FlowDiscoveryStatus data) : this()
        {
            Data = data;
        }
    }

    public class FlowStoppedEventArgs : RoutedEventArgs
    {
        public FlowStoppedStatus Data;

        public FlowStoppedEventArgs()
        {
            // Binds to FlowStoppedInfoEvent, whose name differs from the class name. The payload
            // type is FlowStoppedStatus.
            RoutedEvent = MainWindow.FlowStoppedInfoEvent;
        }

        public FlowStoppedEventArgs(FlowStoppedStatus data) : this()
        {
            Data = data;
        }
    }

    public class FlowHostConnectionStatusEventArgs : RoutedEventArgs
    {
        public FlowHostConnectionStatus Data;

        public FlowHostConnectionStatusEventArgs()
        {
            RoutedEvent = MainWindow.FlowHostConnectionStatusEvent;
        }

        public FlowHostConnectionStatusEventArgs(FlowHostConnectionStatus data) : this()
        {
            Data = data;
        }
    }

    public class FnKeyStateChangeEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The Fn key, backlight, Fn device list and Fn compatibility args each hold one payload in
        /// a public field named after its type.
        /// </summary>
        public FnKeyState FnKeyState;

        public FnKeyStateChangeEventArgs()
        {
            RoutedEvent = MainWindow.FnKeyStateChangeUpdatedEvent;
        }

        public FnKeyStateChangeEventArgs(FnKeyState fnKeyState) : this()
        {
            FnKeyState = fnKeyState;
        }
    }

    public class BacklightStateChangeEventArgs : RoutedEventArgs
    {
        public BacklightState BacklightState;

        public BacklightStateChangeEventArgs()
        {
            RoutedEvent = MainWindow.BacklightStateChangeUpdatedEvent;
        }

        public BacklightStateChangeEventArgs(BacklightState backlightState) : this()
        {
            BacklightState = backlightState;
        }
    }

    public class PluginNotInstalledClickedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The lower-case field holds the navigation destination the caller passes. It is set only
        /// through the second constructor.
        /// </summary>
        public DeviceNavDestinations navTo;

        public PluginNotInstalledClickedEventArgs()
        {
            RoutedEvent = MainWindow.PluginNotInstalledClickedEvent;
        }

        public PluginNotInstalledClickedEventArgs(DeviceNavDestinations _navTo) : this()
        {
            navTo = _navTo;
        }
    }

    public class FnDeviceListChangeEventArgs : RoutedEventArgs
    {
        public FnDeviceList FnDeviceList;

        public FnDeviceListChangeEventArgs()
        {
            RoutedEvent = MainWindow.FnDeviceListChangeUpdatedEvent;
        }

        public FnDeviceListChangeEventArgs(FnDeviceList fnDeviceList) : this()
        {
            FnDeviceList = fnDeviceList;
        }
    }

    public class FnKeyCompatibilityChangeEventArgs : RoutedEventArgs
    {
        public FnKeyCompatibility FnKeyCompatibility;

        public FnKeyCompatibilityChangeEventArgs()
        {
            RoutedEvent = MainWindow.FnKeyCompatibilityChangeUpdatedEvent;
        }

        public FnKeyCompatibilityChangeEventArgs(FnKeyCompatibility fnKeyCompatibility) : this()
        {
            FnKeyCompatibility = fnKeyCompatibility;
        }
    }
    public class PluginInstalationStateEventArgs : RoutedEventArgs
    {
        public string Guid { get; set; }
        /// <summary>
        /// The spelling "Instalation" in the class, the property type and the routed event name
        /// must match exactly when referenced elsewhere.
        /// </summary>
        public PluginInstalationState State { get; set; }

        public PluginInstalationStateEventArgs()
        {
            RoutedEvent = MainWindow.PluginInstalationStateEvent;
        }

        public PluginInstalationStateEventArgs(string guid, PluginInstalationState state) : this()
        {
            Guid = guid;
            State = state;
        }
    }
	
    public class PluginListChangeEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Unlike the field-based wrappers above, from here on the payload is exposed as a
        /// property, so WPF bindings can target it.
        /// </summary>
        public PluginList PluginList { get; set; }

        public PluginListChangeEventArgs()
        {
            RoutedEvent = MainWindow.PluginListChangeEvent;
        }

        public PluginListChangeEventArgs(PluginList pluginList) : this()
        {
            PluginList = pluginList;
        }
    }

    public class UserLoginWithEmailResponseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Each account and cloud response class below wraps one response message in a Data
        /// property. The email login uses a specific UserLoginResponseMessage, while social login,
        /// account creation, logout, password reset and verification share
        /// GenericHttpResponseMessage.
        /// </summary>
        public UserLoginResponseMessage Data { get; set; }

        public UserLoginWithEmailResponseEventArgs()
        {
            RoutedEvent = MainWindow.UserLoginWithEmailUpdateEvent;
        }

        public UserLoginWithEmailResponseEventArgs(UserLoginResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class UserLoginWithSocialResponseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Several classes below share GenericHttpResponseMessage as their payload. Only the routed
        /// event tells a handler which request the response belongs to.
        /// </summary>
        public GenericHttpResponseMessage Data { get; set; }

        public UserLoginWithSocialResponseEventArgs()
        {
            RoutedEvent = MainWindow.UserLoginWithSocialUpdateEvent;
        }

        public UserLoginWithSocialResponseEventArgs(GenericHttpResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class UserCreateAccountResponseEventArgs : RoutedEventArgs
    {
        public GenericHttpResponseMessage Data { get; set; }

        public UserCreateAccountResponseEventArgs()
        {
            RoutedEvent = MainWindow.UserCreateAccountUpdateEvent;
        }

        public UserCreateAccountResponseEventArgs(GenericHttpResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class UserLocaleResponseEventArgs : RoutedEventArgs
    {
        public UserLocaleResponseMessage Data { get; set; }

        public UserLocaleResponseEventArgs()
        {
            RoutedEvent = MainWindow.UserLocaleUpdateEvent;
        }

        public UserLocaleResponseEventArgs(UserLocaleResponseMessage data) : this()
        {
            Data = data;
        }

    }

    public class GetUserInfoResponseEventArgs : RoutedEventArgs
    {
        public UserInfoResponseMessage Data { get; set; }

        public GetUserInfoResponseEventArgs()
        {
            RoutedEvent = MainWindow.GetUserInfoUpdateEvent;
        }

        public GetUserInfoResponseEventArgs(UserInfoResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class UserLogoutResponseEventArgs : RoutedEventArgs
    {
        public GenericHttpResponseMessage Data { get; set; }

        public UserLogoutResponseEventArgs()
        {
            RoutedEvent = MainWindow.UserLogoutUpdateEvent;
        }

        public UserLogoutResponseEventArgs(GenericHttpResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class UserForgotPasswordResponseEventArgs : RoutedEventArgs
    {
        public GenericHttpResponseMessage Data { get; set; }

        public UserForgotPasswordResponseEventArgs()
        {
            RoutedEvent = MainWindow.UserForgotPasswordUpdateEvent;
        }

        public UserForgotPasswordResponseEventArgs(GenericHttpResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class UserSendVerificationResponseEventArgs : RoutedEventArgs
    {
        public GenericHttpResponseMessage Data { get; set; }
        
        public UserSendVerificationResponseEventArgs()
        {
            // Binds to UserResendVerificationEmailUpdateEvent, even though the class is named for
            // sending verification.
            RoutedEvent = MainWindow.UserResendVerificationEmailUpdateEvent;
        }

        public UserSendVerificationResponseEventArgs(GenericHttpResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class ValidateUserResponseEventArgs : RoutedEventArgs
    {
        public UserVerifyStatusResponseMessage Data { get; set; }

        public ValidateUserResponseEventArgs()
        {
            RoutedEvent = MainWindow.ValidateUserUpdateEvent;
        }

        public ValidateUserResponseEventArgs(UserVerifyStatusResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class DeviceBackupResponseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The backup, backup list, restore and restore plugin list responses each bind to their
        /// own routed event and pass their message through unchanged.
        /// </summary>
        public GenericHttpResponseMessage Data { get; set; }

        public DeviceBackupResponseEventArgs()
        {
            RoutedEvent = MainWindow.DeviceBackupUpdateEvent;
        }

        public DeviceBackupResponseEventArgs(GenericHttpResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class GetDeviceBackupListResponseEventArgs : RoutedEventArgs
    {
        public DeviceBackupListResponseMessage Data { get; set; }

        public GetDeviceBackupListResponseEventArgs()
        {
            RoutedEvent = MainWindow.GetDeviceBackupListUpdateEvent;
        }

        public GetDeviceBackupListResponseEventArgs(DeviceBackupListResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class GetRestoreDeviceResponseEventArgs : RoutedEventArgs
    {
        public DeviceRestoreResponseMessage Data { get; set; }

        public GetRestoreDeviceResponseEventArgs()
        {
            RoutedEvent = MainWindow.GetRestoreDeviceResponseUpdateEvent;
        }

        public GetRestoreDeviceResponseEventArgs(DeviceRestoreResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class GetRestorePluginListResponseEventArgs : RoutedEventArgs
    {
        public RestorePluginListResponseMessage Data { get; set; }

        public GetRestorePluginListResponseEventArgs()
        {
            RoutedEvent = MainWindow.GetRestorePluginListResponseUpdateEvent;
        }

        public GetRestorePluginListResponseEventArgs(RestorePluginListResponseMessage data) : this()
        {
            Data = data;
        }
    }

    public class GetEmailSubscriptionStatusResponseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Like every wrapper here, the constructor stores the message reference without checking
        /// it for null. Handlers must allow for Data being null.
        /// </summary>
        public EmailSubscriptionStatusResponseMessage Data { get; set; }

        public GetEmailSubscriptionStatusResponseEventArgs()
        {
            RoutedEvent = MainWindow.GetEmailSubscriptionStatusResponseUpdateEvent;
        }

        public GetEmailSubscriptionStatusResponseEventArgs(EmailSubscriptionStatusResponseMessage data) : this()
        {
            Data = data;
        }
    }
}
