using System;
using System.Collections.Generic;
using System.IO;
using Calbelia;
using FenleRix.Models.Assignments;
using LanbeTro.Helpers;
using Newtonsoft.Json;

namespace LanbeTro.Models
{
    /// <summary>
    /// Reads the manifests of the installed plugins, one subfolder per profile guid under the
    /// plugin folder, and answers what they set for a device. A device's tools come from the
    /// user's saved copy ("&lt;UserPath&gt;\plugins\&lt;guid&gt;\&lt;device id hex&gt;\tools.json") when
    /// there is one. A missing or broken manifest is traced and left out.
    /// </summary>
    public class PluginApplicationScanner
    {
        private const string DefaultLanguageCode = "en";

        /// <summary>
        /// Plugins by profile guid.
        /// </summary>
        public Dictionary<string, PluginApplication> PluginDictionary { get; private set; } = new Dictionary<string, PluginApplication>();

        /// <summary>
        /// Scan the plugin folder (DirectoryHelper.GetPluginDirectory) for manifests.
        /// </summary>
        public PluginApplicationScanner(string pluginDirectory)
        {
            GarlanixTracer.TraceInformation(string.Format("PluginApplicationScanner - scanning {0}", pluginDirectory));

            if (!Directory.Exists(pluginDirectory))
            {
                return;
            }

            foreach (string folder in Directory.GetDirectories(pluginDirectory))
            {
                string guid = Path.GetFileName(folder);
                string path = string.Format(@"{0}\manifest.json", folder);

                if (!File.Exists(path))
                {
                    continue;
                }

                try
                {
                    PluginApplication plugin = JsonConvert.DeserializeObject<PluginApplication>(File.ReadAllText(path));
                    if (plugin == null || plugin.Devices == null)
                    {
                        continue;
                    }

                    foreach (var device in plugin.Devices)
                    {
                        if (device.Value.Tools != null)
                        {
                            device.Value.Tools.ProfileId = guid;
                        }
                    }

                    PluginDictionary[guid] = plugin;

                    foreach (uint deviceId in plugin.Devices.Keys)
                    {
                        UpdatePluginToolsManifestFromFile(guid, deviceId);
                    }
                }
                catch (Exception ex)
                {
                    GarlanixTracer.TraceError(string.Format("PluginApplicationScanner - {0}: {1}", path, ex.Message));
                }
            }
        }

        /// <summary>
        /// Returns what the plugin of the profile sets for the device, or null.
        /// </summary>
        public PluginDevice GetPluginDeviceByGuid(uint deviceId, string guid)
        {
            PluginApplication plugin;
            PluginDevice device;

            if (string.IsNullOrEmpty(guid) || !PluginDictionary.TryGetValue(guid, out plugin))
            {
                return null;
            }

            return plugin.Devices.TryGetValue(deviceId, out device) ? device : null;
        }

        /// <summary>
        /// True when the profile's application has a plugin that names this device.
        /// </summary>
        public bool IsPluginSupportedApplicationForDevice(uint deviceId, string guid)
        {
            return GetPluginDeviceByGuid(deviceId, guid) != null;
        }

        /// <summary>
        /// Returns the core task whose id is the plugin task's WinId, or null when defaults.xml has
        /// none.
        /// </summary>
        public Task GetTaskFromCoreDefaults(List<Task> coreTasks, PluginTask pluginTask)
        {
            if (coreTasks == null || pluginTask == null)
            {
                return null;
            }

            uint taskId = NumberHelper.ConvertHexStringToUint(pluginTask.WinId);
            return coreTasks.Find(t => (uint)t.TaskId == taskId);
        }

        /// <summary>
        /// Returns the plugin's text for a task or tool option name in the UI language, or an
        /// empty string. With useDefaultLanguage, a name the UI language lacks is looked up in
        /// English.
        /// </summary>
        public string GetPluginTranslationString(string guid, string name, bool useDefaultLanguage = true)
        {
            PluginApplication plugin;

            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name) ||
                !PluginDictionary.TryGetValue(guid, out plugin) || plugin.Translations == null)
            {
                return string.Empty;
            }

            string text = GetTranslation(plugin, CultureHelper.Instance.CultureObject.LanguageCode, name);
            if (string.IsNullOrEmpty(text) && useDefaultLanguage)
            {
                text = GetTranslation(plugin, DefaultLanguageCode, name);
            }

            return text ?? string.Empty;
        }

        /// <summary>
        /// Save the user's copy of a device's plugin tools (e.g. changed tool options).
        /// </summary>
        public bool SavePluginManifestToUserSettings(PluginToolsManifest manifest, uint deviceId)
        {
            GarlanixTracer.TraceInformation(string.Format("PluginApplicationScanner.SavePluginManifestToUserSettings - {0}, device {1:x}", manifest?.ProfileId, deviceId));

            if (manifest == null || string.IsNullOrEmpty(manifest.ProfileId))
            {
                return false;
            }

            try
            {
                string folder = GetUserToolsFolder(manifest.ProfileId, deviceId);
                Directory.CreateDirectory(folder);
                File.WriteAllText(string.Format(@"{0}\tools.json", folder), JsonConvert.SerializeObject(manifest, Formatting.Indented));
                return true;
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("PluginApplicationScanner.SavePluginManifestToUserSettings - {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Take a device's plugin tools from the user's saved copy, e.g. after a restore wrote it.
        /// Without a readable copy the tools stay as they are.
        /// </summary>
        public void UpdatePluginToolsManifestFromFile(string profileId, uint deviceId)
        {
            PluginDevice device = GetPluginDeviceByGuid(deviceId, profileId);
            string path = string.Format(@"{0}\tools.json", GetUserToolsFolder(profileId, deviceId));

            if (device == null || !File.Exists(path))
            {
                return;
            }

            try
            {
                PluginToolsManifest tools = JsonConvert.DeserializeObject<PluginToolsManifest>(File.ReadAllText(path));
                if (tools != null)
                {
                    tools.ProfileId = profileId;
                    device.Tools = tools;
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("PluginApplicationScanner.UpdatePluginToolsManifestFromFile - {0}: {1}", path, ex.Message));
            }
        }

        private static string GetUserToolsFolder(string profileId, uint deviceId)
        {
            return string.Format(@"{0}\plugins\{1}\{2:x}", SpecialFolder.UserPath, profileId, deviceId);
        }

        private static string GetTranslation(PluginApplication plugin, string languageCode, string name)
        {
            Dictionary<string, string> strings;
            string text;

            if (languageCode == null || !plugin.Translations.TryGetValue(languageCode, out strings) || strings == null)
            {
                return null;
            }

            return strings.TryGetValue(name, out text) ? text : null;
        }
    }
}
