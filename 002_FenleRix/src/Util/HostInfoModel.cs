namespace FenleRix.Util
{
    /// <summary>
    /// One Easy-Switch host channel of a device, as listed in the host-switch area of the
    /// assignment panels (built from MainWindow.HostSwitchDict in TaskHostInfoUpdate).
    /// </summary>
    public class HostInfoModel
    {
        private readonly MainWindow _coreWindow;

        public uint DeviceId { get; private set; }

        /// <summary>
        /// Zero-based channel index, as current_host and cookies use it.
        /// </summary>
        public int HostIndex { get; private set; }

        public string HostName { get; private set; }

        public bool IsCurrentHost { get; private set; }

        /// <summary>
        /// True when the channel is the current one or a computer is paired on it (non-zero cookie).
        /// </summary>
        public bool IsPaired { get; private set; }

        public HostInfoModel(MainWindow coreWindow, uint deviceId, int hostIndex, string hostName, bool isCurrentHost, bool isPaired)
        {
            _coreWindow = coreWindow;
            DeviceId = deviceId;
            HostIndex = hostIndex;
            HostName = hostName;
            IsCurrentHost = isCurrentHost;
            IsPaired = isPaired;
        }

        /// <summary>
        /// Asks the main window to clear this channel (it confirms through its modal first).
        /// </summary>
        public void ClearChannel()
        {
            _coreWindow.ClearHostChannel(this);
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
