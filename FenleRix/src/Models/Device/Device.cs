namespace FenleRix.Models.Device
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Globalization;
    using System.Threading;
    using Calbelia;
    using LanbeTro;
    using LanbeTro.Models;
    using FenleRix.Models.Device.Features;

    /// <summary>
    /// Implements a factory for serializing and deserializing device model.
    /// </summary>
    public class DeviceFactory
    {
        /// <summary>
        /// Compared as exact strings with DeviceIdAsHexString, so entries must use its format: a
        /// lowercase 0x prefix and no padding.
        /// </summary>
        private static readonly List<string> devices_to_add_appSpecificPointScrollSettings = new List<string>()
        {
            {"0x6b023"},
            {"0x6b025"},
            {"0x6b01d"},
            {"0x2b028"},
            {"0x2b02d"},
            {"0x2b030"},
        };

        /// <summary>
        /// Creates the device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>Device object deserialized from the xml file.</returns>
        public static Device CreateDevice(uint deviceId, bool onlyDefaults = false)
        {
            string filename = "";

            // This id has its own folder with a _3 suffix; every other id uses "<hex>\<hex>" in
            // lowercase without a prefix.
            if(deviceId == 441275)
            {
                filename = "6b018_3\\6b018_3";
            }
            else
            {
                filename = string.Format("{0:x}\\{1:x}", deviceId, deviceId);
            }

            Device device = null;
            // Tries up to 5 times, 400 ms apart, so a missing file blocks the caller for about 2 s
            // before null is returned. The loop stops as soon as either folder yields a device.
            for (int i = 0; (device == null) && (i < 5); ++i)
            {
                // With onlyDefaults set, common application data is skipped and only the factory
                // copy under common program files is loaded.
                if (!onlyDefaults)
                    device = ModelFactory<Device>.CreateModel(filename, new string[] { SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonApplicationData) });
                if (device == null)
                {
                    GarlanixTracer.TraceError(string.Format ("[Error] Could not find the device xml in the program data."));
                    device = ModelFactory<Device>.CreateModel(filename, new string[] { SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFilesCommon) });
                }
                if(device == null)
                {
                    Thread.Sleep(400);
                }
            }            


            if (device != null)
            {
                bool appProfilesEnabled = false;
                // Throws if the file had no appsettings element, which leaves AppSettings null.
                foreach (Parameter param in device.AppSettings)
                {
                    if (param.Name.Equals("appProfilesEnabled"))
                    {
                        appProfilesEnabled = true;
                    }
                }
                // Ensures appProfilesEnabled exists, defaulting to "0", without overwriting a
                // value that was loaded.
                if (device.AppSettings.Count < 1 || !appProfilesEnabled)
                {
                    device.AppSettings.Add(new Parameter("appProfilesEnabled", "0"));
                }

                //For later generation devices that doesn't specify appSpecificPointScrollSettings at device factory defaults, write it into the xml.
                if (devices_to_add_appSpecificPointScrollSettings.Contains(device.DeviceIdAsHexString))
                {
                    bool appSpecificPointScrollSettingsAvailable = false;
                    foreach (Parameter param in device.AppSettings)
                    {
                        if (param.Name.Equals("appSpecificPointScrollSettings"))
                        {
                            appSpecificPointScrollSettingsAvailable = true;
                        }
                    }
                    
                    if(device.AppSettings.Count < 1 || !appSpecificPointScrollSettingsAvailable)
                    {
                        // The default "-1" is added only when the setting is missing.
                        device.AppSettings.Add(new Parameter("appSpecificPointScrollSettings", "-1"));
                    }
                }

                // Ensures showFlowTutorial exists, defaulting to "1".
                if (device.AppSettings.FirstOrDefault(x => x.Name.Equals("showFlowTutorial")) == null)
                {
                    device.AppSettings.Add(new Parameter("showFlowTutorial", "1"));
                }
            }
            return device;
        }

        /// <summary>
        /// Loads a saved profile by guid from common application data only, with no retry and no
        /// defaults added.
        /// </summary>
        public static Device CreateDevice(uint deviceId, string guid)
        {
            string filename = "";

            if (deviceId == 441275)
            {
                filename = string.Format("6b018_3\\Profiles\\{0}", guid);
            }
            else
            {
                filename = string.Format("{0:x}\\Profiles\\{1}", deviceId, guid);
            }
            Device device =  ModelFactory<Device>.CreateModel(filename, new string[] { SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonApplicationData) });
            return device;
        }

        public static bool SerializeDevice(Device device, bool isBackupFile=false)
        {
            bool ret = false;
            if (device == null)
            {
                return ret;
            }
            string filename = "";
            
            // Only this id with extended id 3 is saved to a folder with the _3 suffix. It shares
            // the folder name that the load path uses for id 441275.
            if (device.DeviceId == 438296 && device.ExtendedId == 3)
            {
                // ExtendedId is passed but not used by the format; the suffix is a literal "_3".
                filename = string.Format("{0:x}_3", device.DeviceId, device.ExtendedId);
            }
            else
            {
                filename = string.Format("{0:x}", device.DeviceId);
            }

            string location = string.Format("{0}\\{1}", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonApplicationData), filename);
            ret = ModelFactory<Device>.SerializeModel(device, filename, location, isBackupFile);
            return ret;
        }

        public static bool SerializeDevice(Device device, string guid)
        {
            // With no guid, the main device file is saved instead of a profile.
            if(string.IsNullOrEmpty(guid))
            {
                return SerializeDevice(device);
            }

            if (device == null)
            {
                return false;
            }

            string filename = string.Format("{0:x}", device.DeviceId);
            if(device.ExtendedId == 3 && device.DeviceId == 438296)
            {
                filename += "_3";
            }

            string location = string.Format("{0}\\{1}\\Profiles", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonApplicationData), filename );
            return ModelFactory<Device>.SerializeModel(device, guid, location, false);
        }
    }

    /// <summary>
    /// Encapsulates a device model. This class is serialized and deserialized to/from device xml file.
    /// </summary>
    [XmlRoot("device", IsNullable = false)]
    public class Device
    {
        [XmlAnyAttribute]
        public XmlAttribute[] OptionalAttributes;

        /// <summary>
        /// Gets or sets the device name.
        /// </summary>
        /// <value>
        /// The device name.
        /// </value>
        [XmlAttribute("name")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the device Serial Number.
        /// </summary>
        /// <value>
        /// The device Serial Number or device path.
        /// </value>
        [XmlAttribute("serial_number")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the fw version.
        /// </summary>
        /// <value>
        /// The fw version.
        /// </value>
        [XmlAttribute("fwversion")]
        public string FwVersion { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        [XmlAttribute("image")]
        public string DeviceImage { get; set; }

        /// <summary>
        /// Gets or sets the device id as uint.
        /// </summary>
        /// <value>
        /// The device id as uint.
        /// </value>
        [XmlIgnore]
        public uint DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the device id as hex string.
        /// </summary>
        /// <value>
        /// The device id as hex string.
        /// </value>
        [XmlAttribute("id")]
        public string DeviceIdAsHexString
        {
            get
            {
                // Unpadded lowercase hex, e.g. "0x6b023". The list of devices above matches
                // against this exact text.
                return string.Format("0x{0:x}", DeviceId);
            }
            set
            {
                string temp = value;
                if (temp.StartsWith("0x"))
                {
                    temp = temp.Substring(2, temp.Length - 2);
                }
                // Throws on non-hex input; unlike Task, the id here is unsigned.
                DeviceId = uint.Parse(temp, NumberStyles.HexNumber);
            }
        }

        /// <summary>
        /// Gets or sets the extended id.
        /// </summary>
        /// <value>
        /// The extended id.
        /// </value>
        [XmlAttribute("extendedid")]
        public uint ExtendedId { get; set; }

        /// <summary>
        /// Gets or sets the type of the connection.
        /// </summary>
        /// <value>
        /// The type of the connection.
        /// </value>
        [XmlAttribute("bustype")]
        public byte ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>
        /// The type of the device.
        /// </value>
        [XmlAttribute("devicetype")]
        public byte DeviceType { get; set; }

        [XmlAttribute("fresh")]
        public string Fresh { get; set; }

        /// <summary>
        /// Gets or sets the features.
        /// </summary>
        /// <value>
        /// The features.
        /// </value>
        [XmlArray("features")]
        public List<Feature> Features { get; set; }

        /// <summary>
        /// Gets or sets the application settings.
        /// </summary>
        /// <value>
        /// The application settings.
        /// </value>
        [XmlArray("appsettings")]
        public List<Parameter> AppSettings { get; set; }
    }
}
