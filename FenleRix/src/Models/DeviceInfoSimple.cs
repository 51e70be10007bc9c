namespace FenleRix.Models
{
    /// <summary>
    /// A device by id and name only, as the manager lists the devices that can share the Fn key
    /// and as the add-device lists show them.
    /// </summary>
    public class DeviceInfoSimple
    {
        public DeviceInfoSimple()
        {
        }

        public DeviceInfoSimple(uint deviceId, string deviceName)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }

        public uint DeviceId { get; set; }

        public string DeviceName { get; set; }

        public override string ToString()
        {
            return DeviceName;
        }
    }
}
