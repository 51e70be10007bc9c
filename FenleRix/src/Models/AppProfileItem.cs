namespace FenleRix.Models
{
    /// <summary>
    /// One entry of a device page's profile list: the default profile, an application's profile
    /// (UniqueId is the profile guid of the app table entry) or the entry that adds an
    /// application.
    /// </summary>
    public class AppProfileItem
    {
        public AppProfileItemType Type { get; set; }

        /// <summary>
        /// The profile guid; empty for the default profile, whose panels edit the device file.
        /// </summary>
        public string UniqueId { get; set; }

        public string Name { get; set; }
    }
}
