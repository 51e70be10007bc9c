using System;
using System.Collections.Generic;
using System.IO;
using Calbelia;
using LanbeTro.Models;

namespace LanbeTro.Helpers
{
    public static class PluginHelper
    {
        /// <summary>
        /// True when the plugin is known and has a tools manifest with a tool list for the device.
        /// </summary>
        public static bool ContainsToolsData(Dictionary<string, PluginApplication> plugins, string pluginGuid, uint deviceId)
        {
            PluginApplication plugin;
            PluginDevice device;

            if (plugins == null || string.IsNullOrEmpty(pluginGuid) || !plugins.TryGetValue(pluginGuid, out plugin) ||
                plugin == null || plugin.Devices == null || !plugin.Devices.TryGetValue(deviceId, out device) || device == null)
            {
                return false;
            }

            return device.Tools != null && device.Tools.PluginTools != null;
        }

        /// <summary>
        /// Full path of a plugin image. A path that starts with SpecialFolder.PluginsKeyword is under
        /// the plugin directory; another relative path is under the plugin's own folder
        /// (&lt;pluginDirectory&gt;\&lt;pluginGuid&gt;); a rooted path is kept. Null or empty gives
        /// null.
        /// </summary>
        public static string GetLowResolutionImagePath(string pluginDirectory, string pluginGuid, string imageFilePath)
        {
            if (string.IsNullOrWhiteSpace(imageFilePath))
            {
                return null;
            }

            if (imageFilePath.StartsWith(SpecialFolder.PluginsKeyword, StringComparison.OrdinalIgnoreCase))
            {
                return String.Format("{0}\\{1}", pluginDirectory, imageFilePath.Substring(SpecialFolder.PluginsKeyword.Length));
            }

            if (Path.IsPathRooted(imageFilePath))
            {
                return imageFilePath;
            }

            return String.Format("{0}\\{1}\\{2}", pluginDirectory, pluginGuid, imageFilePath.TrimStart('\\'));
        }
    }
}
