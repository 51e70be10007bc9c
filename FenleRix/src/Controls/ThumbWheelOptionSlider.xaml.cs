/*
 * A WPF user control that edits one integer setting (min, max, step and current value) either for
 * a device as a whole or for one application profile of it, and saves the setting once edits
 * pause. The constructor picks the target model: the device itself when the guid is empty,
 * otherwise the matching entry in the parent's profile dictionary. It throws if no model is found.
 * A value-changed watcher on CurValue restarts a 300 ms DispatcherTimer on every change. The tick
 * copies the four values into the model, logs an analytics event, serializes the model and
 * notifies the manager and the parent. CleanUp undoes the watcher and tick wiring and drops the
 * parent.
 */
using LanbeTro;
using LanbeTro.Models;
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.ComponentModel;
using FenleRix.Util;
using FenleRix.Models.Device.Features;
using System.Windows.Input;
using FenleRix.Models.Device;

namespace FenleRix.Controls
{
    public partial class ThumbWheelOptionSlider : UserControl, IGestureOption
    {
        /// <summary>
        /// Registered as dependency properties so the XAML can bind to them; IntValue defaults to 1
        /// while the others default to 0 or empty.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(ThumbWheelOptionSlider), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(ThumbWheelOptionSlider), new PropertyMetadata(0));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(ThumbWheelOptionSlider), new PropertyMetadata(0));
        public static readonly DependencyProperty IntValueProperty = DependencyProperty.Register("IntValue", typeof(int), typeof(ThumbWheelOptionSlider), new PropertyMetadata(1));
        public static readonly DependencyProperty CurValueProperty = DependencyProperty.Register("CurValue", typeof(int), typeof(ThumbWheelOptionSlider), new PropertyMetadata(0));
        public static readonly DependencyProperty IsShowingHintsProperty =
            DependencyProperty.Register("IsShowingHints", typeof(bool), typeof(ThumbWheelOptionSlider), new PropertyMetadata(false));
        /// <summary>
        /// Created lazily by ResetChangeTimer, so it stays null until the first value change and
        /// again after CleanUp.
        /// </summary>
        private DispatcherTimer _timer;
        private IDeviceUI _parent;
        private string _profileGuid;
        private Device _model;
        /// <summary>
        /// The same delegate instance is kept because RemoveValueChanged in CleanUp must be given
        /// the instance that was added.
        /// </summary>
        private EventHandler _curSpeedChanged;
        
        /// <summary>
        /// Display name, should be localized
        /// </summary>
        public string DisplayName
        {
            get => (string)GetValue(DisplayNameProperty);
            set => SetValue(DisplayNameProperty, value);
        }

