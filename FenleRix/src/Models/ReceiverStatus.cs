using FenleRix.IPC.Types;

namespace FenleRix.Models
{
    /// <summary>
    /// A receiver the manager reported in a device arrival, keyed by its slot (UniqueId). Receivers
    /// never enter the device lists; the window counts them for the add-device choices.
    /// </summary>
    public class ReceiverStatus
    {
        public string UniqueId { get; set; }

        public uint DeviceId { get; set; }

        public string DeviceName { get; set; }

        public string SerialNumber { get; set; }

        public DeviceType DeviceType { get; set; }

        public ConnectionType ConnectivityType { get; set; }

        public PairingMethodType PairingType { get; set; }

        public bool IsAvailable { get; set; }

        public bool IsKirosOwned { get; set; }
    }
}
