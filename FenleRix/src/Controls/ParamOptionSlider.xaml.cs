/*
 * Edits a device setting as a slider, reading its range, step, current value and layout from a
 * list of parameters and writing the chosen value back to the device or app-profile model. The
 * full constructor resolves the model, parses the list, then hooks CurValue changes to
 * ResetChangeTimer. Each change restarts a 300 ms timer, so a burst of changes leads to a single
 * save in _timer_Tick. That save stores the value, serializes the model, notifies the manager or
 * the DPI channel logic, reports analytics and calls the parent's OptionChanged. UpdateValue sets
 * the value from outside, optionally without a save, and CleanUp removes the change hook and timer
 * handler.
 */
using GarlanixAnalytics;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Util;
using LanbeTro;
using LanbeTro.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;

namespace FenleRix.Controls
{
    public partial class ParamOptionSlider : UserControl, IGestureOption, IComponentConnector
    {
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(ParamOptionSlider), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Slider position; every change after the full constructor has finished goes through
        /// ResetChangeTimer.
        /// </summary>
        public static readonly DependencyProperty CurValueProperty = DependencyProperty.Register("CurValue", typeof(int), typeof(ParamOptionSlider), new PropertyMetadata(0));

        public static readonly DependencyProperty IsShowingHintsProperty = DependencyProperty.Register("IsShowingHints", typeof(bool), typeof(ParamOptionSlider), new PropertyMetadata(true));

        /// <summary>
        /// The parameterless constructor keeps this default id; the full constructor replaces it.
        /// </summary>
        private int _featureId = 25857;

        /// <summary>
        /// In condensed mode _conName and _conVal pick the feature parameter whose optional cur
        /// attribute receives the value; both come from the name and value entries of the
        /// constructor's list.
        /// </summary>
        private string _conName = string.Empty;

        private string _conVal = string.Empty;

        /// <summary>
        /// Created on the first change and reused as a 300 ms debounce; CleanUp detaches its
        /// handler.
        /// </summary>
        private DispatcherTimer _timer;

        private IDeviceUI _parent;

        private List<Parameter> _paramList;

        /// <summary>
        /// Set when the list has a condensed entry whose value is exactly "1"; it makes _timer_Tick
        /// write an optional attribute instead of the cur parameter.
        /// </summary>
        private bool _condensed;

        /// <summary>
        /// Written by UpdateValue and read once by ResetChangeTimer.
        /// </summary>
        private bool _isExternallyUpdating;

        private string _profileGuid;

        private Device _model;

        /// <summary>
        /// Kept so CleanUp can remove the same delegate that was registered.
        /// </summary>
        private EventHandler _curValueChanged;

        /// <summary>
        /// Passed into the analytics device info.
        /// </summary>
        private string _name = "";

        /// <summary>
        /// Parameter names the constructor looks for; the first four get the optional prefix
        /// appended, which also changes the names _timer_Tick matches.
        /// </summary>
        private string SLIDER_MAX = "max";

        private string SLIDER_MIN = "min";

        private string SLIDER_CUR = "cur";

        private string SLIDER_STEP = "step";

        private string SLIDER_CONDENSED = "condensed";

        private string SLIDER_NAME_PARAM = "name";

        private string SLIDER_VALUE_PARAM = "value";

        public string DisplayName
        {
            get
            {
                return (string)GetValue(DisplayNameProperty);
            }
            set
            {
                SetValue(DisplayNameProperty, value);
            }
        }

        public uint FeatureId
        {
            get
            {
                return (uint)_featureId;
            }
        }

        /// <summary>
        /// Range and step parsed from the list; they stay 0, 0 and 1 when the matching entries are
        /// missing, and become 0 when an entry is not an integer.
        /// </summary>
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public int IntValue { get; set; }

        public int CurValue
        {
            get
            {
                return (int)GetValue(CurValueProperty);
            }
            set
            {
                SetValue(CurValueProperty, value);
            }
        }

        public bool IsShowingHints
        {
            get
            {
                return (bool)GetValue(IsShowingHintsProperty);
            }
            set
            {
                SetValue(IsShowingHintsProperty, value);
            }
        }

