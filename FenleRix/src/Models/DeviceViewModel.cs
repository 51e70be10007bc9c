using System.Collections.Generic;
using FenleRix.Models.Device;
using LanbeTro;

namespace FenleRix.Models
{
    /// <summary>
    /// The models of one device that its page and panels edit: the device file, its factory
    /// defaults, and one device model per application profile (null when the profile's file could
    /// not be read).
    /// </summary>
    public class DeviceViewModel
    {
        /// <summary>
        /// Load the device, its factory defaults and the given application profiles.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="guids">The profile guids of the applications with a profile.</param>
        public DeviceViewModel(uint deviceId, List<string> guids)
        {
            GarlanixTracer.TraceInformation(string.Format("DeviceViewModel - Device:{0:x}", deviceId));

            DeviceId = deviceId;
            AppProfileDict = new Dictionary<string, Models.Device.Device>();

            ReloadDevice();
            DefaultDevice = DeviceFactory.CreateDevice(deviceId, onlyDefaults: true);

            if (guids != null)
            {
                foreach (string guid in guids)
                {
                    ReloadAppProfile(guid);
                }
            }
        }

        public uint DeviceId { get; private set; }

        /// <summary>
        /// Gets the device model as the user set it.
        /// </summary>
        public Models.Device.Device Device { get; private set; }

        /// <summary>
        /// Gets the factory defaults of the device.
        /// </summary>
        public Models.Device.Device DefaultDevice { get; private set; }

        /// <summary>
        /// Gets the device models of the application profiles by profile guid.
        /// </summary>
        public Dictionary<string, Models.Device.Device> AppProfileDict { get; private set; }

        public string DeviceName
        {
            get { return Device?.DeviceName; }
        }

        public string FirmwareVersion
        {
            get { return Device?.FwVersion; }
        }

        public string SerialNumber
        {
            get { return Device?.SerialNumber; }
        }

        /// <summary>
        /// Read the device model again, e.g. after the manager changed its settings.
        /// </summary>
        public void ReloadDevice()
        {
            GarlanixTracer.TraceInformation(string.Format("DeviceViewModel.ReloadDevice - Device:{0:x}", DeviceId));
            Device = DeviceFactory.CreateDevice(DeviceId);
        }

        /// <summary>
        /// Read an application profile's device model again.
        /// </summary>
        public void ReloadAppProfile(string guid)
        {
            GarlanixTracer.TraceInformation(string.Format("DeviceViewModel.ReloadAppProfile - Device:{0:x}, Profile:{1}", DeviceId, guid));
            AppProfileDict[guid] = DeviceFactory.CreateDevice(DeviceId, guid);
        }
    }
}
