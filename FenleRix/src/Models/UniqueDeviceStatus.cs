/*
 * Holds the live state of one connected device as WPF dependency properties so views can bind to
 * it. A DeviceArrivedEventArgs either builds a new instance, keyed by its slot number, or
 * refreshes an existing one through Update, which ignores events for other slots. CleanUp later
 * marks the device unavailable but keeps its last values. Every property reads and writes through
 * GetValue and SetValue on a statically registered DependencyProperty, and four setters also raise
 * PropertyChanged by name. Because the class derives from DependencyObject, its setters must run
 * on the thread that created the instance.
 */
using System.ComponentModel;
using System.Windows;
using FenleRix.IPC;
using FenleRix.IPC.Types;

namespace FenleRix.Models
{
    /// <summary>
    /// Bindings to dependency properties are already notified by the property system, so
    /// PropertyChanged only serves listeners that subscribe to the event directly, and only
    /// DeviceName, ConnectivityType, PairingType and ConnectivityStatus raise it.
    /// </summary>
    public class UniqueDeviceStatus : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Slot number the instance was created for; Update compares incoming events against it and
        /// never changes it, so it acts as the instance's fixed key.
        /// </summary>
        public string UniqueId
        {
            get
            {
                return (string)GetValue(UniqueIdProperty);
            }

            set
            {
                SetValue(UniqueIdProperty, value);
            }
        }

        public uint DeviceId
        {
            get
            {
                return (uint)GetValue(DeviceIdProperty);
            }

            set
            {
                SetValue(DeviceIdProperty, value);
            }
        }

        public uint ExtendedId
        {
            get
            {
                return (uint)GetValue(ExtendedIdProperty);
            }

            set
            {
                SetValue(ExtendedIdProperty, value);
            }
        }

        public uint UnitId
        {
            get
            {
                return (uint)GetValue(UnitIdProperty);
            }

            set
            {
                SetValue(UnitIdProperty, value);
            }
        }