        /// <summary>
        /// Leaves _parent and _model unset and attaches no change hook, so no save ever runs from a
        /// control built this way.
        /// </summary>
        public ParamOptionSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// parent must not be null; it is dereferenced before the checks below.
        /// </summary>
        public ParamOptionSlider(IDeviceUI parent, int featureId, string dispName, string guid, List<Parameter> paramList, string prefix = null, string name = "")
        {
            _parent = parent;
            _featureId = featureId;
            _paramList = paramList;
            DisplayName = dispName;
            _profileGuid = guid;
            _name = name;
            // An empty guid uses the device model; an unknown guid leaves _model null and fails
            // the check below.
            if (string.IsNullOrEmpty(guid))
            {
                _model = _parent.DeviceModel.Device;
            }
            else if (_parent.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parent.DeviceModel.AppProfileDict[guid];
            }
            // Only the list's size is checked, not which names its entries carry.
            if (_model == null || paramList == null || paramList.Count < 3)
            {
                throw new NullReferenceException("ParamOptionSlider[ctor]: ParamList or DeviceViewModel may not be null/empty!");
            }
            IntValue = 1;
            int initialValue = MinValue = (MaxValue = 0);
            CurValue = initialValue;
            // A prefix extends max, min, cur and step only: prefix "2" makes the code look for
            // "max2", "min2", "cur2" and "step2", while condensed, name and value keep their
            // names.
            if (!string.IsNullOrEmpty(prefix))
            {
                SLIDER_MAX += prefix;
                SLIDER_MIN += prefix;
                SLIDER_CUR += prefix;
                SLIDER_STEP += prefix;
            }
            foreach (Parameter parameter in paramList)
            {
                int result = 0;
                // A value that does not parse leaves result at 0, so such an entry sets its field
                // to 0.
                int.TryParse(parameter.Value, out result);
                // Names compare case-insensitively; each entry takes the first matching branch,
                // and a later entry with the same name overwrites an earlier one.
                if (parameter.Name.Equals(SLIDER_CUR, StringComparison.InvariantCultureIgnoreCase))
                {
                    CurValue = result;
                }
                else if (parameter.Name.Equals(SLIDER_MIN, StringComparison.InvariantCultureIgnoreCase))
                {
                    MinValue = result;
                }
                else if (parameter.Name.Equals(SLIDER_MAX, StringComparison.InvariantCultureIgnoreCase))
                {
                    MaxValue = result;
                }
                else if (parameter.Name.Equals(SLIDER_STEP, StringComparison.InvariantCultureIgnoreCase))
                {
                    IntValue = result;
                }
                else if (parameter.Name.Equals(SLIDER_CONDENSED, StringComparison.InvariantCultureIgnoreCase) && parameter.Value.Equals("1"))
                {
                    _condensed = true;
                }
                else if (parameter.Name.Equals(SLIDER_NAME_PARAM, StringComparison.InvariantCultureIgnoreCase))
                {
                    _conName = parameter.Value;
                }
                else if (parameter.Name.Equals(SLIDER_VALUE_PARAM, StringComparison.InvariantCultureIgnoreCase))
                {
                    _conVal = parameter.Value;
                }
            }
            InitializeComponent();
            // The change hook is attached only after the initial values are set, so construction
            // itself never starts a save.
            DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(CurValueProperty, typeof(ParamOptionSlider));
            if (dependencyPropertyDescriptor != null)
            {
                // Any later change of CurValue, whatever its source, is routed to
                // ResetChangeTimer.
                _curValueChanged = delegate
                {
                    ResetChangeTimer();
                };
                dependencyPropertyDescriptor.AddValueChanged(this, _curValueChanged);
            }
        }

