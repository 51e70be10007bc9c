/*
 * Shows the function currently assigned to one key, button or gesture of a device, then places
 * itself beside that source element once loaded. The full constructor picks the device or
 * app-profile model to read, copies a height from the source and fills the text through
 * SetPointerText. The Loaded handler measures the text, reads the placement attached properties
 * from the source, sets alignment, margins and border side, and only then makes the control
 * visible. Attached properties set on the source element control both the text overrides and the
 * placement. CleanUp detaches the Loaded handler and drops the parent and source references.
 */
using GarlanixEmoji;
using GarlanixEmoji.AppSpecific;

using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Util;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenleRix.Controls
{
    public partial class TravaKeyFunctionPointerControl : UserControl
    {
        /// <summary>
        /// Parent device view. It supplies the device model, the app profile dictionary, the device
        /// id, the core window services and the width used to bound placement. CleanUp sets it to
        /// null.
        /// </summary>
        IDeviceUI _parentView;
        /// <summary>
        /// Element this pointer describes. Its Tag holds the control id, and attached properties
        /// set on it override the text and the placement.
        /// </summary>
        FrameworkElement _source;
        ushort _featureId;
        /// <summary>
        /// Model searched for the feature. It stays null when a non-empty guid is not in
        /// AppProfileDict, and then SetPointerText leaves Control and ActionGroup pointers without
        /// model text.
        /// </summary>
        Device _model;
        /// <summary>
        /// Selects the Fn-layer lookups (GetFnControlById, GetFnGestureById, the Duolink action
        /// group) instead of the standard ones.
        /// </summary>
        bool _isFnKeyGesture;
        /// <summary>
        /// Guid passed to the plugin manifest scanner. It holds a fixed value when no guid is
        /// given, the given guid when it is known, and stays null otherwise.
        /// </summary>
        string _profileGuid;


        #region Properties
        /// <summary>
        /// Chooses the SetPointerText branch. The parameterless and five-argument constructors
        /// leave it at Control.
        /// </summary>
        private PointerType _type = PointerType.Control;

        /// <summary>
        /// Defaults to 30. The constructor copies the source's value onto this control, raised to
        /// at least 16, and the Loaded handler reads it for border thickness and vertical offset.
        /// </summary>
        public static readonly DependencyProperty AttachedHeightProperty = DependencyProperty.RegisterAttached(
              "AttachedHeight", typeof(double?)
            , typeof(TravaKeyFunctionPointerControl), new UIPropertyMetadata(30.0));
        public static double? GetAttachedHeight(DependencyObject obj)
        {
            return (double?)obj.GetValue(AttachedHeightProperty);
        }
        public static void SetAttachedHeight(DependencyObject obj, double? value)
        {
            obj.SetValue(AttachedHeightProperty, value);
        }

        /// <summary>
        /// The default ORs RelativeSelfTopCenter with the enum's zero value, which yields
        /// RelativeSelfTopCenter. The Loaded handler falls back to this control's own value only
        /// when the source's value equals the zero value.
        /// </summary>
        public static readonly DependencyProperty PositionStrategyProperty = DependencyProperty.RegisterAttached(
            "PositionStrategy", typeof(PositioningStrategy)
            , typeof(TravaKeyFunctionPointerControl), new UIPropertyMetadata(default(PositioningStrategy) | PositioningStrategy.RelativeSelfTopCenter));
        public static PositioningStrategy GetPositionStrategy(DependencyObject obj)
        {
            return (PositioningStrategy)obj.GetValue(PositionStrategyProperty);
        }
        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value)
        {
            obj.SetValue(PositionStrategyProperty, value);
        }

        /// <summary>
        /// Gap between the pointer's bottom and the source's top margin in RelativeSelfTopCenter
        /// placement, 12 by default.
        /// </summary>
        public static readonly DependencyProperty RelativeSelfTopMarginProperty = DependencyProperty.RegisterAttached(
            "RelativeSelfTopMargin", typeof(double)
            , typeof(TravaKeyFunctionPointerControl), new UIPropertyMetadata(12.0));
        public static double GetRelativeSelfTopMargin(DependencyObject obj)
        {
            return (double)obj.GetValue(RelativeSelfTopMarginProperty);
        }
        public static void SetRelativeSelfTopMargin(DependencyObject obj, double value)
        {
            obj.SetValue(RelativeSelfTopMarginProperty, value);
        }

        /// <summary>
        /// Offsets used by the absolute, parent, RelativeSelfRight and TopLeftInner placements. The
        /// default moves 10 to the left side only.
        /// </summary>
        public static readonly DependencyProperty PositionDistanceProperty = DependencyProperty.RegisterAttached(
              "PositionDistance", typeof(Thickness)
            , typeof(TravaKeyFunctionPointerControl), new UIPropertyMetadata(new Thickness(10, 0, 0, 0)));
        public static Thickness GetPositionDistance(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(PositionDistanceProperty);
        }
        public static void SetPositionDistance(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PositionDistanceProperty, value);
        }

        /// <summary>
        /// When set non-empty on the source, this text is shown as it is and every model lookup is
        /// skipped.
        /// </summary>
        public static readonly DependencyProperty TextOverrideProperty = DependencyProperty.RegisterAttached(
              "TextOverride", typeof(string)
            , typeof(TravaKeyFunctionPointerControl), new UIPropertyMetadata(string.Empty));
        public static string GetTextOverride(DependencyObject obj)
        {
            return (string)obj.GetValue(TextOverrideProperty);
        }
        public static void SetTextOverride(DependencyObject obj, string value)
        {
            obj.SetValue(TextOverrideProperty, value);
        }

        /// <summary>
        /// When set non-empty on the source, it replaces the source's Tag as the id used for
        /// control and gesture lookups.
        /// </summary>
        public static readonly DependencyProperty ControlIdOverrideProperty = DependencyProperty.RegisterAttached(
              "ControlIdOverride", typeof(string)
            , typeof(TravaKeyFunctionPointerControl), new UIPropertyMetadata(string.Empty));
        public static string GetControlIdOverride(DependencyObject obj)
        {
            return (string)obj.GetValue(ControlIdOverrideProperty);
        }
        public static void SetControlIdOverride(DependencyObject obj, string value)
        {
            obj.SetValue(ControlIdOverrideProperty, value);
        }

        /// <summary>
        /// Has no default value and no callback. The Loaded handler copies the source's brush onto
        /// this control, or the OverlayWashBrush resource when the source has none.
        /// </summary>
        public static readonly DependencyProperty TextForegroundProperty = DependencyProperty.RegisterAttached(
              "TextForeground", typeof(SolidColorBrush)
            , typeof(TravaKeyFunctionPointerControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        public static SolidColorBrush GetTextForeground(DependencyObject obj)
        {
            return (SolidColorBrush)obj.GetValue(TextForegroundProperty);
        }
        public static void SetTextForeground(DependencyObject obj, SolidColorBrush value)
        {
            obj.SetValue(TextForegroundProperty, value);
        }

        #endregion


        #region Constructor
        /// <summary>
        /// Makes the control its own DataContext so bindings in its markup resolve against it. It
        /// starts hidden so it stays invisible until the Loaded handler has set its placement.
        /// CleanUp removes the Loaded handler added here.
        /// </summary>
        public TravaKeyFunctionPointerControl()
        {
            this.DataContext = this;
            this.InitializeComponent();
            this.Visibility = Visibility.Hidden;
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(TravaKeyFunctionPointerControl_Loaded));
        }

        /// <summary>
        /// Same as the full constructor with the pointer type fixed to Control.
        /// </summary>
        public TravaKeyFunctionPointerControl(IDeviceUI parentView, FrameworkElement source, ushort featureId, string guid, bool isFnKeyGesture) : this(parentView, source, featureId, guid, isFnKeyGesture, PointerType.Control)
        {
        }

        /// <summary>
        /// The Loaded handler and SetPointerText both read _source and _parentView, so placement
        /// and text depend on a constructor that sets them.
        /// </summary>
        public TravaKeyFunctionPointerControl(IDeviceUI parentView, FrameworkElement source, ushort featureId, string guid, bool isFnKeyGesture, PointerType type) : this()
        {
            _parentView = parentView;
            _source = source;
            _featureId = featureId;
            _type = type;
            _isFnKeyGesture = isFnKeyGesture;

            // An empty guid selects the device's own model with a fixed profile guid. A guid found
            // in AppProfileDict selects that profile's model. Any other guid leaves both fields
            // null.
            if (string.IsNullOrEmpty(guid))
            {
                _model = _parentView.DeviceModel.Device;
                _profileGuid = "9ce6ef53-2501-4ecc-93fe-06a076b1695e";
            }
            else if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parentView.DeviceModel.AppProfileDict[guid];
                _profileGuid = guid;
            }

            //For non-standard sizing text_pointers such as G502
            double? height = GetAttachedHeight(_source);
            // Because the property defaults to 30, this test skips only a source that explicitly
            // holds null. Example: a source height of 12 is stored as 16, while 40 stays 40.
            if (height != null)
                this.SetValue(TravaKeyFunctionPointerControl.AttachedHeightProperty, (height > 16) ? height : 16);

            // The text is set here, before Loaded, so the handler can measure it for placement.
            this.SetPointerText();
        }
        #endregion


        #region Methods
        /// <summary>
        /// Builds FunctionText, or the emoji fields, for the current pointer type. A text override
        /// on the source wins outright. Otherwise the control id comes from the source's Tag, or
        /// from its id override, and the Control and ActionGroup branches look up the first feature
        /// whose id matches _featureId. Each early return leaves the text as the markup set it.
        /// </summary>
        private void SetPointerText()
        {
            string controlText = GetTextOverride(_source);
            if (!string.IsNullOrEmpty(controlText))
            {
                this.FunctionText.Text = controlText;
                return;
            }

            // The Tag is read before the override is checked, so the source needs a Tag even when
            // ControlIdOverride is set.
            string controlId = _source.Tag.ToString();
            string overrideControlId = GetControlIdOverride(_source);
            if (!string.IsNullOrEmpty(overrideControlId))
                controlId = overrideControlId;

            if (PointerType.Control == _type)
            {
                Feature feature = null;
                if (_model == null)
                    return;
                foreach (Feature f in _model.Features)
                {
                    if (f.FeatureId == _featureId)
                    {
                        feature = f;
                        break;
                    }
                }

                if (feature == null)
                    return;

                // The Fn flag decides which control table the id is searched in. A missing control
                // ends the method with no text.
                ControlId cid = null;
                if (_isFnKeyGesture)
                    cid = feature.GetFnControlById(controlId);
                else
                    cid = feature.GetControlById(controlId);

                if (cid == null)
                    return;

                // First attempt: translate the task's own Name through the plugin scanner. If the
                // task has no Name, find the plugin task whose WinId string equals the task id as
                // a hex string and translate that task's name.
                if (!string.IsNullOrEmpty(_profileGuid))
                {
                    if (!string.IsNullOrEmpty(cid.Task.Name))
                    {
                        FunctionText.Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, cid.Task.Name);
                    }
                    else
                    {
                        var pluginDevice = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginDeviceByGuid(_parentView.DeviceId, _profileGuid);
                        if (pluginDevice != null)
                        {
                            var pluginTask = pluginDevice.Tools.PluginTasks.FirstOrDefault(t => t.WinId == cid.Task.TaskIdAsHexString);
                            if (pluginTask != null)
                            {
                                this.FunctionText.Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, pluginTask.Name);
                            }
                        }
                    }
                }

                // Second attempt: take the first core task description whose numeric TaskId
                // matches.
                if (string.IsNullOrEmpty(this.FunctionText.Text))
                {
                    foreach (var td in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
                    {
                        if (td.TaskId == cid.Task.TaskId)
                        {
                            this.FunctionText.Text = td.Description;
                            break;
                        }
                    }
                }
                // Third attempt: match plugin tasks numerically by converting each WinId from hex.
                // This differs from the string equality used above. The translation call passes
                // false as a third argument.
                if (string.IsNullOrEmpty(this.FunctionText.Text))
                {
                    var pluginDevice = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginDeviceByGuid(_parentView.DeviceId, _profileGuid);
                    if (pluginDevice != null)
                    {
                        var pluginTask = pluginDevice.Tools.PluginTasks.FirstOrDefault(t => LanbeTro.Helpers.NumberHelper.ConvertHexStringToUint(t.WinId) == cid.Task.TaskId);
                        if (pluginTask != null)
                        {
                            this.FunctionText.Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, pluginTask.Name, false);
                        }
                    }
                    if (string.IsNullOrEmpty(this.FunctionText.Text))
                    {
                        // Last resort, for example "(Missing Description " followed by the task's
                        // hex id and ")".
                        this.FunctionText.Text = string.Format("(Missing Description {0})", cid.Task.TaskIdAsHexString);
                    }
                }

                // A suffix is added only when the nullable Configure flag is true; null or false
                // leave the text as it is. The task class then picks the form: keystroke text for
                // virtualkey, modifier text for advancekey and modkeys, separate emoji fields for
                // emoji, and a title for emojiwechat.
                if (!string.IsNullOrEmpty(this.FunctionText.Text))
                {
                    if (cid.Task.TaskParameters.Configure != null)
                    {
                        if (cid.Task.TaskParameters.Configure == true)
                        {
                            if (cid.Task.TaskClass.Equals("virtualkey"))
                            {
                                TaskParamKeystrokeToStringConverter vkConv = new TaskParamKeystrokeToStringConverter();
                                // The converter receives the parameters as its value and the
                                // virtual key as its converter parameter, and the result is
                                // appended after " : ".
                                this.FunctionText.Text += " : " + (string)vkConv.Convert(cid.Task.TaskParameters, typeof(string), cid.Task.TaskParameters.VirtualKey, null);
                            }
                            else if (cid.Task.TaskClass.Equals("advancekey") || cid.Task.TaskClass.Equals("modkeys"))
                            {
                                ModKeyParamsToStringConverter mkConv = new ModKeyParamsToStringConverter();
                                this.FunctionText.Text += " : " + (string)mkConv.Convert(cid.Task.TaskParameters, typeof(string), null, null);
                            }
                            else if (cid.Task.TaskClass.Equals("emoji"))
                            {
                                // Emoji pointers show the glyph in EmojiText and a name in
                                // EmojiTextName instead. The Loaded handler shifts EmojiTextName
                                // right by EmojiText's width.
                                this.FunctionText.Text = ""; // clear function text
                                EmojiText.Text = cid.Task.TaskParameters.Command + " ";
                                string emojiName = cid.Task.TaskParameters.Command10;
                                // The name comes from the emoji table keyed by Command, and
                                // Command10 is used when the lookup returns null.
                                var e = GarlanixEmoji.EmojiData.Lookup[cid.Task.TaskParameters.Command];
                                if (e != null)
                                {
                                    emojiName = e.Name;
                                }
                                // Capitalizes only the first character. Example: "grinning face"
                                // becomes "Grinning face".
                                EmojiTextName.Text = emojiName.First().ToString().ToUpper() + emojiName.Substring(1);
                            }
                            else if (cid.Task.TaskClass.Equals("emojiwechat"))
                            {
                                // Appends the looked-up title, or the raw Command10 when the
                                // lookup returns null.
                                var info = WeChatEmoji.Lookup(cid.Task.TaskParameters.Command);
                                if (info != null)
                                {
                                    this.FunctionText.Text += " : " + info.Title;
                                }
                                else
                                {
                                    this.FunctionText.Text += " : " + cid.Task.TaskParameters.Command10;
                                }
                            }
                        }
                    }
                }
            }
            else if (PointerType.Gesture == _type)
            {
                // Gesture pointers always show this fixed placeholder text.
                this.FunctionText.Text = "(Gestures Not Yet Supported)";
            }
            else if (PointerType.ActionGroup == _type)
            {
                // Action-group pointers resolve their feature the same way as control pointers.
                Feature feature = null;
                if (_model == null)
                    return;
                foreach (Feature f in _model.Features)
                {
                    if (f.FeatureId == _featureId)
                    {
                        feature = f;
                        break;
                    }
                }

                if (feature == null)
                    return;

                // The hot-settings feature has a single action group in its configuration: Duolink
                // for the Fn layer, Standard otherwise. A missing group or task is traced as an
                // error and leaves the text unset.
                if (_featureId == LanbeTro.Constants.FEATURE_WINDOWS_HOT_SETTINGS)
                {
                    GestureAction gAction = null;
                    if (_isFnKeyGesture)
                        gAction = feature.Configuration.Duolink.ActionGroup;
                    else
                        gAction = feature.Configuration.Standard.ActionGroup;

                    if (gAction == null)
                    {
                        LanbeTro.GarlanixTracer.TraceError("GestureAction gAction object is null. That's not supposed to happen. Check feature x2150 XML settings.");
                        return;
                    }

                    if (gAction.Task == null)
                    {
                        LanbeTro.GarlanixTracer.TraceError("gAction.Task object is null. That's not supposed to happen. Check feature x2150 XML settings.");
                        return;
                    }

                    // Same plugin lookup as for controls: the task Name first, then the plugin
                    // task whose WinId equals the hex task id.
                    if (!string.IsNullOrEmpty(_profileGuid))
                    {
                        if (!string.IsNullOrEmpty(gAction.Task.Name))
                        {
                            FunctionText.Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, gAction.Task.Name);
                        }
                        else
                        {
                            var pluginDevice = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginDeviceByGuid(_parentView.DeviceId, _profileGuid);
                            if (pluginDevice != null)
                            {
                                var pluginTask = pluginDevice.Tools.PluginTasks.FirstOrDefault(t => t.WinId == gAction.Task.TaskIdAsHexString);
                                if (pluginTask != null)
                                {
                                    this.FunctionText.Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, pluginTask.Name);
                                }
                            }
                        }
                    }

                    // Runs whatever the block above produced. A task Name, or else a non-empty
                    // TaskParameters.TaskId, replaces the text with its plugin translation.
                    if (!string.IsNullOrEmpty(gAction.Task.Name))
                        FunctionText.Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, gAction.Task.Name);
                    else if (gAction.Task.TaskParameters != null && !string.IsNullOrEmpty(gAction.Task.TaskParameters.TaskId))
                        FunctionText.Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, gAction.Task.TaskParameters.TaskId);

                    // Text that is not blank ends the method. Otherwise the first action-group
                    // description whose id matches the group's id, ignoring case, is used.
                    if (!string.IsNullOrWhiteSpace(FunctionText.Text))
                        return;

                    foreach (var gid in _parentView.CoreWindow.CoreModel.Descriptions.GestureActionGroupDescriptions)
                    {
                        if (gid.Id.Equals(gAction.Id, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.FunctionText.Text = gid.Description;
                            break;
                        }
                    }
                }
                else
                {
                    // Other features look up the gesture by control id, then use the first
                    // action-group description matching the gesture's ActionGroup, ignoring case.
                    Gesture gesture = null;
                    if (_isFnKeyGesture)
                        gesture = feature.GetFnGestureById(controlId);
                    else
                        gesture = feature.GetGestureById(controlId);

                    if (gesture == null)
                        return;

                    foreach (var gid in _parentView.CoreWindow.CoreModel.Descriptions.GestureActionGroupDescriptions)
                    {
                        if (gid.Id.Equals(gesture.ActionGroup, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.FunctionText.Text = gid.Description;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the pointer relative to the source inside the parent and then shows it. In
        /// overallMargins only Left and Right are read, as the 32-unit bounds used by
        /// RelativeSelfTopCenter placement.
        /// </summary>
        private void TravaKeyFunctionPointerControl_Loaded(object sender, RoutedEventArgs e)
        {
            Thickness overallMargins = new Thickness(32, 24, 32, 32);
            PositioningStrategy ps = GetPositionStrategy(_source);
            if (ps == default(PositioningStrategy))
                ps = (PositioningStrategy)GetValue(PositionStrategyProperty);

            var positionDistance = GetPositionDistance(_source);

            var textColor = GetTextForeground(_source);
            // The source's brush wins. Otherwise the named resource is used, and TryFindResource
            // yields null when that resource is missing.
            SetValue(TextForegroundProperty, textColor ?? TryFindResource("OverlayWashBrush"));

            // Measuring within 480 by 60 gives the text size that TopLeftInner placement compares
            // against the space on each side.
            this.FunctionText.Measure(new Size(480, 60));
            Size desiredSize = this.FunctionText.DesiredSize;

            // update these properties depending on root/inner defined functiontext size
            EmojiTextName.Margin = new Thickness(
                  EmojiTextName.Margin.Left + EmojiText.ActualWidth
                , EmojiTextName.Margin.Top
                , EmojiTextName.Margin.Right
                , EmojiTextName.Margin.Bottom
                );
            // Starts the emoji title right after the measured function text so it follows " : " on
            // the same line.
            WeChatEmojiText.Margin = new Thickness(
                  FunctionText.DesiredSize.Width
                , WeChatEmojiText.Margin.Top
                , WeChatEmojiText.Margin.Right
                , WeChatEmojiText.Margin.Bottom
                );

            switch (ps)
            {
                case PositioningStrategy.AbsoluteTopLeft:
                case PositioningStrategy.ParentTopLeft:
                    this.HorizontalAlignment = HorizontalAlignment.Left;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = new Thickness(positionDistance.Left, positionDistance.Top, 0, 0);
                    // A left border is drawn only when the stored height exceeds 32, so the
                    // default 30 gets none.
                    this.OuterBorder.BorderThickness = new Thickness((GetValue(AttachedHeightProperty) as double?) > 32 ? 1 : 0, 0, 0, 0);
                    break;

                case PositioningStrategy.AbsoluteTopRight:
                case PositioningStrategy.ParentTopRight:
                    this.HorizontalAlignment = HorizontalAlignment.Right;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    // Right-aligned, so the distance is applied as the right margin instead of the
                    // left.
                    this.Margin = new Thickness(0, positionDistance.Top, positionDistance.Right, 0);
                    this.OuterBorder.BorderThickness = new Thickness((GetValue(AttachedHeightProperty) as double?) > 32 ? 1 : 0, 0, 0, 0);
                    break;

                // Centres the pointer horizontally over the source and sits it
                // RelativeSelfTopMargin above the source's top, using OuterBorder's desired size.
                // Example: source left 100, width 40 and pointer width 80 give a left margin of
                // 100 + 20 - 40 = 80.
                case PositioningStrategy.RelativeSelfTopCenter:
                    this.HorizontalAlignment = _source.HorizontalAlignment;
                    this.VerticalAlignment = _source.VerticalAlignment;
                    // Clamps at the right edge. Example: parent width 500, source left 440, width
                    // 40 and pointer width 80 put the right edge at 500, which is past 468, so the
                    // left margin becomes 500 - 32 - 80 = 388.
                    if (_source.Margin.Left + _source.ActualWidth / 2 + OuterBorder.DesiredSize.Width / 2 > _parentView.Actual.ActualWidth - overallMargins.Right)
                    {
                        LanbeTro.GarlanixTracer.TraceInformation("[KeyboardUI] The task name is pushing too far to the right...adjusting.");
                        this.Margin = new Thickness(_parentView.Actual.ActualWidth - overallMargins.Right - OuterBorder.DesiredSize.Width, _source.Margin.Top - OuterBorder.DesiredSize.Height - GetRelativeSelfTopMargin(_source), 0, 0); //RELATIVE TO SELF TOP CENTER...
                    }
                    else if (_source.Margin.Left + _source.ActualWidth / 2 - OuterBorder.DesiredSize.Width / 2 < overallMargins.Left)
                    {
                        LanbeTro.GarlanixTracer.TraceInformation("[KeyboardUI] The task name is pushing too far to the left...adjusting.");
                        this.Margin = new Thickness(overallMargins.Left, _source.Margin.Top - OuterBorder.DesiredSize.Height - GetRelativeSelfTopMargin(_source), 0, 0); //RELATIVE TO SELF TOP CENTER...
                    }
                    else
                    {
                        this.Margin = new Thickness(_source.Margin.Left + _source.ActualWidth / 2 - OuterBorder.DesiredSize.Width / 2, _source.Margin.Top - OuterBorder.DesiredSize.Height - GetRelativeSelfTopMargin(_source), 0, 0); //RELATIVE TO SELF TOP CENTER...
                    }
                    break;

                case PositioningStrategy.RelativeSelfRight:
                    this.HorizontalAlignment = _source.HorizontalAlignment;
                    this.VerticalAlignment = _source.VerticalAlignment;
                    // Places the pointer past the source's right edge, offset by the distance's
                    // Left and Top values.
                    this.Margin = new Thickness(_source.Margin.Left + _source.ActualWidth + positionDistance.Left, _source.Margin.Top + positionDistance.Top, 0, 0);
                    break;

                // Covers TopLeftInner and every other value. Example: parent 600, source left 100
                // and width 50, distance left 10 give spaceRight 600 - 100 + 10 = 510 and
                // spaceLeft 100 + 50 + 10 = 160. A source top of 200 with height 30 gives
                // shiftYPos 170.
                case PositioningStrategy.TopLeftInner:
                default:
                    double spaceRight = _parentView.Actual.ActualWidth - _source.Margin.Left + positionDistance.Left;
                    double spaceLeft = _source.Margin.Left + _source.ActualWidth + positionDistance.Left;
                    double shiftYPos = _source.Margin.Top - (double)GetValue(AttachedHeightProperty) + positionDistance.Top;
                    // With text width 300 ≤ 510, the pointer is left-aligned at 110 with its
                    // border on the left.
                    if (desiredSize.Width <= spaceRight)
                    {
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        this.OuterBorder.BorderThickness = new Thickness(1, 0, 0, 0);
                        this.Margin = new Thickness(_source.Margin.Left + positionDistance.Left, shiftYPos, 0, 0);
                    }
                    else if (desiredSize.Width <= spaceLeft)
                    {
                        // Otherwise, right-aligned so its right edge lands at spaceLeft from the
                        // left, with the border on the right.
                        this.HorizontalAlignment = HorizontalAlignment.Right;
                        this.OuterBorder.BorderThickness = new Thickness(0, 0, 1, 0);
                        this.Margin = new Thickness(0, shiftYPos, spaceLeft - desiredSize.Width, 0);
                    }
                    else
                    {
                        // Text too wide for either side is centred, with the border on the side
                        // that has more space.
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        if (spaceLeft > spaceRight)
                        {
                            this.OuterBorder.BorderThickness = new Thickness(0, 0, 1, 0);
                            this.Margin = new Thickness(0, shiftYPos, 0, 0);
                        }
                        else
                        {
                            this.OuterBorder.BorderThickness = new Thickness(1, 0, 0, 0);
                            this.Margin = new Thickness(0, shiftYPos, 0, 0);
                        }
                    }
                    break;
            }

            // Shown only now, so the control never appears before its margins are set.
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Used for setting parent references to null.
        /// </summary>
        public void CleanUp()
        {
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in the constructor.
            this.RemoveHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(TravaKeyFunctionPointerControl_Loaded));
            _parentView = null;
            _source = null;
            this.DataContext = null;
        }
        #endregion
    }
}