        /// <summary>
        /// Minimum allowed value 
        /// </summary>
        public int MinValue
        {
            get => (int)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        /// <summary>
        /// Maximum allowed value
        /// </summary>
        public int MaxValue
        {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        /// <summary>
        /// Interval between min-max values
        /// </summary>
        public int IntValue
        {
            get => (int)GetValue(IntValueProperty);
            set => SetValue(IntValueProperty, value);
        }

        /// <summary>
        /// Currently selected value
        /// </summary>
        public int CurValue
        {
            get => (int)GetValue(CurValueProperty);
            set => SetValue(CurValueProperty, value);
        }

        /// <summary>
        /// If hints are being shown
        /// </summary>
        public bool IsShowingHints
        {
            get => (bool)GetValue(IsShowingHintsProperty);
            set => SetValue(IsShowingHintsProperty, value);
        }


        /// <summary>
        /// Constructor just to allow XAML to paint the control properly
        /// </summary>
        public ThumbWheelOptionSlider() => InitializeComponent();

        /// <summary>
        /// A null or empty guid selects the device-wide model; any other guid must be a key of
        /// AppProfileDict, or the constructor throws.
        /// </summary>
        public ThumbWheelOptionSlider(IDeviceUI parent, string guid, bool showHints, int minHSpeed, int maxHSpeed, int stepHSpeed, int curHSpeed)
        {
            _parent = parent;
            IsShowingHints = showHints;
            _profileGuid = guid;
            if (string.IsNullOrEmpty(guid))
                _model = _parent.DeviceModel.Device;
            else
            {
                // An unknown guid leaves _model null, which the check below turns into an
                // exception.
                if (_parent.DeviceModel.AppProfileDict.ContainsKey(guid))
                    _model = _parent.DeviceModel.AppProfileDict[guid];
            }
            if (_model == null)
                throw new NullReferenceException("ThumbWheelOptionSlider[ctor]: DeviceViewModel may not be null!");

            // The "as string" cast yields null if the resource is missing or is not a string.
            DisplayName = _parent.CoreWindow.Actual.TryFindResource("DeviceSettings:GestureById0x2e") as string;
            // These values are assigned before the watcher is attached below, so the initial
            // values do not start the save timer.
            MinValue = minHSpeed;
            MaxValue = maxHSpeed;
            IntValue = stepHSpeed;
            CurValue = curHSpeed;
            InitializeComponent();
            var curSpeedWatch = DependencyPropertyDescriptor.FromProperty(CurValueProperty, typeof(ThumbWheelOptionSlider));
            if (curSpeedWatch != null)
            {
                _curSpeedChanged = (b, c) =>
                {
                    ResetChangeTimer();
                };
                curSpeedWatch.AddValueChanged(this, _curSpeedChanged);
            }
            Height = 80;
            Margin = new Thickness(3, 5, 3, 3);
        }

        #region Sensitivity timer

        /// <summary>
        /// Debounces saves: changes at 0, 100 and 200 ms each restart the 300 ms countdown, so one
        /// tick fires at about 500 ms.
        /// </summary>
        protected void ResetChangeTimer()
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += _timer_Tick;
                _timer.Interval = TimeSpan.FromMilliseconds(300);
            }
            // Stop followed by Start restarts the interval from zero rather than keeping the time
            // already elapsed.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                _timer.Start();
            }
            else
            {
                _timer.Start();
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Stays empty when no app entry has this profile's Id, for example for the device-wide
            // model.
            string executable = "";
            try
            {
                if(_parent.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                    executable = _parent.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
            }
            catch(Exception ex)
            {
                // A failure here is only logged; the tick goes on and saves with an empty
                // executable name.
                GarlanixTracer.TraceError($"[Analytics] Error trying to send off event regarding change of 0x2150 slider list. Ex:{ex.ToString()}");
            }
            // Only the first feature with id 0x2150 whose Global configuration is non-null
            // receives the values. If none matches, nothing is copied, but the model is still
            // serialized and the change is still posted.
            foreach(var f in _model.Features)
            {
                if(f.FeatureId == 0x2150)
                {
                    if(f.Configuration.Global != null)
                    {
                        f.Configuration.Global.MinHSpeed = MinValue;
                        f.Configuration.Global.MaxHSpeed = MaxValue;
                        f.Configuration.Global.StepHSpeed = IntValue;
                        f.Configuration.Global.CurHSpeed = CurValue;

                        // The device id is sent as lower-case hex, and the new current value is
                        // sent as a string.
                        GarlanixAnalytics.UIToAnalytics.AddEvent("settings", "thumbwheel_sensitivity",
                            _parent.DeviceId.ToString("x"), "", CurValue.ToString(), executable, new ExtIDDeviceExtraInfo(_parent.ExtendedId));
                        break;
                    }
                }
            }
            // Stopping makes the tick a one-shot; only the next CurValue change starts the timer
            // again.
            _timer.Stop();
            _timer.IsEnabled = false;
            // The model is persisted before the manager is told of the change and before the
            // parent is notified.
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            FenleRix.Util.PostToMgr.SendFeatureSettingsChange(_parent.DeviceId, 0x2150, 0, _profileGuid);
            _parent.OptionChanged();
        }

        #endregion

        /// <summary>
        /// Detaches the tick handler so a pending tick cannot reach _parent after it is cleared;
        /// the value watcher added in the constructor is detached as well.
        /// </summary>
        public void CleanUp()
        {
            // The field is cleared afterwards, so a second call skips the descriptor lookup.
            if (_curSpeedChanged != null)
            {
                DependencyPropertyDescriptor.FromProperty(CurValueProperty, typeof(ThumbWheelOptionSlider))?.RemoveValueChanged(this, _curSpeedChanged);
                _curSpeedChanged = null;
            }
            if (_timer != null)
            {
                // With the field set to null, a later ResetChangeTimer call would build a fresh
                // timer.
                _timer.Tick -= _timer_Tick;
                _timer = null;
            }
            _parent = null;
        }

        private void Button_MouseOver(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
