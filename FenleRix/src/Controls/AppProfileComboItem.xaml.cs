/*
 * Defines a combo box entry for an application profile. The four-argument constructor sets its
 * bindable properties, and those decide which of three XAML blocks appears once the control loads.
 * The control is its own DataContext, so the XAML binds directly to UniqueId, Type, HasProfile and
 * DisplayName. The Type chosen at construction decides both the UniqueId string and which block
 * the Loaded handler makes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using FenleRix.Util;

namespace FenleRix.Controls
{
    public partial class AppProfileComboItem : UserControl
    {
        public static readonly DependencyProperty UniqueIdProperty =
            DependencyProperty.Register("UniqueId", typeof(string), typeof(AppProfileComboItem), new PropertyMetadata(String.Empty));

        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(AppProfileItemType), typeof(AppProfileComboItem), new PropertyMetadata(AppProfileItemType.Default));

        public static readonly DependencyProperty HasProfileProperty =
            DependencyProperty.Register("HasProfile", typeof(bool), typeof(AppProfileComboItem), new PropertyMetadata(false));

        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string), typeof(AppProfileComboItem), new PropertyMetadata(string.Empty));

        private DeviceBase _parent;

        private static readonly Random s_rnd = new Random();

        public string UniqueId
        {
            get { return (string)GetValue(UniqueIdProperty); }
            set { SetValue(UniqueIdProperty, value); }
        }

        public AppProfileItemType Type
        {
            get { return (AppProfileItemType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public bool HasProfile
        {
            get { return (bool)GetValue(HasProfileProperty); }
            set { SetValue(HasProfileProperty, value); }
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }


        public AppProfileComboItem()
        {
            // Setting DataContext before InitializeComponent lets the XAML bindings resolve
            // against this control's own dependency properties as soon as they are created.
            this.DataContext = this;
            this.InitializeComponent();
        }

        public AppProfileComboItem(DeviceBase dev, AppProfileItemType type, string appName, bool hasProfile) 
            : this()
        {
            // Only this constructor attaches the Loaded handler, so items built with the
            // parameterless constructor keep whatever visibility the XAML declares.
            this.Loaded += AppProfileComboItem_Loaded;
            
            _parent = dev;
            Type = type;
            DisplayName = appName;
            HasProfile = hasProfile;

            // Add maps to "addapp" and Default to "default". Any other type gets a random double
            // in [0, 1) formatted as text, such as "0.4172...".
            UniqueId = type == AppProfileItemType.Add ? "addapp" : type == AppProfileItemType.Default ? "default" : String.Format("{0}", s_rnd.NextDouble());

        }

        void AppProfileComboItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Custom shows the detail block, Add shows the add button, and every other type falls
            // through to the default block; each branch returns, so just one block is made
            // visible.
            if (AppProfileItemType.Custom == this.Type)
            {
                AppDetailBlock.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            
            if (AppProfileItemType.Add == this.Type)
            {
                AddAppButton.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            
            DefaultBlock.Visibility = System.Windows.Visibility.Visible;
        }

        private void AddAppButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops the routed event from bubbling on to ancestor
            // elements.
            e.Handled = true;
        }
    }
}
