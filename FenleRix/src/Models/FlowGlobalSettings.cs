using System.ComponentModel;
using FenleRix.Util.MgrToUiMessages;

namespace FenleRix.Models
{
    /// <summary>
    /// The Flow settings of one unit shown on the device page: the global_settings of the
    /// manager's Flow frame, with the unit's current host, as bindable properties.
    /// </summary>
    public class FlowGlobalSettings : INotifyPropertyChanged
    {
        private bool _isFlowEnabled;
        private bool _isClipboardSync;
        private bool _isHotCornersEnabled;
        private bool _isCtrlKeyEnabled;
        private uint _linkedKeyboardDeviceId;
        private uint _linkedKeyboardUnitId;

        public FlowGlobalSettings(FlowHostGlobalSetting settings, int currentHost)
        {
            CurrentHost = currentHost;
            if (settings != null)
            {
                _isFlowEnabled = settings.enabled != 0;
                _isClipboardSync = settings.clipboard_sync != 0;
                _isHotCornersEnabled = settings.hot_corner_enabled != 0;
                _isCtrlKeyEnabled = settings.ctrl_key_enabled != 0;
                _linkedKeyboardDeviceId = settings.linked_keyboard_device_id;
                _linkedKeyboardUnitId = settings.linked_keyboard_unit_id;
                GlobalRevision = settings.global_revision;
            }
        }

        public bool IsFlowEnabled
        {
            get { return _isFlowEnabled; }
            set { _isFlowEnabled = value; OnPropertyChanged("IsFlowEnabled"); }
        }

        public bool IsClipboardSync
        {
            get { return _isClipboardSync; }
            set { _isClipboardSync = value; OnPropertyChanged("IsClipboardSync"); }
        }

        public bool IsHotCornersEnabled
        {
            get { return _isHotCornersEnabled; }
            set { _isHotCornersEnabled = value; OnPropertyChanged("IsHotCornersEnabled"); }
        }

        public bool IsCtrlKeyEnabled
        {
            get { return _isCtrlKeyEnabled; }
            set { _isCtrlKeyEnabled = value; OnPropertyChanged("IsCtrlKeyEnabled"); }
        }

        public uint LinkedKeyboardDeviceId
        {
            get { return _linkedKeyboardDeviceId; }
            set { _linkedKeyboardDeviceId = value; OnPropertyChanged("LinkedKeyboardDeviceId"); }
        }

        public uint LinkedKeyboardUnitId
        {
            get { return _linkedKeyboardUnitId; }
            set { _linkedKeyboardUnitId = value; OnPropertyChanged("LinkedKeyboardUnitId"); }
        }

        public uint GlobalRevision { get; set; }

        /// <summary>
        /// Zero-based index of the host this computer is; a host's DisplayId is one above it.
        /// </summary>
        public int CurrentHost { get; set; }

        /// <summary>
        /// Set when the user removed the host this computer is.
        /// </summary>
        public bool IsCurrentHostRemoved { get; set; }

        public bool ShowFlowTutorial { get; set; }

        /// <summary>
        /// The settings as the manager's global_settings, with the current revision.
        /// </summary>
        public FlowHostGlobalSetting ConvertToJsonObject()
        {
            return new FlowHostGlobalSetting()
            {
                enabled = IsFlowEnabled ? 1u : 0u,
                clipboard_sync = IsClipboardSync ? 1u : 0u,
                linked_keyboard_device_id = LinkedKeyboardDeviceId,
                linked_keyboard_unit_id = LinkedKeyboardUnitId,
                hot_corner_enabled = IsHotCornersEnabled ? 1u : 0u,
                ctrl_key_enabled = IsCtrlKeyEnabled ? 1u : 0u,
                global_revision = GlobalRevision
            };
        }

        /// <summary>
        /// True when every setting equals the one in the manager's global_settings; the revision
        /// is not compared.
        /// </summary>
        public bool EqualsToJsonObject(FlowHostGlobalSetting settings)
        {
            return settings != null
                && (settings.enabled != 0) == IsFlowEnabled
                && (settings.clipboard_sync != 0) == IsClipboardSync
                && settings.linked_keyboard_device_id == LinkedKeyboardDeviceId
                && settings.linked_keyboard_unit_id == LinkedKeyboardUnitId
                && (settings.hot_corner_enabled != 0) == IsHotCornersEnabled
                && (settings.ctrl_key_enabled != 0) == IsCtrlKeyEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
