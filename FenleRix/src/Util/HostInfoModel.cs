namespace FenleRix.Util
{
    /// <summary>
    /// One Easy-Switch host channel of a device, as listed in the host-switch area of the
    /// assignment panels (built from MainWindow.HostSwitchDict in TaskHostInfoUpdate).
    /// </summary>
    public class HostInfoModel
    {
        public uint DeviceId { get; private set; }

        /// <summary>
        /// Zero-based channel index, as current_host and cookies use it.
        /// </summary>
        public int HostIndex { get; private set; }

        public string HostName { get; private set; }

        /// <summary>
        /// The panels also hand over the window and whether the channel is the current or a paired
        /// one; nothing reads those, so they are not kept.
        /// </summary>
        public HostInfoModel(MainWindow coreWindow, uint deviceId, int hostIndex, string hostName, bool isCurrentHost, bool isPaired)
        {
            DeviceId = deviceId;
            HostIndex = hostIndex;
            HostName = hostName;
        }

        /// <summary>
        /// The host list has no item template, so the channel shows its name.
        /// </summary>
        public override string ToString()
        {
            return HostName;
        }
    }
}
