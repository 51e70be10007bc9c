/*
 * Holds one device's UI-facing state as WPF dependency properties. Each CLR property unboxes
 * GetValue or calls SetValue on a static registered DependencyProperty whose metadata gives the
 * typed default. Bindings see every change through the dependency property system. DeviceName, the
 * three battery display properties, IsConnected and the two connectivity display properties also
 * raise PropertyChanged through OnPropertyChanged for INotifyPropertyChanged listeners. CleanUp
 * drops the UI references and loading flags but keeps identity, images and WasFoundOnDisk. As a
 * DependencyObject, an instance's properties are read and written on the thread that created it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenleRix.Util;


namespace FenleRix.Models
{
    /// <summary>
    /// UI-facing device state: images, battery and connectivity display, loading flags, and the UI
    /// objects for the device. Only some setters also raise PropertyChanged.
    /// </summary>
    public class SharedDeviceStatus : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// The (uint) unbox works because registration stores a uint default of 0u and SetValue
        /// accepts only uint. An unset DeviceId reads 0.
        /// </summary>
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

        /// <summary>
        /// Like DeviceId, this reads 0 until a caller assigns it.
        /// </summary>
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

        public string DeviceName
        {
            get
            {
                return (string)GetValue(DeviceNameProperty);
            }

            set
            {
                SetValue(DeviceNameProperty, value);
                // Raised after SetValue on every set, including when the value is unchanged, so
                // handlers may run more than once for the same value.
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// Reads null until assigned. No PropertyChanged is raised here, so only dependency
        /// property bindings observe a new image.
        /// </summary>
        public BitmapImage DeviceImage
        {
            get
            {
                return (BitmapImage)GetValue(DeviceImageProperty);
            }

            set
            {
                SetValue(DeviceImageProperty, value);
            }
        }

        /// <summary>
        /// A separate image from DeviceImage with its own null default. Setting one never changes
        /// the other.
        /// </summary>
        public BitmapImage DeviceSmallImage
        {
            get
            {
                return (BitmapImage)GetValue(DeviceSmallImageProperty);
            }

            set
            {
                SetValue(DeviceSmallImageProperty, value);
            }
        }

        /// <summary>
        /// A Brush-typed slot with a null default. It is independent of DeviceImage and is not
        /// derived from it.
        /// </summary>
        public Brush DeviceImageBrush
        {
            get
            {
                return (Brush)GetValue(DeviceImageBrushProperty);
            }

            set
            {
                SetValue(DeviceImageBrushProperty, value);
            }
        }

        public Visibility BatteryStatusVisibility
        {
            get
            {
                return (Visibility)GetValue(BatteryStatusVisibilityProperty);
            }

            set
            {
                SetValue(BatteryStatusVisibilityProperty, value);
                // The string passed must equal the property name exactly, because listeners match
                // on it. Renaming the property without this literal would silently stop
                // notifications.
                OnPropertyChanged("BatteryStatusVisibility");
            }
        }

        /// <summary>
        /// Reads null until set, so a binding to it gets no brush before the first assignment.
        /// </summary>
        public Brush BatteryStatusBrush
        {
            get
            {
                return (Brush)GetValue(BatteryStatusBrushProperty);
            }

            set
            {
                SetValue(BatteryStatusBrushProperty, value);
                OnPropertyChanged("BatteryStatusBrush");
            }
        }

        /// <summary>
        /// Defaults to string.Empty rather than null, so a bound tooltip reads as empty text before
        /// the first set.
        /// </summary>
        public string BatteryStatusTooltipString
        {
            get
            {
                return (string)GetValue(BatteryStatusTooltipStringProperty);
            }

            set
            {
                SetValue(BatteryStatusTooltipStringProperty, value);
                OnPropertyChanged("BatteryStatusTooltipString");
            }
        }

        /// <summary>
        /// Defaults to false, so a new status reads disconnected until a caller sets it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return (bool)GetValue(IsConnectedProperty);
            }

            set
            {
                SetValue(IsConnectedProperty, value);
                OnPropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// Reads null until set, as with BatteryStatusBrush.
        /// </summary>
        public Brush ConnectivityStatusBrush
        {
            get
            {
                return (Brush)GetValue(ConnectivityStatusBrushProperty);
            }

            set
            {
                SetValue(ConnectivityStatusBrushProperty, value);
                OnPropertyChanged("ConnectivityStatusBrush");
            }
        }

        /// <summary>
        /// Like the battery tooltip, it starts as string.Empty and notifies on every set.
        /// </summary>
        public string ConnectivityStatusTooltipString
        {
            get
            {
                return (string)GetValue(ConnectivityStatusTooltipStringProperty);
            }

            set
            {
                SetValue(ConnectivityStatusTooltipStringProperty, value);
                OnPropertyChanged("ConnectivityStatusTooltipString");
            }
        }

        public bool IsLoading
        {
            get
            {
                return (bool)GetValue(IsLoadingProperty);
            }

            set
            {
                // These setters raise no PropertyChanged, so only dependency property bindings see
                // changes to them.
                SetValue(IsLoadingProperty, value);
            }
        }

        /// <summary>
        /// Defaults to false, and CleanUp leaves it as it is, so the value survives a cleanup and
        /// reuse.
        /// </summary>
        public bool WasFoundOnDisk
        {
            get
            {
                return (bool)GetValue(WasFoundOnDiskProperty);
            }

            set
            {
                SetValue(WasFoundOnDiskProperty, value);
            }
        }

        /// <summary>
        /// The getter unboxes to ICoreUI and returns null both before assignment and after CleanUp,
        /// so callers must check for null before use.
        /// </summary>
        public ICoreUI CoreUI
        {
            get
            {
                return (ICoreUI)GetValue(CoreUIProperty);
            }

            set
            {
                SetValue(CoreUIProperty, value);
            }
        }

        /// <summary>
        /// Returns null until assigned and again after CleanUp, like CoreUI.
        /// </summary>
        public IDeviceUI DeviceInstance
        {
            get
            {
                return (IDeviceUI)GetValue(DeviceInstanceProperty);
            }

            set
            {
                SetValue(DeviceInstanceProperty, value);
            }
        }

        /// <summary>
        /// Defaults to false, and CleanUp resets it to false. Nothing here links it to IsLoading,
        /// so both can be true at once if callers set them so.
        /// </summary>
        public bool IsFullyLoaded
        {
            get
            {
                return (bool)GetValue(IsFullyLoadedProperty);
            }

            set
            {
                SetValue(IsFullyLoadedProperty, value);
            }
        }

        /// <summary>
        /// Each zoom factor is stored independently. Setting one does not change the others.
        /// </summary>
        public double ImageZoomFactorTwo
        {
            get
            {
                return (double)GetValue(ImageZoomFactorTwoProperty);
            }
            set
            {
                SetValue(ImageZoomFactorTwoProperty, value);
            }
        }

        public double ImageZoomFactorThree
        {
            get
            {
                return (double)GetValue(ImageZoomFactorThreeProperty);
            }
            set
            {
                SetValue(ImageZoomFactorThreeProperty, value);
            }
        }

        public double ImageZoomFactorFour
        {
            get
            {
                return (double)GetValue(ImageZoomFactorFourProperty);
            }
            set
            {
                SetValue(ImageZoomFactorFourProperty, value);
            }
        }

        public double ImageZoomFactorSeven
        {
            get
            {
                return (double)GetValue(ImageZoomFactorSevenProperty);
            }
            set
            {
                SetValue(ImageZoomFactorSevenProperty, value);
            }
        }

        /// <summary>
        /// A new status reads unavailable until a caller sets this to true.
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

        /// <summary>
        /// Defaults to false and is left alone by CleanUp.
        /// </summary>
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
        /// These are plain fields, not dependency properties, so changes to them notify no binding.
        /// </summary>
        public bool IsSupportBatteryStatus = true;
        /// <summary>
        /// Starts false, unlike IsSupportBatteryStatus, which starts true.
        /// </summary>
        public bool IsUnifiedBattery;

        /// <summary>
        /// Each field is registered once, when the type initializes. The name string must match the
        /// CLR wrapper's name for bindings to resolve. Registering the same name twice for this
        /// owner type would throw.
        /// </summary>
        public static readonly DependencyProperty DeviceIdProperty =
            DependencyProperty.Register("DeviceId", typeof(uint), typeof(SharedDeviceStatus), new PropertyMetadata(0u));

        public static readonly DependencyProperty ExtendedIdProperty =
            DependencyProperty.Register("ExtendedId", typeof(uint), typeof(SharedDeviceStatus), new PropertyMetadata(0u));
        /// <summary>
        /// The string.Empty default means an unset name reads as empty, not null.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(SharedDeviceStatus), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeviceImageProperty =
            DependencyProperty.Register("DeviceImage", typeof(BitmapImage), typeof(SharedDeviceStatus), new PropertyMetadata(null));

        public static readonly DependencyProperty DeviceSmallImageProperty =
            DependencyProperty.Register("DeviceSmallImage", typeof(BitmapImage), typeof(SharedDeviceStatus), new PropertyMetadata(null));

        public static readonly DependencyProperty DeviceImageBrushProperty =
            DependencyProperty.Register("DeviceImageBrush", typeof(Brush), typeof(SharedDeviceStatus), new PropertyMetadata(null));

        /// <summary>
        /// The battery indicator is visible by default until a caller hides it.
        /// </summary>
        public static readonly DependencyProperty BatteryStatusVisibilityProperty =
            DependencyProperty.Register("BatteryStatusVisibility", typeof(Visibility), typeof(SharedDeviceStatus), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty BatteryStatusBrushProperty =
            DependencyProperty.Register("BatteryStatusBrush", typeof(Brush), typeof(SharedDeviceStatus), new PropertyMetadata(null));

        public static readonly DependencyProperty BatteryStatusTooltipStringProperty =
            DependencyProperty.Register("BatteryStatusTooltipString", typeof(string), typeof(SharedDeviceStatus), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to false, matching a device that has not yet been reported as connected.
        /// </summary>
        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected", typeof(bool), typeof(SharedDeviceStatus), new PropertyMetadata(false));

        public static readonly DependencyProperty ConnectivityStatusBrushProperty =
            DependencyProperty.Register("ConnectivityStatusBrush", typeof(Brush), typeof(SharedDeviceStatus), new PropertyMetadata(null));

        public static readonly DependencyProperty ConnectivityStatusTooltipStringProperty =
            DependencyProperty.Register("ConnectivityStatusTooltipString", typeof(string), typeof(SharedDeviceStatus), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(SharedDeviceStatus), new PropertyMetadata(false));

        public static readonly DependencyProperty WasFoundOnDiskProperty =
            DependencyProperty.Register("WasFoundOnDisk", typeof(bool), typeof(SharedDeviceStatus), new PropertyMetadata(false));

        /// <summary>
        /// Holds references to UI objects. CleanUp clears them so that this status no longer keeps
        /// them alive.
        /// </summary>
        public static readonly DependencyProperty CoreUIProperty =
            DependencyProperty.Register("CoreUI", typeof(ICoreUI), typeof(SharedDeviceStatus), new PropertyMetadata(null));

        /// <summary>
        /// Typed as IDeviceUI, so SetValue rejects any value that does not implement it.
        /// </summary>
        public static readonly DependencyProperty DeviceInstanceProperty =
            DependencyProperty.Register("DeviceInstance", typeof(IDeviceUI), typeof(SharedDeviceStatus), new PropertyMetadata(null));

        public static readonly DependencyProperty IsFullyLoadedProperty =
            DependencyProperty.Register("IsFullyLoaded", typeof(bool), typeof(SharedDeviceStatus), new PropertyMetadata(false));

        /// <summary>
        /// All zoom factors default to 1.0, meaning no scaling. They must be given as doubles,
        /// because an int default would fail registration.
        /// </summary>
        public static readonly DependencyProperty ImageZoomFactorTwoProperty =
            DependencyProperty.Register("ImageZoomFactorTwo", typeof(double), typeof(SharedDeviceStatus), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ImageZoomFactorThreeProperty =
            DependencyProperty.Register("ImageZoomFactorThree", typeof(double), typeof(SharedDeviceStatus), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ImageZoomFactorFourProperty =
            DependencyProperty.Register("ImageZoomFactorFour", typeof(double), typeof(SharedDeviceStatus), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ImageZoomFactorSevenProperty =
            DependencyProperty.Register("ImageZoomFactorSeven", typeof(double), typeof(SharedDeviceStatus), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IsAvailableProperty =
            DependencyProperty.Register("IsAvailable", typeof(bool), typeof(SharedDeviceStatus), new PropertyMetadata(false));

        public static readonly DependencyProperty IsKirosOwnedProperty =
            DependencyProperty.Register("IsKirosOwned", typeof(bool), typeof(SharedDeviceStatus), new PropertyMetadata(false));

        /// <summary>
        /// Every property starts at its registered default. For example, a new instance reads
        /// DeviceId 0, IsConnected false, BatteryStatusVisibility Visible and each zoom factor 1.0.
        /// </summary>
        public SharedDeviceStatus()
        {
        }

        /// <summary>
        /// Resets only the UI and loading state. Names, images, identifiers and WasFoundOnDisk are
        /// kept for reuse. IsAvailable is not changed here.
        /// </summary>
        public void CleanUp()
        {
            // The references are cleared before the loading flags, so anything reacting to
            // IsFullyLoaded becoming false already sees no instance.
            CoreUI = null;
            // Each assignment goes through SetValue, so bindings on these properties see the
            // cleared values.
            DeviceInstance = null;
            IsFullyLoaded = false;
            // IsLoading is reset along with IsFullyLoaded, so the status reads neither loading nor
            // loaded after cleanup.
            IsLoading = false;
        }

        /// <summary>
        /// Raised only by the setters that call OnPropertyChanged, not by SetValue itself.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is read into a local once, so a concurrent unsubscribe cannot turn the
            // checked delegate into null before it is invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The handler runs synchronously, before the setter returns. The arguments carry
                // only the name, so handlers read the new value back from the property.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
