/*
 * Value sets for device data in the IPC layer: battery level and charge state, connection and
 * device kinds, Flow discovery outcome, pairing lock state and errors, and pairing methods.
 */
namespace FenleRix.IPC.Types
{
    public enum BatteryLevel
    {
        Critical = 0,
        Low = 1,
        Good = 2,
        Full = 3,
    }

    /// <summary>
    /// Unknown sits at 255, apart from 0 to 9, so casting any value from 10 to 254 gives an unnamed
    /// value, not Unknown.
    /// </summary>
    public enum BatteryStatus
    {
        Discharging = 0,
        Recharging = 1,
        Charge = 2,
        ChargeComplete = 3,
        RechargingBelowOptimalSpeed = 4,
        InvalidBatteryType = 5,
        ThermalError = 6,
        OtherChargingError = 7,
        StartChargingAndDisconnectRF = 8,
        Invalid = 9,
        Unknown = 255,
    }

    /// <summary>
    /// Only Discharging (0) and ChargeComplete (3) match BatteryStatus by both number and name, so
    /// a plain cast between the two enums can change meaning.
    /// </summary>
    public enum ChargingStatus
    {
        Discharging = 0,
        Charging = 1,
        ChargingSlowRate = 2,
        ChargeComplete = 3,
        ChargeError = 4,
        WirelessCharging = 5,
    }

    /// <summary>
    /// Unknown is last (5), so default(ConnectionType) is USB; likewise DeviceType defaults to
    /// Keyboard, not Unknown.
    /// </summary>
    public enum ConnectionType : byte
    {
        USB = 0,
        Unifying = 1,
        Bluetooth = 2,
        BLE = 3,
        BleOverHid = 4,
        Unknown = 5,
    }

    public enum DeviceType : byte
    {
        Keyboard = 0,
        RemoteControl = 1,
        NumericKeypad = 2,
        Mouse = 3,
        Touchpad = 4,
        Trackball = 5,
        Presenter = 6,
        Receiver = 7,
        Unknown = 8,
    }

    /// <summary>
    /// Extended ids for battery reports. A window-message battery report carries no extended id,
    /// so it is reported as Mux, the plain extended id 0 that the pipe messages default to.
    /// </summary>
    public static class EBatteryKind
    {
        public const uint Mux = 0u;
    }

    public enum Flow_Status
    {
        host_found = 0,
        timeout = 1,
    }

    public enum OpenLockError
    {
        NoError = 0,
        Timeout = 1,
        UnsupportedDevice = 2,
        TooManyDevices = 3,
        ReceiverOutOfOTPMemory = 4,
        DeviceOutOfOTPMemory = 5,
        ConnectionSequenceTimeout = 6,
    }

    public enum OpenLockState
    {
        Closed = 0,
        Open = 1,
    }

    public enum PairingMethodType : byte
    {
        BlePro = 0,
        Unifying = 1,
        UnifyingReady = 2,
    }
}
