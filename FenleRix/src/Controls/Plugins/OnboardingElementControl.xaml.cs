/*
 * Defines a reusable onboarding panel whose texts, button commands, button tags, second-button
 * visibility and main content are all dependency properties set by the host. The control makes
 * itself its own DataContext so its XAML binds straight to those properties. Each of the two
 * button click handlers sends a button_click analytics event when its tag has the form
 * action,deviceuid and the action is one of a fixed set for that button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenleRix.Controls.Plugins
{
    /// <summary>
    /// Interaction logic for OnboardingElementControl.xaml
    /// </summary>
    public partial class OnboardingElementControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Heading text; like the other string properties it defaults to an empty string.
        /// </summary>
        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }
        public static readonly DependencyProperty MainTextProperty = DependencyProperty.Register("MainText", typeof(string), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public string DescriptionText
        {
            get { return (string)GetValue(DescriptionTextProperty); }
            set { SetValue(DescriptionTextProperty, value); }
        }
        public static readonly DependencyProperty DescriptionTextProperty = DependencyProperty.Register("DescriptionText", typeof(string), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public string MainButtonText
        {
            get { return (string)GetValue(MainButtonTextProperty); }
            set { SetValue(MainButtonTextProperty, value); }
        }
        public static readonly DependencyProperty MainButtonTextProperty = DependencyProperty.Register("MainButtonText", typeof(string), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Null by default, like the other two command properties.
        /// </summary>
        public ICommand MainButtonCommand
        {
            get { return (ICommand)GetValue(MainButtonCommandProperty); }
            set { SetValue(MainButtonCommandProperty, value); }
        }
        public static readonly DependencyProperty MainButtonCommandProperty = DependencyProperty.Register("MainButtonCommand", typeof(ICommand), typeof(OnboardingElementControl), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Comma-separated action,deviceuid string read by MainButton_Click for analytics; with the
        /// empty default, nothing is sent.
        /// </summary>
        public string MainButtonTag
        {
            get { return (string)GetValue(MainButtonTagProperty); }
            set { SetValue(MainButtonTagProperty, value); }
        }
        public static readonly DependencyProperty MainButtonTagProperty = DependencyProperty.Register("MainButtonTag", typeof(string), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public string SecondButtonText
        {
            get { return (string)GetValue(SecondButtonTextProperty); }
            set { SetValue(SecondButtonTextProperty, value); }
        }
        public static readonly DependencyProperty SecondButtonTextProperty = DependencyProperty.Register("SecondButtonText", typeof(string), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public string SecondButtonTag
        {
            get { return (string)GetValue(SecondButtonTagProperty); }
            set { SetValue(SecondButtonTagProperty, value); }
        }
        public static readonly DependencyProperty SecondButtonTagProperty = DependencyProperty.Register("SecondButtonTag", typeof(string), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public ICommand SecondButtonCommand
        {
            get { return (ICommand)GetValue(SecondButtonCommandProperty); }
            set { SetValue(SecondButtonCommandProperty, value); }
        }
        public static readonly DependencyProperty SecondButtonCommandProperty = DependencyProperty.Register("SecondButtonCommand", typeof(ICommand), typeof(OnboardingElementControl), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool SecondButtonIsVisible
        {
            get { return (bool)GetValue(SecondButtonIsVisibleProperty); }
            set { SetValue(SecondButtonIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty SecondButtonIsVisibleProperty = DependencyProperty.Register("SecondButtonIsVisible", typeof(bool), typeof(OnboardingElementControl), new PropertyMetadata(default(bool)));

        public string HyperlinkButtonText
        {
            get { return (string)GetValue(HyperlinkButtonTextProperty); }
            set { SetValue(HyperlinkButtonTextProperty, value); }
        }
        public static readonly DependencyProperty HyperlinkButtonTextProperty = DependencyProperty.Register("HyperlinkButtonText", typeof(string), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public ICommand HyperlinkButtonCommand
        {
            get { return (ICommand)GetValue(HyperlinkButtonCommandProperty); }
            set { SetValue(HyperlinkButtonCommandProperty, value); }
        }
        public static readonly DependencyProperty HyperlinkButtonCommandProperty = DependencyProperty.Register("HyperlinkButtonCommand", typeof(ICommand), typeof(OnboardingElementControl), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Arbitrary content of type object, null by default.
        /// </summary>
        public object MainContent
        {
            get { return GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }
        public static readonly DependencyProperty MainContentProperty = DependencyProperty.Register("MainContent", typeof(object), typeof(OnboardingElementControl), new PropertyMetadata(default(object)));

        public OnboardingElementControl()
        {
            // Set before InitializeComponent so the bindings created while the XAML loads resolve
            // against this control's own properties rather than an inherited DataContext.
            DataContext = this;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed between the check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty tag, which is the default, or one without a device field means the click
            // is not counted.
            if (MainButtonTag != "")
            {
                // For a tag like plugin_install,1234 this yields action plugin_install and device
                // uid 1234; any fields after the second are ignored.
                string[] input = MainButtonTag.Split(',');
                // A tag with no comma has a single field and is ignored.
                if (input.Length > 1)
                {
                    string action = input[0];
                    // Parsed before the action is checked, so even an unlisted action throws here
                    // when the second field is not a decimal number in the UInt32 range:
                    // Convert.ToUInt32 raises FormatException or OverflowException.
                    UInt32 deviceuid = Convert.ToUInt32(input[1]);
                    // Only the four listed actions are reported. The event carries the action, the
                    // UDID derived from the numeric id, and the id text exactly as written in the
                    // tag.
                    switch (action)
                    {
                        case "plugin_continue_without_installing":
                        case "plugin_install":
                        case "plugin_cancel":
                        case "plugin_continue":
                            GarlanixAnalytics.UIToAnalytics.AddEvent("ui", "button_click", action, Util.AnalyticsStrings.GetUDID(deviceuid), input[1]);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same tag parsing as MainButton_Click to SecondButtonTag, with its own set of
        /// reported actions.
        /// </summary>
        private void SecondButton_Click(object sender, RoutedEventArgs e)
        {
            if (SecondButtonTag != "")
            {
                string[] input = SecondButtonTag.Split(',');
                if (input.Length > 1)
                {
                    string action = input[0];
                    UInt32 deviceuid = Convert.ToUInt32(input[1]);
                    // Only the two listed actions are reported; any other action is parsed but
                    // sends nothing.
                    switch (action)
                    {
                        case "plugin_nothanks_install":
                        case "plugin_install_tryagain":
                            GarlanixAnalytics.UIToAnalytics.AddEvent("ui", "button_click", action, Util.AnalyticsStrings.GetUDID(deviceuid), input[1]);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
