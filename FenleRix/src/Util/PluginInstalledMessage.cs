/*
 * Holds a device number and a profile string, and no constructor sets an id.
 */
namespace FenleRix.Util
{
    public class PluginInstalledMessage : MessageBase
    {
        public uint device_id;
        public string profile_id;
    }
}
