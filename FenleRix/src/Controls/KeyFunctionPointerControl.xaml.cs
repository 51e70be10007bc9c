/*
 * Shows a small label beside an element of a device view, holding text that describes the function
 * currently assigned to that element, and places the label once it loads. Layout hints come from
 * attached properties read from the source element the label points at. Two of them, height and
 * foreground, are also copied onto the label itself. The parameterized constructors pick the
 * device or app profile model and fill in the text right away. The Loaded handler then measures
 * that text and chooses alignment, margin and border before making the label visible, and CleanUp
 * detaches that handler and drops the view and source references.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Gestures;
using FenleRix.Util;

namespace FenleRix.Controls
{
    public partial class KeyFunctionPointerControl : UserControl
    {
        /// <summary>
        /// Height of the source element, read in the constructor and 38 when the source sets
        /// nothing. The label keeps its own copy, raised to at least 16. The inner strategy uses
        /// that copy for its vertical offset, and the corner strategies use it to decide whether a
        /// border line is drawn.
        /// </summary>
        public static readonly DependencyProperty AttachedHeightProperty =
            DependencyProperty.RegisterAttached(
                "AttachedHeight",
                typeof(double?),
                typeof(KeyFunctionPointerControl),
                new PropertyMetadata(38d));

        public static double? GetAttachedHeight(DependencyObject obj)
        {
            return (double?)obj.GetValue(AttachedHeightProperty);
        }

        public static void SetAttachedHeight(DependencyObject obj, double? value)
        {
            obj.SetValue(AttachedHeightProperty, value);
        }

        /// <summary>
        /// Placement rule read from the source. Unknown on the source defers to the value on the
        /// label itself, which is TopLeftInner unless set.
        /// </summary>
        public static readonly DependencyProperty PositionStrategyProperty =
            DependencyProperty.RegisterAttached(
                "PositionStrategy",
                typeof(PositioningStrategy),
                typeof(KeyFunctionPointerControl),
                new PropertyMetadata(PositioningStrategy.TopLeftInner));

        public static PositioningStrategy GetPositionStrategy(DependencyObject obj)
        {
            return (PositioningStrategy)obj.GetValue(PositionStrategyProperty);
        }

        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value)
        {
            obj.SetValue(PositionStrategyProperty, value);
        }

        /// <summary>
        /// Offset from the source used when placing the label: Left and Top for most strategies,
        /// Right for the top-right ones. The default (10, -24, 0, 0) moves the label 10 to the
        /// right and 24 up.
        /// </summary>
        public static readonly DependencyProperty PositionDistanceProperty =
            DependencyProperty.RegisterAttached(
                "PositionDistance",
                typeof(Thickness),
                typeof(KeyFunctionPointerControl),
                new PropertyMetadata(new Thickness(10, -24, 0, 0)));

        public static Thickness GetPositionDistance(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(PositionDistanceProperty);
        }

        public static void SetPositionDistance(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PositionDistanceProperty, value);
        }

        /// <summary>
        /// When non-empty on the source, this text is shown verbatim and no model lookup is made.
        /// </summary>
        public static readonly DependencyProperty TextOverrideProperty =
            DependencyProperty.RegisterAttached(
                "TextOverride",
                typeof(string),
                typeof(KeyFunctionPointerControl),
                new PropertyMetadata(string.Empty));

        public static string GetTextOverride(DependencyObject obj)
        {
            return (string)obj.GetValue(TextOverrideProperty);
        }

        public static void SetTextOverride(DependencyObject obj, string value)
        {
            obj.SetValue(TextOverrideProperty, value);
        }

        /// <summary>
        /// When non-empty on the source, this replaces the source's Tag as the hex id matched
        /// against control ids or gesture ids.
        /// </summary>
        public static readonly DependencyProperty ControlIdOverrideProperty =
            DependencyProperty.RegisterAttached(
                "ControlIdOverride",
                typeof(string),
                typeof(KeyFunctionPointerControl),
                new PropertyMetadata(string.Empty));

        public static string GetControlIdOverride(DependencyObject obj)
        {
            return (string)obj.GetValue(ControlIdOverrideProperty);
        }

        public static void SetControlIdOverride(DependencyObject obj, string value)
        {
            obj.SetValue(ControlIdOverrideProperty, value);
        }

        /// <summary>
        /// Has no default, so it reads null unless set. Loaded then stores the TealHighlightBrush
        /// resource on the label instead.
        /// </summary>
        public static readonly DependencyProperty TextForegroundProperty =
            DependencyProperty.RegisterAttached(
                "TextForeground",
                typeof(SolidColorBrush),
                typeof(KeyFunctionPointerControl));

        public static SolidColorBrush GetTextForeground(DependencyObject obj)
        {
            return (SolidColorBrush)obj.GetValue(TextForegroundProperty);
        }

        public static void SetTextForeground(DependencyObject obj, SolidColorBrush value)
        {
            obj.SetValue(TextForegroundProperty, value);
        }

        private IDeviceUI _parentView;
        private FrameworkElement _source;
        private ushort _featureId;
        private string _profileGuid;
        /// <summary>
        /// Either the device itself or an app profile chosen by guid. It stays null when the guid
        /// is not in the profile dictionary, which ends the text lookup early.
        /// </summary>
        private FenleRix.Models.Device.Device _model;
        /// <summary>
        /// Selects FnControlIds instead of ControlIds when matching the source's id.
        /// </summary>
        private bool _isFnKeyGesture;

        /// <summary>
        /// Assigned only in the six-argument constructor; Control unless a caller passes another
        /// kind.
        /// </summary>
        private readonly PointerType _type = PointerType.Control;

        #region Constructors

        /// <summary>
        /// Base of the other constructors. Loaded reads _source, so only instances built through
        /// them carry the state that positioning needs.
        /// </summary>
        public KeyFunctionPointerControl()
        {
            DataContext = this;
            InitializeComponent();
            // Hidden until Loaded has worked out alignment and margin, so the label is never seen
            // at an unplaced spot.
            Visibility = System.Windows.Visibility.Hidden;

            AddHandler(LoadedEvent, new RoutedEventHandler(KeyFunctionPointerControl_Loaded));
        }

        /// <summary>
        /// Shortcut for a Control-type pointer.
        /// </summary>
        public KeyFunctionPointerControl(IDeviceUI parentView, FrameworkElement source, ushort featureId, string guid, bool isFnKeyGesture)
            : this(parentView, source, featureId, guid, isFnKeyGesture, PointerType.Control)
        { }


        public KeyFunctionPointerControl(IDeviceUI parentView, FrameworkElement source, ushort featureId, string guid, bool isFnKeyGesture, PointerType type)
            : this()
        {
            _parentView = parentView;
            _source = source;
            _featureId = featureId;
            _type = type;
            _profileGuid = guid;
            _isFnKeyGesture = isFnKeyGesture;

            // An empty guid means the device's own settings, and a known guid means that app
            // profile. Any other guid leaves _model null.
            if (string.IsNullOrEmpty(guid))
            {
                _model = _parentView.DeviceModel.Device;
            }
            else if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parentView.DeviceModel.AppProfileDict[guid];
            }

            // GetAttachedHeight returns 38 when the source has no value of its own, so null
            // arrives only when null was set on the source explicitly; the label then keeps its
            // own default.
            var backgroundHeight = GetAttachedHeight(_source);

            if (backgroundHeight != null)
            {
                // Clamped to at least 16: a source height of 10 stores 16, and 40 stores 40.
                SetValue(AttachedHeightProperty, backgroundHeight > 16d ? backgroundHeight : 16d);
            }

            // Text is filled in here, before Loaded, so the Loaded handler can measure it.
            SetPointerText();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Picks the label text in order: TextOverride first, then a model lookup keyed by the
        /// source's id, taking a path that depends on the pointer type. Every early return leaves
        /// FunctionText as it already was.
        /// </summary>
        private void SetPointerText()
        {
            var overridden = GetTextOverride(_source);

            if (!string.IsNullOrEmpty(overridden))
            {
                FunctionText.Text = overridden;
                return;
            }

            // 1. Get ControlId from Model
            // 2. Get Configured Task from Feature
            // 3. Get Matching TaskDescription
            // 4. use Task Description

            var cId = _source.Tag.ToString();
            // The id comes from the source's Tag, which must therefore be set unless TextOverride
            // returned above. A non-empty ControlIdOverride takes precedence over the Tag.
            var cIdSet = GetControlIdOverride(_source);
            if (!string.IsNullOrEmpty(cIdSet))
            {
                cId = cIdSet;
            }

            if (PointerType.Control == _type)
            {
                if (_model == null)
                {
                    return;
                }

                FenleRix.Models.Device.Features.Feature feature = null;
                // Takes the first feature whose FeatureId equals the one given to the constructor.
                // If none matches, no text is set.
                foreach (var f in _model.Features)
                {
                    if (f.FeatureId == _featureId)
                    {
                        feature = f;
                        break;
                    }
                }

                if (feature == null)
                {
                    return;
                }

                FenleRix.Models.Device.Features.ControlId controlId = null;

                // Ids are compared as hex strings ignoring case, so lower-case digits in the Tag
                // still match upper-case ones in IdAsHexString.
                if (_isFnKeyGesture)
                {
                    foreach (var fn in feature.FnControlIds)
                    {
                        if (fn.IdAsHexString.Equals(cId, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            controlId = fn;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var c in feature.ControlIds)
                    {
                        if (c.IdAsHexString.Equals(cId, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            controlId = c;
                            break;
                        }
                    }
                }

                if (controlId == null)
                {
                    return;
                }

                // Takes the first shared task description with the control's task id. If none
                // matches, the text is left unchanged here.
                foreach (var t in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
                {
                    if (t.TaskId == controlId.Task.TaskId)
                    {
                        FunctionText.Text = t.Description;
                        break;
                    }
                }

                // A null Configure counts as false. For configured tasks a parameter summary is
                // appended after " : ". The task class names are compared case-sensitively, and
                // any class other than the three below appends nothing.
                if (controlId.Task.TaskParameters.Configure != null &&
                    controlId.Task.TaskParameters.Configure.Value)
                {
                    if (controlId.Task.TaskClass.Equals("virtualkey"))
                    {
                        var converter = new TaskParamKeystrokeToStringConverter();
                        // The keystroke converter gets the whole parameter object as its value and
                        // the virtual key as its parameter. The modifier converter below gets no
                        // parameter.
                        FunctionText.Text += " : " + converter.Convert(controlId.Task.TaskParameters, typeof(string), controlId.Task.TaskParameters.VirtualKey, null);
                    }
                    else if (controlId.Task.TaskClass.Equals("advancekey") || controlId.Task.TaskClass.Equals("modkeys"))
                    {
                        var converter = new ModKeyParamsToStringConverter();
                        FunctionText.Text += " : " + converter.Convert(controlId.Task.TaskParameters, typeof(string), null, null);
                    }
                }

                // Once a control id has matched, the label is never blank: with no description and
                // no appended summary it shows the task id in hex.
                if (string.IsNullOrEmpty(FunctionText.Text))
                {
                    FunctionText.Text = $"(Missing Description {controlId.Task.TaskIdAsHexString})";
                }
            }
            else if (PointerType.Gesture == _type)
            {
                // Gesture pointers get a fixed placeholder without any model lookup.
                FunctionText.Text = "(Gestures Not Yet Supported)";
            }
            else if (PointerType.ActionGroup == _type)
            {
                // Same feature lookup as the Control branch, then the gesture whose hex id
                // matches. The description is taken from the action group whose Id equals the
                // gesture's ActionGroup, ignoring case. There is no fallback text here, so an
                // unmatched group leaves the text as it was.
                if (_model == null)
                {
                    return;
                }

                FenleRix.Models.Device.Features.Feature feature = null;
                foreach (var f in _model.Features)
                {
                    if (f.FeatureId == _featureId)
                    {
                        feature = f;
                        break;
                    }
                }

                if (feature == null)
                {
                    return;
                }

                Gesture gesture = null;
                foreach (var g in feature.Gestures)
                {
                    if (g.IdAsHexString.Equals(cId, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        gesture = g;
                        break;
                    }
                }

                if (gesture == null)
                {
                    return;
                }

                foreach (var a in _parentView.CoreWindow.CoreModel.Descriptions.GestureActionGroupDescriptions)
                {
                    if (a.Id.Equals(gesture.ActionGroup, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        FunctionText.Text = a.Description;
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Runs once the label is in the visual tree: it resolves strategy, offset and brush from
        /// the source, measures the text and sets alignment, margin and border before showing the
        /// label.
        /// </summary>
        private void KeyFunctionPointerControl_Loaded(object sender, RoutedEventArgs e)
        {
            var positioningStrategy = GetPositionStrategy(_source);

            if (positioningStrategy == PositioningStrategy.Unknown)
            {
                positioningStrategy = (PositioningStrategy)GetValue(PositionStrategyProperty);
            }

            var positioningDistance = GetPositionDistance(_source);

            var textFg = GetTextForeground(_source);
            // Stored on the label itself. TryFindResource returns null if no TealHighlightBrush
            // resource is found.
            SetValue(TextForegroundProperty, textFg == null ? TryFindResource("TealHighlightBrush") : textFg);

            // Measuring against a 480 by 60 box gives the text's desired size within that limit;
            // its width decides which side of the source has room.
            FunctionText.Measure(new Size(480, 60));
            var textSize = FunctionText.DesiredSize;

            double? sourceParentHeight = 0d;

            switch (positioningStrategy)
            {
                // The absolute and parent variants share one placement: anchored top-left at the
                // offset's Left and Top.
                case PositioningStrategy.AbsoluteTopLeft:
                case PositioningStrategy.ParentTopLeft:
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Top;
                    Margin = new Thickness(positioningDistance.Left, positioningDistance.Top, 0, 0);
                    // The left border line depends on the label's stored height: 38 (the default)
                    // draws it, and 20 does not.
                    sourceParentHeight = GetValue(AttachedHeightProperty) as double?;
                    OuterBorder.BorderThickness = sourceParentHeight > 32d &&
                                                  sourceParentHeight != null
                                                      ? new Thickness(1, 0, 0, 0)
                                                      : new Thickness(0, 0, 0, 0);
                    break;
                case PositioningStrategy.AbsoluteTopRight:
                case PositioningStrategy.ParentTopRight:
                    HorizontalAlignment = HorizontalAlignment.Right;
                    VerticalAlignment = VerticalAlignment.Top;
                    // Uses the offset's Right instead of Left; the border follows the same height
                    // rule as top-left.
                    Margin = new Thickness(0, positioningDistance.Top, positioningDistance.Right, 0);
                    sourceParentHeight = GetValue(AttachedHeightProperty) as double?;
                    OuterBorder.BorderThickness = sourceParentHeight > 32d &&
                                                  sourceParentHeight != null
                                                      ? new Thickness(1, 0, 0, 0)
                                                      : new Thickness(0, 0, 0, 0);
                    break;
                case PositioningStrategy.TopLeftInner:
                default:
                    // Works from the source's Margin within the parent's Actual element. With the
                    // default offset and height, a parent 800 wide and a source at margin (100,
                    // 200) that is 50 wide gives left space 800 - 100 + 10 = 710, right space 100
                    // + 50 + 10 = 160 and a vertical offset of 200 - 38 - 24 = 138.
                    var availableSpaceOnLeft = _parentView.Actual.ActualWidth - _source.Margin.Left + positioningDistance.Left;
                    var availableSpaceOnRight = _source.Margin.Left + _source.ActualWidth + positioningDistance.Left;
                    var relativeYOffset = _source.Margin.Top - (double)GetValue(AttachedHeightProperty) + positioningDistance.Top;

                    // In that example a text 300 wide fits into 710, so the label gets left margin
                    // 110 and a left border. Moving the source to margin left 600 gives left space
                    // 210 and right space 660, so the next branch right-aligns it with right
                    // margin 660 - 300 = 360.
                    if (textSize.Width <= availableSpaceOnLeft)
                    {
                        HorizontalAlignment = HorizontalAlignment.Left;
                        OuterBorder.BorderThickness = new Thickness(1, 0, 0, 0);
                        Margin = new Thickness(_source.Margin.Left + positioningDistance.Left, relativeYOffset, 0, 0);
                    }
                    else if (textSize.Width <= availableSpaceOnRight)
                    {
                        HorizontalAlignment = HorizontalAlignment.Right;
                        OuterBorder.BorderThickness = new Thickness(0, 0, 1, 0);
                        Margin = new Thickness(0, relativeYOffset, availableSpaceOnRight - textSize.Width, 0);
                    }
                    else
                    {
                        // When neither side has room, the label is centred horizontally and only
                        // the side of the border follows the larger space.
                        HorizontalAlignment = HorizontalAlignment.Center;
                        if (availableSpaceOnRight > availableSpaceOnLeft)
                        {
                            OuterBorder.BorderThickness = new Thickness(0, 0, 1, 0);
                            Margin = new Thickness(0, relativeYOffset, 0, 0);
                        }
                        else
                        {
                            OuterBorder.BorderThickness = new Thickness(1, 0, 0, 0);
                            Margin = new Thickness(0, relativeYOffset, 0, 0);
                        }
                    }
                    break;
            }

            // Shown only after positioning, matching the Hidden state set in the constructor.
            Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// RemoveHandler finds the handler added in the constructor because the new delegate has
        /// the same method and target. Only the view, source and DataContext references are dropped
        /// here.
        /// </summary>
        public void CleanUp()
        {
            RemoveHandler(LoadedEvent, new RoutedEventHandler(KeyFunctionPointerControl_Loaded));
            _parentView = null;
            _source = null;
            DataContext = null;
        }

        #endregion
    }
}
