/*
 * Shows a group of notification checkboxes bound to four boolean dependency properties and keeps
 * them in step with named user options held by the CoreUI model. Setting or replacing CoreUI calls
 * Reset. Reset first adds any of the four option names missing from the user options, then saves
 * and broadcasts the change, and then copies each option's "1"/"0" value into the matching
 * property. GlobalOption_Changed writes a checkbox's state back to the option named by its Tag.
 * The availability setters show or hide single checkboxes and collapse the header once all four
 * are hidden.
 */
namespace FenleRix.Controls
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Calbelia;
    using Models.Common.Options;
    using Util;

    public partial class DeviceGlobalsControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Null by default, so ResetGlobalOptions and GlobalOption_Changed do nothing until a
        /// CoreUI is assigned.
        /// </summary>
        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register("CoreUI",
            typeof (ICoreUI), typeof (DeviceGlobalsControl), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, which matches the "1" given to a missing option; ResetGlobalOptions
        /// overwrites it from showLockNotifications, and the next three flags follow the same
        /// pattern with their own option names.
        /// </summary>
        public static readonly DependencyProperty IsNotifyLockEnabledProperty =
            DependencyProperty.Register("IsNotifyLockEnabled", typeof (bool), typeof (DeviceGlobalsControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty IsNotifyBatteryEnabledProperty =
            DependencyProperty.Register("IsNotifyBatteryEnabled", typeof (bool), typeof (DeviceGlobalsControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty IsNotifyBacklightingEnabledProperty = DependencyProperty.Register(
            "IsNotifyBacklightingEnabled", typeof (bool), typeof (DeviceGlobalsControl), new PropertyMetadata(true));

        public static readonly DependencyProperty IsNotifyMicMuteEnabledProperty = DependencyProperty.Register(
            "IsNotifyMicMuteEnabled", typeof(bool), typeof(DeviceGlobalsControl), new PropertyMetadata(true));

        public ICoreUI CoreUI
        {
            get { return (ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); }
        }

        public bool IsNotifyLockEnabled
        {
            get { return (bool)GetValue(IsNotifyLockEnabledProperty); }
            set { SetValue(IsNotifyLockEnabledProperty, value); }
        }

        public bool IsNotifyBatteryEnabled
        {
            get { return (bool)GetValue(IsNotifyBatteryEnabledProperty); }
            set { SetValue(IsNotifyBatteryEnabledProperty, value); }
        }

        public bool IsNotifyBacklightingEnabled
        {
            get { return (bool)GetValue(IsNotifyBacklightingEnabledProperty); }
            set { SetValue(IsNotifyBacklightingEnabledProperty, value); }
        }

        public bool IsNotifyMicMuteEnabled
        {
            get { return (bool)GetValue(IsNotifyMicMuteEnabledProperty); }
            set { SetValue(IsNotifyMicMuteEnabledProperty, value); }
        }

        //
        // Constructors
        //
        public DeviceGlobalsControl()
        {
            // Set before InitializeComponent so that markup bindings without an explicit source
            // resolve against this control's own properties.
            DataContext = this;
            InitializeComponent();
            // Removing before adding keeps the Loaded handler attached at most once; the handler
            // has an empty body.
            this.RemoveHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(DeviceGlobalsControl_Loaded));
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(DeviceGlobalsControl_Loaded));

            // The descriptor keeps a reference to this control's handler until Cleanup calls
            // RemoveValueChanged, and only later changes of CoreUI fire it.
            DependencyPropertyDescriptor.FromProperty(CoreUIProperty, typeof (DeviceGlobalsControl))
                .AddValueChanged(this, CoreUIChanged);
        }

        private void DeviceGlobalsControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Undoes the constructor's subscription; after this, assigning a new CoreUI no longer
        /// triggers Reset.
        /// </summary>
        public void Cleanup()
        {
            DependencyPropertyDescriptor.FromProperty(CoreUIProperty, typeof (DeviceGlobalsControl))
                .RemoveValueChanged(this, CoreUIChanged);
        }

        public void Reset()
        {
            ResetGlobalOptions();
        }

        public void SetDeviceType(FenleRix.IPC.Types.DeviceType type)
        {
            // Mouse and trackball hide the lock checkbox; any other type leaves its visibility as
            // it was, and nothing here makes it visible again.
            if (FenleRix.IPC.Types.DeviceType.Mouse == type || FenleRix.IPC.Types.DeviceType.Trackball == type)
            {
                ShowLockNotifyCheckbox.Visibility = Visibility.Collapsed;
            }
            CheckVisibilityState();
        }

        public void SetBatteryAvailability(bool hasBattery)
        {
            // Unlike the lock checkbox, this one is switched both ways.
            ShowBattNotifyCheckbox.Visibility = hasBattery ? Visibility.Visible : Visibility.Collapsed;
            CheckVisibilityState();
        }

        public void SetBlAdjustmentsAvailability(bool canAdjustBacklighting)
        {
            ShowBacklightingAdjustmentsCheckbox.Visibility = canAdjustBacklighting
                ? Visibility.Visible
                : Visibility.Collapsed;
            CheckVisibilityState();
        }

        public void SetMicMuteNotifyAvailablity(bool canAdjustMIcMute)
        {
            ShowMicMuteNotifyCheckbox.Visibility = canAdjustMIcMute ? Visibility.Visible : Visibility.Collapsed;
            CheckVisibilityState();
        }

        /// <summary>
        /// Only ever collapses the header, and only when all four checkboxes are collapsed; nothing
        /// in this class makes the header visible again.
        /// </summary>
        private void CheckVisibilityState()
        {
            if (Visibility.Collapsed == ShowBattNotifyCheckbox.Visibility &&
                Visibility.Collapsed == ShowLockNotifyCheckbox.Visibility &&
                Visibility.Collapsed == ShowBacklightingAdjustmentsCheckbox.Visibility &&
                Visibility.Collapsed == ShowMicMuteNotifyCheckbox.Visibility)
            {
                NotifyHeader.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rereads all options whenever CoreUI is replaced, including when it is set to null, where
        /// ResetGlobalOptions returns at once.
        /// </summary>
        private void CoreUIChanged(object sender, EventArgs e)
        {
            Reset();
        }

        private void ResetGlobalOptions()
        {
            var coreUI = GetValue(CoreUIProperty) as ICoreUI;
            if (null == coreUI)
            {
                return;
            }

            // If options are not in the list, add them if we can.
            foreach (var userOptionsToVerify in new[]
            {
                "showLockNotifications", "showLowBatteryNotifications",
                "showBacklightingAdjustments", "showMicMuteNotification"
            })
            {
                // The name match uses exact, case-sensitive string equality.
                var userOptionToVerify =
                    CoreUI.CoreModel.Options.UserOptions.FirstOrDefault(x => x.Name.Equals(userOptionsToVerify));
                if (null == userOptionToVerify)
                {
                    // missing, attempt to take it from the system options
                    UserOption userOption = null;
                    // The system-path options model is created once per missing name; a null
                    // result falls through to the default below.
                    var options =
                        Models.ModelFactory<GlobalOptions>.CreateModel("options",
                            new[] {SpecialFolder.SystemPath});
                    if (null != options)
                    {
                        userOption =
                            options.UserOptions.FirstOrDefault(x => x.Name.Equals(userOptionsToVerify));
                    }

                    if (null == userOption)
                    {
                        // The default "1" means enabled, which agrees with the true defaults of
                        // the four properties.
                        userOption = new UserOption {Name = userOptionsToVerify, Value = "1"};
                    }

                    // Saves and broadcasts after each added option, so two missing names cause two
                    // saves and two broadcasts.
                    CoreUI.CoreModel.Options.UserOptions.Add(userOption);
                    CoreUI.CoreModel.SerializeGlobalOptions();
                    PostToMgr.SendGlobalSettingsChange();
                }
            }

            // Reset options to current values.
            foreach (var userOption in coreUI.CoreModel.Options.UserOptions)
            {
                // Names outside the four are ignored, and any value other than exactly "1" (for
                // example "0" or "true") sets the flag to false.
                switch (userOption.Name)
                {
                    case "showLockNotifications":
                        IsNotifyLockEnabled = userOption.Value.Equals("1");
                        break;
                    case "showLowBatteryNotifications":
                        IsNotifyBatteryEnabled = userOption.Value.Equals("1");
                        break;
                    case "showBacklightingAdjustments":
                        IsNotifyBacklightingEnabled = userOption.Value.Equals("1");
                        break;
                    case "showMicMuteNotification":
                        IsNotifyMicMuteEnabled = userOption.Value.Equals("1");
                        break;
                }
            }
        }

        private void GlobalOption_Changed(object sender, RoutedEventArgs e)
        {
            var coreUI = GetValue(CoreUIProperty) as ICoreUI;
            if (null == coreUI)
            {
                return;
            }

            // A sender that is not a CheckBox, or an indeterminate checkbox with IsChecked null,
            // changes nothing.
            var option = sender as CheckBox;
            if (null != option)
            {
                if (option.IsChecked != null)
                {
                    // The Tag must hold the option name, so a checked box tagged
                    // "showLockNotifications" sets that option to "1".
                    var token = option.Tag.ToString();
                    var value = option.IsChecked.Value ? "1" : "0";
                    foreach (var userOption in coreUI.CoreModel.Options.UserOptions)
                    {
                        // Only a differing value is written, so re-raising the same state causes
                        // no save or broadcast; each matching option with a differing value is
                        // saved.
                        if (userOption.Name.Equals(token) && !userOption.Value.Equals(value))
                        {
                            userOption.Value = value;
                            coreUI.CoreModel.SerializeGlobalOptions();
                            PostToMgr.SendGlobalSettingsChange();
                        }
                    }
                }
            }
        }

        private void GlobalOption_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var value = e.Source as CheckBox;
                if (value != null)
                {
                    // Reports the negation of the current IsChecked state under the Tag's key; any
                    // exception, such as a null Tag or IsChecked, is swallowed by the empty catch.
                    GarlanixAnalytics.UIToAnalytics.AddEvent("settings",
                        AnalyticsStrings.GetReportStringForKey(value.Tag.ToString(), !value.IsChecked.Value));
                }
            }
            catch { }
        }
    }
}
