/*
 * Shows one device parameter as a drop-down of named values and writes the user's choice back into
 * the device or app-profile model. The full constructor resolves the model for the profile id,
 * fills ParameterOptions from two parallel name and value lists and preselects the option matching
 * the parameter's current value. When the selection changes, OptionComboList_SelectionChanged
 * reports an analytics event and stores the value on the matching parameter of the matching
 * feature. It then applies side effects for a few parameter names, saves the model, notifies the
 * manager and calls the parent's OptionChanged. _isInitializing links the constructor to that
 * handler so the initial preselection is not saved as a user change.
 */
using GarlanixAnalytics;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Util;
using LanbeTro;
using LanbeTro.Models;
using Calbelia.Windows.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FenleRix.Controls
{
    public partial class ParamOptionSelect : UserControl, IGestureOption
    {
        /// <summary>
        /// Name of the device parameter this row edits; the selection handler matches it against
        /// Parameter.Name with ordinal, case-sensitive comparison.
        /// </summary>
        public static readonly DependencyProperty ParamNameProperty = DependencyProperty.Register("ParamName", typeof(string), typeof(ParamOptionSelect), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(ParamOptionSelect), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TextForegroundProperty = DependencyProperty.Register("TextForeground", typeof(System.Windows.Media.Brush), typeof(ParamOptionSelect), new PropertyMetadata(null));

        /// <summary>
        /// Gates Button_Click, so while false the drop-down cannot be opened; the proximity
        /// handling of a sibling row flips this for a row named duration.
        /// </summary>
        public static readonly DependencyProperty IsCurrentlyEnabledProperty = DependencyProperty.Register("IsCurrentlyEnabled", typeof(bool), typeof(ParamOptionSelect), new PropertyMetadata(true));

        /// <summary>
        /// Button_Click toggles this.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ParamOptionSelect), new PropertyMetadata(false));

        /// <summary>
        /// When true, hovering makes this control the SelectedItem of its nearest ListBox ancestor.
        /// </summary>
        public static readonly DependencyProperty IsHilightableProperty = DependencyProperty.Register("IsHilightable", typeof(bool), typeof(ParamOptionSelect), new PropertyMetadata(true));

        public static readonly DependencyProperty ParameterOptionsProperty = DependencyProperty.Register("ParameterOptions", typeof(System.Collections.ObjectModel.ObservableCollection<ObservableParameterOption>), typeof(ParamOptionSelect), new PropertyMetadata(null));

        /// <summary>
        /// Current choice; the selection handler stores its Value, and a null value makes the
        /// handler return without saving.
        /// </summary>
        public static readonly DependencyProperty SelectedOptionProperty = DependencyProperty.Register("SelectedOption", typeof(ObservableParameterOption), typeof(ParamOptionSelect), new PropertyMetadata(null));

        public static readonly DependencyProperty TextHintProperty = DependencyProperty.Register("TextHint", typeof(string), typeof(ParamOptionSelect), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The parameterless constructor keeps this default id; the full constructor replaces it
        /// with the caller's id.
        /// </summary>
        private int _featureId = 25857;

        /// <summary>
        /// True from the full constructor until the selection handler absorbs the first change, or
        /// cleared at once when nothing was preselected.
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// Owning device view: supplies window resources, the device model, device id, extended id
        /// and the OptionChanged callback. CleanUp sets it to null.
        /// </summary>
        private IDeviceUI _parent;

        /// <summary>
        /// App profile id, or null/empty for the device's own settings; it picks the model and is
        /// passed on when saving and notifying.
        /// </summary>
        private string _profileGuid;

        /// <summary>
        /// Either the device's base model or the app profile's model, chosen in the full
        /// constructor.
        /// </summary>
        private Device _model;

        public int FeatureId
        {
            get
            {
                return _featureId;
            }
        }

        public string ParamName
        {
            get
            {
                return (string)GetValue(ParamNameProperty);
            }
            set
            {
                SetValue(ParamNameProperty, value);
            }
        }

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

        public System.Windows.Media.Brush TextForeground
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(TextForegroundProperty);
            }
            set
            {
                SetValue(TextForegroundProperty, value);
            }
        }

        public bool IsCurrentlyEnabled
        {
            get
            {
                return (bool)GetValue(IsCurrentlyEnabledProperty);
            }
            set
            {
                // Only with a parent attached is TextForeground refreshed from the window's
                // resources before the flag is stored; a control built with the parameterless
                // constructor just stores the flag.
                if (_parent != null)
                {
                    TextForeground = (value ? (_parent.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as System.Windows.Media.Brush) : (_parent.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as System.Windows.Media.Brush));
                }
                SetValue(IsCurrentlyEnabledProperty, value);
            }
        }

        public bool IsOpen
        {
            get
            {
                return (bool)GetValue(IsOpenProperty);
            }
            set
            {
                SetValue(IsOpenProperty, value);
            }
        }

        public bool IsHilightable
        {
            get
            {
                return (bool)GetValue(IsHilightableProperty);
            }
            set
            {
                SetValue(IsHilightableProperty, value);
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ObservableParameterOption> ParameterOptions
        {
            get
            {
                return (System.Collections.ObjectModel.ObservableCollection<ObservableParameterOption>)GetValue(ParameterOptionsProperty);
            }
            set
            {
                SetValue(ParameterOptionsProperty, value);
            }
        }

        public ObservableParameterOption SelectedOption
        {
            get
            {
                return (ObservableParameterOption)GetValue(SelectedOptionProperty);
            }
            set
            {
                SetValue(SelectedOptionProperty, value);
            }
        }

        public string TextHint
        {
            get
            {
                return (string)GetValue(TextHintProperty);
            }
            set
            {
                SetValue(TextHintProperty, value);
                // An empty hint pins the row to 80 units tall; with a hint, NaN lets WPF size the
                // row to its content so the hint text fits.
                if (string.IsNullOrEmpty(value))
                {
                    base.Height = 80.0;
                }
                else
                {
                    base.Height = double.NaN;
                }
            }
        }

        public ParamOptionSelect()
        {
            // The control is its own DataContext, set before InitializeComponent, so bindings in
            // the XAML resolve against its own properties.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// parent is dereferenced at once and must not be null; nameList and valueList are
        /// parallel, entry i of each forming one option.
        /// </summary>
        public ParamOptionSelect(IDeviceUI parent, int featureId, Parameter p, string dispName, string guid, List<string> nameList, List<string> valueList)
            : this()
        {
            _parent = parent;
            _featureId = featureId;
            _isInitializing = true;
            _profileGuid = guid;
            TextForeground = (parent.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as System.Windows.Media.Brush);
            // An empty guid edits the device itself; a guid absent from AppProfileDict leaves
            // _model null, which the next check turns into an exception.
            if (string.IsNullOrEmpty(guid))
            {
                _model = _parent.DeviceModel.Device;
            }
            else if (_parent.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parent.DeviceModel.AppProfileDict[guid];
            }
            if (p == null || _model == null)
            {
                throw new NullReferenceException("ParamOptionSelect[ctor]: Parameter and/or DeviceViewModel may not be null!");
            }
            ParamName = p.Name;
            DisplayName = dispName;
            ParameterOptions = new System.Collections.ObjectModel.ObservableCollection<ObservableParameterOption>();
            ObservableParameterOption selectedOption = null;
            // Lists that are empty or of unequal length give no options and no selection.
            if (nameList.Count > 0 && valueList.Count > 0 && nameList.Count == valueList.Count)
            {
                for (int i = 0; i < nameList.Count; i++)
                {
                    ObservableParameterOption observableParameterOption = new ObservableParameterOption(nameList[i], valueList[i], true);
                    ParameterOptions.Add(observableParameterOption);
                    // Ordinal string match, and when several values match the last one wins:
                    // values "0","1","1" with p.Value "1" select the third option.
                    if (valueList[i] == p.Value)
                    {
                        selectedOption = observableParameterOption;
                    }
                }
            }
            // selectedOption may still be null here if no value matched p.Value.
            if (ParameterOptions.Count > 0)
            {
                SelectedOption = selectedOption;
            }
            // With nothing preselected no initial selection change is expected, so the flag is
            // cleared now and the user's first choice is saved.
            if (selectedOption == null)
            {
                _isInitializing = false;
            }
        }

        /// <summary>
        /// The selection is cleared before _parent is dropped; a SelectionChanged raised by this
        /// sees a null SelectedOption, or the init flag, and returns without touching _parent.
        /// </summary>
        public void CleanUp()
        {
            SelectedOption = null;
            ParameterOptions.Clear();
            _parent = null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicks originating on a ToggleButton are left to that button; other clicks on the
            // row toggle IsOpen, and only while the row is enabled.
            if (!(e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton) && IsCurrentlyEnabled)
            {
                IsOpen = !IsOpen;
            }
        }

        private void Button_MouseOver(object sender, MouseEventArgs e)
        {
            if (IsHilightable)
            {
                VisualTreeServices.GetFirstAncestorOfType<ListBox>(this).SelectedItem = this;
            }
        }

        protected void OptionComboList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Consumes exactly one call, the one expected from the constructor's preselection.
            if (_isInitializing)
            {
                _isInitializing = false;
                return;
            }
            if (SelectedOption == null)
            {
                return;
            }
            // A row whose id is no feature of the device (the Flow options 616400-616403) has
            // nothing to save here: FlowConfigurationControl sends its change.
            if (!_model.Features.Exists(f => f.FeatureId == _featureId))
            {
                return;
            }
            // Only the first feature with this id is visited; the final break leaves the loop
            // after it.
            foreach (Feature feature in _model.Features)
            {
                if (_featureId != feature.FeatureId)
                {
                    continue;
                }
                foreach (Parameter parameter in feature.Parameters)
                {
                    // Only the first parameter whose name equals ParamName is updated, since every
                    // path below ends in a break.
                    if (!(parameter.Name == ParamName))
                    {
                        continue;
                    }
                    // Analytics failures are logged and swallowed, so the value is still stored
                    // and saved.
                    try
                    {
                        string executable = "";
                        string eventName = "";
                        // When the profile id matches an app-table entry, the event carries that
                        // entry's executable in lower case; otherwise the executable stays empty.
                        if (_parent.CoreWindow.CoreModel.AppTable.AppEntries.Find((AppTableEntry x) => x.Id == _profileGuid) != null)
                        {
                            executable = _parent.CoreWindow.CoreModel.AppTable.AppEntries.Find((AppTableEntry x) => x.Id == _profileGuid).Executable.ToLower();
                        }
                        // Only a parameter named mode, in any case, gets a derived event name:
                        // "Mode" with GetWheelFixedMode() returning 0 gives "FixedMode_active",
                        // any other result "FixedMode_inactive"; other parameters use their own
                        // name.
                        eventName = ((!parameter.Name.Equals("mode", StringComparison.InvariantCultureIgnoreCase)) ? parameter.Name : ((_parent.GetWheelFixedMode() == 0) ? ("Fixed" + parameter.Name + "_active") : ("Fixed" + parameter.Name + "_inactive")));
                        // The feature id goes into the key as lower-case hex.
                        string featureString = AnalyticsStrings.BuildFeatureStringFromkey(_featureId.ToString("x"));
                        uint deviceId = _parent.DeviceId;
                        UIToAnalytics.AddEvent(featureString, deviceId.ToString("x"), eventName, "", SelectedOption.Value, executable, new ExtIDDeviceExtraInfo(_parent.ExtendedId));
                    }
                    catch (Exception ex)
                    {
                        GarlanixTracer.TraceError((string.Format("[Analytics] Error trying to send off event regarding change of a option combo list. Ex:{0}", ex.ToString())));
                    }
                    // The model value is set only after the analytics attempt, whatever its
                    // outcome.
                    parameter.Value = SelectedOption.Value;
                    // Turning rawwheelstatus to "1" on feature 6916 while one of its control ids
                    // has RawWheel 1 shows a horizontal-scroll modal; the value is stored either
                    // way.
                    if (parameter.Name.Equals("rawwheelstatus", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bool hasRawWheel = false;
                        if (feature.FeatureId == 6916)
                        {
                            foreach (ControlId controlId in feature.ControlIds)
                            {
                                if (controlId.RawWheel == 1)
                                {
                                    hasRawWheel = true;
                                    break;
                                }
                            }
                        }
                        if (hasRawWheel && parameter.Value == "1")
                        {
                            string title = _parent.Actual.CoreWindow.Actual.TryFindResource("Modal:TasksConflictWarningTitle") as string;
                            string message = _parent.Actual.CoreWindow.Actual.TryFindResource("Modal:HorizontalScrollEnableDiable") as string;
                            _parent.Actual.CoreWindow.Actual.ShowModal(ModalTypes.HorizontalScrollEnableDisable, message, title);
                        }
                    }
                    // Parameters other than proximity are done here; proximity also drives the
                    // duration row and the backlight parameters of the same feature.
                    if (!parameter.Name.Equals("proximity", StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }
                    // For "-1", each duration row among the parent's AdditionalOptions is
                    // disabled, and for each such row every backlight parameter is set to "0";
                    // with no duration row the backlight values stay as they were.
                    if (parameter.Value == "-1")
                    {
                        foreach (ParamOptionSelect additionalOption in _parent.Actual.AdditionalOptions.OfType<ParamOptionSelect>())
                        {
                            if (additionalOption.ParamName.Equals("duration", StringComparison.InvariantCultureIgnoreCase))
                            {
                                foreach (Parameter backlightParameter in feature.Parameters)
                                {
                                    if (backlightParameter.Name.Equals("backlight", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        backlightParameter.Value = "0";
                                    }
                                }
                                additionalOption.IsCurrentlyEnabled = false;
                            }
                        }
                        break;
                    }
                    // Any other proximity value enables duration rows only for "0" and disables
                    // them otherwise, then sets every backlight parameter to "1" whether or not a
                    // duration row exists.
                    foreach (ParamOptionSelect durationOption in _parent.Actual.AdditionalOptions.OfType<ParamOptionSelect>())
                    {
                        if (durationOption.ParamName.Equals("duration", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (parameter.Value == "0")
                            {
                                durationOption.IsCurrentlyEnabled = true;
                            }
                            else
                            {
                                durationOption.IsCurrentlyEnabled = false;
                            }
                        }
                    }
                    foreach (Parameter backlightParam in feature.Parameters)
                    {
                        if (backlightParam.Name.Equals("backlight", StringComparison.InvariantCultureIgnoreCase))
                        {
                            backlightParam.Value = "1";
                        }
                    }
                    break;
                }
                break;
            }
            // Reached whenever the feature exists, even if no parameter matched ParamName; the
            // model is saved under the profile id and the manager is told about this feature, with
            // the id narrowed to ushort.
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parent.DeviceId, (ushort)_featureId, 0, _profileGuid);
            // Lets the owning view react once the save and notification are done.
            _parent.OptionChanged();
        }
    }
}