        protected void ResetChangeTimer()
        {
            // The flag suppresses exactly one change and then clears itself. UpdateValue sets it
            // only when the new value differs from the current one, so a change always follows.
            if (_isExternallyUpdating)
            {
                _isExternallyUpdating = false;
                return;
            }
            // The timer is built lazily on the first change and reused afterwards.
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += _timer_Tick;
                _timer.Interval = TimeSpan.FromMilliseconds(300.0);
            }
            // Restarting on every change debounces: changes at 0, 100 and 250 ms give one tick at
            // about 550 ms, and only the last value is saved.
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
            // Stopping first makes each burst of changes produce one tick.
            _timer.Stop();
            _timer.IsEnabled = false;
            // Writes into the cur attribute, with prefix, of the first parameter whose name and
            // value match _conName and _conVal in the first feature with this id; nothing is
            // written if none matches.
            if (_condensed)
            {
                foreach (Feature feature in _model.Features)
                {
                    if (_featureId != feature.FeatureId)
                    {
                        continue;
                    }
                    foreach (Parameter parameter in feature.Parameters)
                    {
                        if (parameter.Name.Equals(_conName, StringComparison.InvariantCultureIgnoreCase) && parameter.Value.Equals(_conVal, StringComparison.InvariantCultureIgnoreCase))
                        {
                            foreach (XmlAttribute optionalAttribute in parameter.OptionalAttributes)
                            {
                                if (optionalAttribute.Name.Equals(SLIDER_CUR, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    optionalAttribute.Value = CurValue.ToString();
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    break;
                }
            }
            else
            {
                // Otherwise the first parameter named like SLIDER_CUR in the first feature with
                // this id gets the value as decimal text.
                foreach (Feature sliderFeature in _model.Features)
                {
                    if (_featureId != sliderFeature.FeatureId)
                    {
                        continue;
                    }
                    foreach (Parameter sliderParameter in sliderFeature.Parameters)
                    {
                        if (sliderParameter.Name.Equals(SLIDER_CUR, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sliderParameter.Value = CurValue.ToString();
                            break;
                        }
                    }
                    break;
                }
            }
            // The model is saved even if no parameter was found to update.
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            // Key for DpiShiftDict: the device id in lower-case hex, plus "_" and the profile id
            // for an app profile; device 0x4082 gives "4082", or "4082_" followed by the guid.
            string arg = string.IsNullOrEmpty(_profileGuid) ? _parent.DeviceId.ToString("x") : (_parent.DeviceId.ToString("x") + "_" + _profileGuid);
            // For features 8705 and 8709, a key present in DpiShiftDict sends the value through
            // SetActiveDpiChannel instead of a plain settings-change notice; every other case
            // sends the notice.
            if (8705 == _featureId || 8709 == _featureId)
            {
                if (_parent.CoreWindow.Actual.DpiShiftDict.ContainsKey(arg))
                {
                    _parent.CoreWindow.Actual.SetActiveDpiChannel(_profileGuid, _parent.DeviceId, _parent.ExtendedId, (ushort)_featureId, 0u, string.Empty, 0u, CurValue, true, 0);
                }
                else
                {
                    PostToMgr.SendFeatureSettingsChange(_parent.DeviceId, (ushort)_featureId, 0, _profileGuid);
                }
            }
            else
            {
                PostToMgr.SendFeatureSettingsChange(_parent.DeviceId, (ushort)_featureId, 0, _profileGuid);
            }
            // Analytics errors are only logged; OptionChanged still runs afterwards.
            try
            {
                string executable = "";
                if (_parent.CoreWindow.CoreModel.AppTable.AppEntries.Find((AppTableEntry x) => x.Id == _profileGuid) != null)
                {
                    executable = _parent.CoreWindow.CoreModel.AppTable.AppEntries.Find((AppTableEntry x) => x.Id == _profileGuid).Executable.ToLower();
                }
                // Features 8705 and 8465 report CurValue as is; other features report what
                // AnalyticsStrings.GetDPIValue returns for this device and value.
                uint dPIValue;
                if (8705 == _featureId || 8465 == _featureId)
                {
                    dPIValue = (uint)CurValue;
                }
                else
                {
                    dPIValue = AnalyticsStrings.GetDPIValue(_parent.DeviceId, (uint)CurValue);
                }
                UIToAnalytics.AddEvent(AnalyticsStrings.BuildFeatureStringFromkey(_featureId.ToString("x")), _parent.DeviceId.ToString("x"), dPIValue.ToString(), "", "", executable, new ExtIDDeviceExtraInfo(_parent.ExtendedId, _name));
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError((string.Format("[Analytics] Error trying to send off event regarding change of a option combo list. Ex:{0}", ex.ToString())));
            }
            // Called after saving, notifying and analytics, whatever the analytics outcome.
            _parent.OptionChanged();
        }

        /// <summary>
        /// The property descriptor holds the value-changed registration, so removing it drops that
        /// reference to this control.
        /// </summary>
        public void CleanUp()
        {
            if (_curValueChanged != null)
            {
                DependencyPropertyDescriptor.FromProperty(CurValueProperty, typeof(ParamOptionSlider))?.RemoveValueChanged(this, _curValueChanged);
                _curValueChanged = null;
            }
            // Only the Tick handler is detached, so a tick already scheduled no longer reaches
            // _timer_Tick.
            if (_timer != null)
            {
                _timer.Tick -= _timer_Tick;
                _timer = null;
            }
            _parent = null;
        }

        /// <summary>
        /// Sets the slider from outside. A pending debounced save is cancelled first, so a user
        /// change not yet saved is dropped; with preventSave false the new value starts the timer
        /// like a user change.
        /// </summary>
        public void UpdateValue(int newVal, bool preventSave)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.IsEnabled = false;
            }
            // CurValue 800 and UpdateValue(1600, true) set the flag, and the change callback
            // clears it without starting the timer; UpdateValue(800, true) raises no change, so
            // the flag stays false rather than swallowing the next real change.
            _isExternallyUpdating = preventSave && newVal != CurValue;
            CurValue = newVal;
        }

        private void Button_MouseOver(object sender, MouseEventArgs e)
        {
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