        /// <summary>
        /// Set by neither constructor nor Update, so it keeps its empty-string default until
        /// assigned through this setter, which raises PropertyChanged after SetValue so handlers
        /// already read the new value.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return (string)GetValue(DeviceNameProperty);
            }

            set
            {
                SetValue(DeviceNameProperty, value);
                OnPropertyChanged("DeviceName");
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return (DeviceType)GetValue(DeviceTypeProperty);
            }

            set
            {
                SetValue(DeviceTypeProperty, value);
            }
        }

        public BatteryStatus BatteryStatus
        {
            get
            {
                return (BatteryStatus)GetValue(BatteryStatusProperty);
            }

            set
            {
                SetValue(BatteryStatusProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 200, not 0, until a device event assigns it.
        /// </summary>
        public uint StateOfCharge
        {
            get
            {
                return (uint)GetValue(StateOfChargeProperty);
            }

            set
            {
                SetValue(StateOfChargeProperty, value);
            }
        }

        public ChargingStatus ChargingStatus
        {
            get
            {
                return (ChargingStatus)GetValue(ChargingStatusProperty);
            }
            set
            {
                SetValue(ChargingStatusProperty, value);
            }
        }

        public bool IsUnifiedBattery
        {
            get
            {
                return (bool)GetValue(IsUnifiedBatteryProperty);
            }

            set
            {
                SetValue(IsUnifiedBatteryProperty, value);
            }
        }

        public uint ChargeLevel
        {
            get
            {
                return (uint)GetValue(ChargeLevelProperty);
            }

            set
            {
                SetValue(ChargeLevelProperty, value);
            }
        }

        public uint NumberofLevels
        {
            get
            {
                return (uint)GetValue(NumberofLevelsProperty);
            }

            set
            {
                SetValue(NumberofLevelsProperty, value);
            }
        }

        public ConnectionType ConnectivityType
        {
            get
            {
                return (ConnectionType)GetValue(ConnectivityTypeProperty);
            }

            set
            {
                SetValue(ConnectivityTypeProperty, value);
                OnPropertyChanged("ConnectivityType");
            }
        }

        public PairingMethodType PairingType
        {
            get
            {
                return (PairingMethodType)GetValue(PairingTypeProperty);
            }

            set
            {
                SetValue(PairingTypeProperty, value);
                OnPropertyChanged("PairingType");
            }
        }

        public bool ConnectivityStatus
        {
            get
            {
                return (bool)GetValue(ConnectivityStatusProperty);
            }

            set
            {
                SetValue(ConnectivityStatusProperty, value);
                OnPropertyChanged("ConnectivityStatus");
            }
        }

        /// <summary>
        /// True after construction from an event and after every accepted Update; false only after
        /// CleanUp or from the parameterless constructor's default.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return (bool)GetValue(IsAvailableProperty);
            }
            set
            {
                SetValue(IsAvailableProperty, value);
            }
        }

        public string ReceiverId
        {
            get
            {
                return (string)GetValue(ReceiverIdProperty);
            }
            set
            {
                SetValue(ReceiverIdProperty, value);
            }
        }

        public bool IsGalvavoDevice
        {
            get
            {
                return (bool)GetValue(IsGalvavoDeviceProperty);
            }
            set
            {
                SetValue(IsGalvavoDeviceProperty, value);
            }
        }

        public bool IsKirosOwned
        {
            get
            {
                return (bool)GetValue(IsKirosOwnedProperty);
            }
            set
            {
                SetValue(IsKirosOwnedProperty, value);
            }
        }

        /// <summary>
        /// These registrations run once per type in the static initializer, before any instance
        /// exists. Each name must be unique for this owner type or Register throws, and each
        /// PropertyMetadata default must match the registered property type exactly.
        /// </summary>
        public static readonly DependencyProperty UniqueIdProperty =
            DependencyProperty.Register("UniqueId", typeof(string), typeof(UniqueDeviceStatus), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The literal is 0u because a plain 0 is an int, and Register rejects a default whose type
        /// is not the declared uint.
        /// </summary>
        public static readonly DependencyProperty DeviceIdProperty =
            DependencyProperty.Register("DeviceId", typeof(uint), typeof(UniqueDeviceStatus), new PropertyMetadata(0u));

        public static readonly DependencyProperty ExtendedIdProperty =
            DependencyProperty.Register("ExtendedId", typeof(uint), typeof(UniqueDeviceStatus), new PropertyMetadata(0u));

        public static readonly DependencyProperty UnitIdProperty =
            DependencyProperty.Register("UnitId", typeof(uint), typeof(UniqueDeviceStatus), new PropertyMetadata(0u));

        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(UniqueDeviceStatus), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeviceTypeProperty =
            DependencyProperty.Register("DeviceType", typeof(DeviceType), typeof(UniqueDeviceStatus), new PropertyMetadata(DeviceType.Unknown));

        public static readonly DependencyProperty BatteryStatusProperty =
            DependencyProperty.Register("BatteryStatus", typeof(BatteryStatus), typeof(UniqueDeviceStatus), new PropertyMetadata(BatteryStatus.Invalid));

        public static readonly DependencyProperty StateOfChargeProperty =
            DependencyProperty.Register("StateOfCharge", typeof(uint), typeof(UniqueDeviceStatus), new PropertyMetadata(200u));

        public static readonly DependencyProperty ChargingStatusProperty =
            DependencyProperty.Register("ChargingStatus", typeof(ChargingStatus), typeof(UniqueDeviceStatus), new PropertyMetadata(ChargingStatus.Discharging));

        public static readonly DependencyProperty IsUnifiedBatteryProperty =
            DependencyProperty.Register("IsUnifiedBattery", typeof(bool), typeof(UniqueDeviceStatus), new PropertyMetadata(false));

        public static readonly DependencyProperty ChargeLevelProperty =
            DependencyProperty.Register("ChargeLevel", typeof(uint), typeof(UniqueDeviceStatus), new PropertyMetadata(0u));

        public static readonly DependencyProperty NumberofLevelsProperty =
            DependencyProperty.Register("NumberofLevels", typeof(uint), typeof(UniqueDeviceStatus), new PropertyMetadata(0u));

        public static readonly DependencyProperty ConnectivityTypeProperty =
            DependencyProperty.Register("ConnectivityType", typeof(ConnectionType), typeof(UniqueDeviceStatus), new PropertyMetadata(ConnectionType.Unknown));

        public static readonly DependencyProperty PairingTypeProperty =
            DependencyProperty.Register("PairingType", typeof(PairingMethodType), typeof(UniqueDeviceStatus), new PropertyMetadata(PairingMethodType.Unifying));

        public static readonly DependencyProperty ConnectivityStatusProperty =
            DependencyProperty.Register("ConnectivityStatus", typeof(bool), typeof(UniqueDeviceStatus), new PropertyMetadata(false));

        public static readonly DependencyProperty IsAvailableProperty =
            DependencyProperty.Register("IsAvailable", typeof(bool), typeof(UniqueDeviceStatus), new PropertyMetadata(false));

        public static readonly DependencyProperty ReceiverIdProperty =
            DependencyProperty.Register("ReceiverId", typeof(string), typeof(UniqueDeviceStatus), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsGalvavoDeviceProperty =
            DependencyProperty.Register("IsGalvavoDevice", typeof(bool), typeof(UniqueDeviceStatus), new PropertyMetadata(false));

        public static readonly DependencyProperty IsKirosOwnedProperty =
            DependencyProperty.Register("IsKirosOwned", typeof(bool), typeof(UniqueDeviceStatus), new PropertyMetadata(false));

        /// <summary>
        /// Leaves every property at its registered default, such as empty strings, zero ids,
        /// Unknown device and connection types, Invalid battery status and IsAvailable false.
        /// </summary>
        public UniqueDeviceStatus()
        {
        }

        /// <summary>
        /// Copies every device field of an arrival event in one pass and marks the device
        /// available. Unlike Update, it also sets UniqueId, which later Updates use to reject
        /// events meant for other slots.
        /// </summary>
        public UniqueDeviceStatus(DeviceArrivedEventArgs e)
        {
            // The slot number doubles as the unique id. For example, an instance created from slot
            // "2" accepts later Updates only when their SlotNumber equals "2".
            UniqueId = e.SlotNumber;
            DeviceId = e.DeviceId;
            ExtendedId = e.ExtendedId;
            DeviceType = e.DeviceType;
            IsAvailable = true;
            BatteryStatus = e.BatteryStatus;
            ChargeLevel = e.ChargeLevel;
            NumberofLevels = e.NumberofLevels;
            ConnectivityStatus = e.ConnectivityStatus;
            ConnectivityType = e.ConnectivityType;
            PairingType = e.PairingType;
            ReceiverId = e.ParentReceiverId;
            // IsGalvavoDevice and IsKirosOwned are set only here, because Update never refreshes
            // them.
            IsGalvavoDevice = e.DeviceSupported;
            IsKirosOwned = e.IsKirosOwned;
            ChargingStatus = e.ChargingStatus;
            StateOfCharge = e.StateOfCharge;
        }

        /// <summary>
        /// Refreshes the changeable fields from a later arrival event for the same slot, leaving
        /// UniqueId, DeviceName, IsGalvavoDevice and IsKirosOwned as they were.
        /// </summary>
        public void Update(DeviceArrivedEventArgs e)
        {
            // Events for another slot return before any assignment, so one event can be passed to
            // every instance and only the matching instance changes.
            if (!e.SlotNumber.Equals(UniqueId))
            {
                return;
            }

            DeviceId = e.DeviceId;
            ExtendedId = e.ExtendedId;
            DeviceType = e.DeviceType;
            // Setting IsAvailable back to true lets a new event for the same slot revive an
            // instance that CleanUp marked unavailable, so it does not have to be rebuilt.
            IsAvailable = true;
            BatteryStatus = e.BatteryStatus;
            ChargeLevel = e.ChargeLevel;
            NumberofLevels = e.NumberofLevels;
            ConnectivityType = e.ConnectivityType;
            PairingType = e.PairingType;
            ConnectivityStatus = e.ConnectivityStatus;
            ReceiverId = e.ParentReceiverId;
            ChargingStatus = e.ChargingStatus;
            StateOfCharge = e.StateOfCharge;
        }

        /// <summary>
        /// Only flips availability. The last known battery, connection and id values stay readable,
        /// and a later Update for the same slot restores availability.
        /// </summary>
        public void CleanUp()
        {
            IsAvailable = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, which must match the property name exactly
        /// for subscribers that filter on it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot leave the invocation running on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
