/*
 * Shows a labelled drop-down of named integer options for one device setting and writes the user's
 * choice back to the device or app-profile model. The parameterised constructor finds the model
 * through the parent IDeviceUI. It fills AttributeOptions from parallel name and value lists and
 * preselects the entry whose value equals the current direction. When the selection changes,
 * OptionComboList_SelectionChanged stores the scroll direction on the thumbwheel feature, logs an
 * analytics event, saves the model and notifies the manager and the parent. CleanUp clears the
 * selection before the options and drops the parent, so a later selection change returns early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using FenleRix.Models.Device;
using FenleRix.Util;
using LanbeTro;
using Calbelia.Windows.Media;
using GarlanixAnalytics;

namespace FenleRix.Controls
{
    public partial class AttributeOptionSelect : UserControl, IGestureOption
    {
        #region Members

        /// <summary>
        /// Feature id whose Global configuration the selection handler looks up and updates; it is
        /// also the value _featureId keeps when the parameterless constructor is used alone.
        /// </summary>
        const int ScrollableThumbwheelFeatureId = 0x2150;

        int _featureId = ScrollableThumbwheelFeatureId;
        /// <summary>
        /// Set during construction so the handler skips one call; cleared at once when no option
        /// matched the initial direction, because then nothing was preselected.
        /// </summary>
        bool _isInitializing = false;
        IDeviceUI _parent = null;
        /// <summary>
        /// Null or empty means the device's own settings; otherwise it is the key into
        /// AppProfileDict and the profile passed on when saving and notifying.
        /// </summary>
        string _profileGuid;
        /// <summary>
        /// Either the device model or one app profile; the constructor throws if neither is found.
        /// </summary>
        Models.Device.Device _model;

        #endregion

        #region Properties

        public int FeatureId { get { return _featureId; } }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(
          "DisplayName", typeof(string), typeof(AttributeOptionSelect), new PropertyMetadata(string.Empty));

        public Brush TextForeground
        {
            get { return (Brush)GetValue(TextForegroundProperty); }
            set { SetValue(TextForegroundProperty, value); }
        }
        public static readonly DependencyProperty TextForegroundProperty = DependencyProperty.Register(
          "TextForeground", typeof(Brush), typeof(AttributeOptionSelect), new PropertyMetadata(null));

        public bool IsCurrentlyEnabled
        {
            get { return (bool)GetValue(IsCurrentlyEnabledProperty); }
            set {
                // The brush is refreshed from the parent window's resources only when the value
                // goes through this wrapper; WPF bindings and styles call SetValue directly and
                // skip this step.
                if (_parent != null)
                {
                    if(value == true)
                    {
                        TextForeground = _parent.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as Brush;
                    }
                    else
                    {
                        TextForeground = _parent.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as Brush;
                    }
                }
                SetValue(IsCurrentlyEnabledProperty, value); }

        }
        public static readonly DependencyProperty IsCurrentlyEnabledProperty = DependencyProperty.Register(
          "IsCurrentlyEnabled", typeof(bool), typeof(AttributeOptionSelect), new PropertyMetadata(true));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
          "IsOpen", typeof(bool), typeof(AttributeOptionSelect), new PropertyMetadata(false));

        public bool IsHilightable
        {
            get { return (bool)GetValue(IsHilightableProperty); }
            set { SetValue(IsHilightableProperty, value); }
        }
        public static readonly DependencyProperty IsHilightableProperty = DependencyProperty.Register(
          "IsHilightable", typeof(bool), typeof(AttributeOptionSelect), new PropertyMetadata(true));

        public ObservableCollection<ObservableAttributeOption> AttributeOptions
        {
            get { return (ObservableCollection<ObservableAttributeOption>)GetValue(AttributeOptionsProperty); }
            set { SetValue(AttributeOptionsProperty, value); }
        }
        public static readonly DependencyProperty AttributeOptionsProperty = DependencyProperty.Register(
          "AttributeOptions", typeof(ObservableCollection<ObservableAttributeOption>), typeof(AttributeOptionSelect), new PropertyMetadata(null));

        public ObservableAttributeOption SelectedOption
        {
            get { return (ObservableAttributeOption)GetValue(SelectedOptionProperty); }
            set
            {
                SetValue(SelectedOptionProperty, value);
            }
        }
        public static readonly DependencyProperty SelectedOptionProperty = DependencyProperty.Register(
          "SelectedOption", typeof(ObservableAttributeOption), typeof(AttributeOptionSelect), new PropertyMetadata(null));


        //Passed down parameters
        public string TextHint
        {
            get { return (string)GetValue(TextHintProperty); }
            set { 
                
                SetValue(TextHintProperty, value);
                // The height rule runs only when the value is set through this wrapper; a binding
                // or XAML attribute sets the dependency property without it.
                if (string.IsNullOrEmpty(value) == true)
                {
                    //keep at same height if no hint
                    Height = 80d;
                }
                else
                {
                    //Grow to accomodate hint height
                    Height = Double.NaN;
                }
            }
        }
        public static readonly DependencyProperty TextHintProperty = DependencyProperty.Register(
          "TextHint", typeof(string), typeof(AttributeOptionSelect), new PropertyMetadata(string.Empty));


        #endregion

        #region Constructors

        //default constructor
        public AttributeOptionSelect()
        {
            // Setting DataContext before InitializeComponent makes the XAML bindings resolve
            // against this control's own dependency properties.
            DataContext = this;
            InitializeComponent();
        }

        //constructor with parameters
        public AttributeOptionSelect(IDeviceUI parent, int featureId, int invDir, string dispName, string guid, List<string> nameList, List<int> valueList) : this()
        {
            _parent = parent;
            _featureId = featureId;
            // Raised before SelectedOption is assigned below, so the selection change that this
            // assignment causes is not saved as a user choice.
            _isInitializing = true;
            _profileGuid = guid;
            TextForeground = parent.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as Brush;
            // A non-empty guid that AppProfileDict does not contain leaves _model null, which the
            // check below turns into an exception.
            if (String.IsNullOrEmpty(guid))
            {
                _model = _parent.DeviceModel.Device;
            }
            else if (_parent.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parent.DeviceModel.AppProfileDict[guid];
            }

            if (_model == null)
            {
                throw new NullReferenceException("AttributeOptionSelect[ctor]: DeviceViewModel may not be null!");
            }

            DisplayName = dispName;
            AttributeOptions = new ObservableCollection<ObservableAttributeOption>();

            ObservableAttributeOption activeOption = null;
            // Options are built only when both lists are non-empty and of equal length; otherwise
            // the control stays empty. Example: names [A, B], values [5, 7] and invDir 7 give two
            // options with B active; if a value repeats, the last match wins.
            if (nameList.Count > 0 && valueList.Count > 0 && nameList.Count == valueList.Count)
            {
                for (int i = 0; i < nameList.Count; i++)
                {
                    ObservableAttributeOption tempItem = new ObservableAttributeOption(nameList[i], valueList[i], true);
                    AttributeOptions.Add(tempItem);
                    if (valueList[i] == invDir)
                    {
                        activeOption = tempItem;
                    }
                }
            }
            if (AttributeOptions.Count > 0)
            {
                // activeOption is still null here when no value matched invDir, which leaves
                // nothing selected.
                SelectedOption = activeOption;
            }
            // With nothing preselected there is no initial selection change to skip, so the flag
            // is dropped.
            if (activeOption == null)
            {
                _isInitializing = false;
            }

            //Height will initially be 80
            Height = 80d;
        }

        #endregion

        #region Public methods

        public void CleanUp()
        {
            // The selection is cleared first, so a SelectionChanged call that this raises finds
            // SelectedOption null and returns without saving.
            SelectedOption = null;
            AttributeOptions.Clear();
            _parent = null;
        }

        #endregion

        #region Event handlers for UI

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is ToggleButton)
            {
                //If the event was triggered via ToggleButton, we consider it handled
                return;
            }

            // A disabled control never toggles open, while hover highlighting below depends only
            // on IsHilightable.
            if (IsCurrentlyEnabled == false)
            {
                return;
            }

            //Toggle open
            IsOpen = !IsOpen;
        }

        private void Button_MouseOver(object sender, MouseEventArgs e)
        {
            if (IsHilightable == false)
            {
                return;
            }

            //highlights item on mouseover
            ListBox parent = VisualTreeServices.GetFirstAncestorOfType<ListBox>(this);
            // Makes the hosting ListBox select this control, so the list highlight follows the
            // mouse; the control must sit inside a ListBox for the lookup to find one.
            parent.SelectedItem = this;
        }

        #endregion

        protected void OptionComboList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips exactly one call after a constructor that preselected an option, treating that
            // call as the result of the initial assignment rather than a user choice.
            if (_isInitializing == true)
            {
                _isInitializing = false;
                return;
            }
            if (SelectedOption == null)
            {
                return;
            }
            // appName stays empty for device-wide settings or when no app entry has this guid; a
            // lookup failure is only traced, and the save below still runs.
            string appName = "";
            try
            {
                if (_parent.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                {
                    appName = _parent.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError($"[Analytics] Error trying to send off event regarding change of 0x2150 slider list. Ex:{ex.ToString()}");
            }

            // Only the first feature with the thumbwheel id and a non-null Global configuration is
            // updated and reported; if none matches, the model is still saved and the change still
            // posted.
            foreach (var item in _model.Features)
            {
                if (item.FeatureId == ScrollableThumbwheelFeatureId && item.Configuration.Global != null)
                {
                    string scrolldirection;
                    // The option's value (not its display text) decides: any value other than the
                    // standard direction counts as inverted.
                    if (SelectedOption.AttributeValue == (int)ScrollDir.StandardScroll)
                    {
                        item.Configuration.Global.InvDir = (int)ScrollDir.StandardScroll;
                        scrolldirection = "thumbwheel_regular";
                    }
                    else
                    {
                        item.Configuration.Global.InvDir = (int)ScrollDir.InversedScroll;
                        scrolldirection = "thumbwheel_inverted";
                    }

                    // The device id goes out as lowercase hex without a prefix, so 16514 becomes
                    // "4082".
                    UIToAnalytics.AddEvent(
                        "settings",
                        scrolldirection,
                        _parent.DeviceId.ToString("x"),
                        "", 
                        "",
                        appName,
                        new ExtIDDeviceExtraInfo(_parent.ExtendedId)
                    );
                    break;
                }
            }

            // The model is saved with the new direction before the manager is notified, and the
            // parent is told last; the notification uses _featureId from the constructor, while
            // the lookup above always uses the thumbwheel constant.
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parent.DeviceId, (ushort)_featureId, (ushort)FeatureProperty.Main, _profileGuid);
            _parent.OptionChanged();
        }
    }
}
