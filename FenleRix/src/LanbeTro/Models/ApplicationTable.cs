using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calbelia;
using FenleRix.Models;

namespace LanbeTro.Models
{
    /// <summary>
    /// Representation of apptable.xml in the user folder: the applications that have their own
    /// profile. Icon paths under the plugin folder are stored as SpecialFolder.PluginsKeyword
    /// followed by the relative part (see CoreViewModel.SerializeApplicationTable).
    /// </summary>
    [XmlRoot("apptable", IsNullable = false)]
    public class ApplicationTable
    {
        /// <summary>
        /// Gets or sets the application entries, one app element each.
        /// </summary>
        [XmlElement("app")]
        public List<AppTableEntry> AppEntries { get; set; } = new List<AppTableEntry>();

        /// <summary>
        /// Copies the table and each of its entries, so a change to the copy's entries leaves this
        /// table as it is.
        /// </summary>
        public ApplicationTable Clone()
        {
            ApplicationTable copy = new ApplicationTable();

            foreach (AppTableEntry entry in AppEntries)
            {
                copy.AppEntries.Add(new AppTableEntry
                {
                    Id = entry.Id,
                    Executable = entry.Executable,
                    Name = entry.Name,
                    IconPath = entry.IconPath
                });
            }

            return copy;
        }

        /// <summary>
        /// Read apptable.xml from the user folder and turn the stored plugin-relative icon paths
        /// back into real paths. With no readable file the table is empty, as before the first
        /// application profile is added.
        /// </summary>
        public static ApplicationTable ReloadApplicationTable()
        {
            GarlanixTracer.TraceInformation("ApplicationTable.ReloadApplicationTable()");

            ApplicationTable table = ModelFactory<ApplicationTable>.CreateModel("apptable", SpecialFolder.UserPath);
            if (table == null)
            {
                return new ApplicationTable();
            }

            var pluginsFolder = DirectoryHelper.GetPluginDirectory();
            foreach (var entry in table.AppEntries)
            {
                if (entry.IconPath != null && entry.IconPath.StartsWith(SpecialFolder.PluginsKeyword, StringComparison.InvariantCultureIgnoreCase))
                {
                    entry.IconPath = string.Format(@"{0}\{1}", pluginsFolder, entry.IconPath.Substring(SpecialFolder.PluginsKeyword.Length));
                }
            }

            return table;
        }
    }

    /// <summary>
    /// One application with a profile. Id is the profile guid that names the device profile
    /// files (DeviceFactory.CreateDevice(deviceId, guid)).
    /// </summary>
    [XmlType("app")]
    public class AppTableEntry
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("exe")]
        public string Executable { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("icon")]
        public string IconPath { get; set; }
    }
}
