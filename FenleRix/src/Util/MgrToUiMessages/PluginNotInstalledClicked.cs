namespace FenleRix.Util.MgrToUiMessages
{
    /// <summary>
    /// Sent when the user clicks a plugin that is not installed; destination names the device
    /// screen to open.
    /// </summary>
    public class PluginNotInstalledClicked : MessageBase
    {
        public DeviceNavDestinations destination;
    }
}
