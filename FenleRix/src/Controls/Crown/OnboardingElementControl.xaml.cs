/*
 * A reusable onboarding panel whose heading, description, optional main content and three button
 * text-and-command pairs are all set from outside through dependency properties, so hosts can bind
 * or style them in XAML. The constructor makes the control its own DataContext before
 * InitializeComponent, so bindings in its markup without an explicit source resolve against these
 * properties. The same assignment also replaces any DataContext the control would otherwise
 * inherit from its parent.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace FenleRix.Controls.Crown
{
    /// <summary>
    /// Interaction logic for OnboardingElementControl.xaml
    /// </summary>
    public partial class OnboardingElementControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each registered name must equal its CLR wrapper's name, because XAML and bindings call
        /// GetValue and SetValue directly and skip the wrapper. Text properties default to an empty
        /// string rather than null.
        /// </summary>
        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register("MainText", typeof(String), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DescriptionTextProperty =
            DependencyProperty.Register("DescriptionText", typeof(String), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MainButtonTextProperty =
            DependencyProperty.Register("MainButtonText", typeof(String), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Commands default to null, which leaves a bound button with no command to run.
        /// </summary>
        public static readonly DependencyProperty MainButtonCommandProperty =
            DependencyProperty.Register("MainButtonCommand", typeof(ICommand), typeof(OnboardingElementControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SecondButtonTextProperty =
            DependencyProperty.Register("SecondButtonText", typeof(String), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecondButtonCommandProperty =
            DependencyProperty.Register("SecondButtonCommand", typeof(ICommand), typeof(OnboardingElementControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SecondButtonIsVisibleProperty =
            DependencyProperty.Register("SecondButtonIsVisible", typeof(Boolean), typeof(OnboardingElementControl), new PropertyMetadata(false));

        public static readonly DependencyProperty HyperlinkButtonTextProperty =
            DependencyProperty.Register("HyperlinkButtonText", typeof(String), typeof(OnboardingElementControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty HyperlinkButtonCommandProperty =
            DependencyProperty.Register("HyperlinkButtonCommand", typeof(ICommand), typeof(OnboardingElementControl), new PropertyMetadata(null));

        /// <summary>
        /// Typed as Object with a null default, so any element or data object can be supplied as
        /// the panel's main content.
        /// </summary>
        public static readonly DependencyProperty MainContentProperty =
            DependencyProperty.Register("MainContent", typeof(Object), typeof(OnboardingElementControl), new PropertyMetadata(null));

        /// <summary>
        /// Put any validation or side effects in property metadata, not in these setters, because
        /// bindings and styles bypass them.
        /// </summary>
        public String MainText
        {
            get { return (String)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        public String DescriptionText
        {
            get { return (String)GetValue(DescriptionTextProperty); }
            set { SetValue(DescriptionTextProperty, value); }
        }

        public String MainButtonText
        {
            get { return (String)GetValue(MainButtonTextProperty); }
            set { SetValue(MainButtonTextProperty, value); }
        }

        public ICommand MainButtonCommand
        {
            get { return (ICommand)GetValue(MainButtonCommandProperty); }
            set { SetValue(MainButtonCommandProperty, value); }
        }

        public String SecondButtonText
        {
            get { return (String)GetValue(SecondButtonTextProperty); }
            set { SetValue(SecondButtonTextProperty, value); }
        }

        public ICommand SecondButtonCommand
        {
            get { return (ICommand)GetValue(SecondButtonCommandProperty); }
            set { SetValue(SecondButtonCommandProperty, value); }
        }

        public Boolean SecondButtonIsVisible
        {
            get { return (Boolean)GetValue(SecondButtonIsVisibleProperty); }
            set { SetValue(SecondButtonIsVisibleProperty, value); }
        }

        public String HyperlinkButtonText
        {
            get { return (String)GetValue(HyperlinkButtonTextProperty); }
            set { SetValue(HyperlinkButtonTextProperty, value); }
        }

        public ICommand HyperlinkButtonCommand
        {
            get { return (ICommand)GetValue(HyperlinkButtonCommandProperty); }
            set { SetValue(HyperlinkButtonCommandProperty, value); }
        }

        public Object MainContent
        {
            get { return (Object)GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }

        public OnboardingElementControl()
        {
            // Must come before InitializeComponent so bindings created while the markup loads
            // already see the control as their source. A binding that a parent places on this
            // control without an explicit source therefore also resolves here, not against the
            // parent's data.
            DataContext = this;
            InitializeComponent();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Dependency properties already notify bindings on their own; this raises the separate
        /// PropertyChanged event with the given name and does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
