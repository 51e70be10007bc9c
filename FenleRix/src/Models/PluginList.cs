/*
 * Holds an array of plugin entries and looks one up by profile id.
 */
namespace FenleRix.Models
{
    public class PluginList
    {
        public PluginList.Plugin[] plugins;

        /// <summary>
        /// Scans the array in order using ordinal string equality and returns the first match.
        /// Returns null when the array is null or nothing matches.
        /// </summary>
        public PluginList.Plugin FindPlugin(string profile_id)
        {
            if (this.plugins != null)
            {
                foreach (PluginList.Plugin plugin in this.plugins)
                {
                    if (plugin.profile_id == profile_id)
                        return plugin;
                }
            }
            return null;
        }

        public class Plugin
        {
            public string profile_id;
            public bool native;
            public bool signed;
        }
    }
}
