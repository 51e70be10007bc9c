/*
 * Represents one selectable entry in a list of gesture action groups, holding its identifier,
 * shown text and flags as dependency properties so that WPF bindings can read and update them.
 * Each constructor fills a different subset: the short ones set only the shown text, one looks
 * that text up in a description list by identifier, and one asks a plugin scanner for a translated
 * string. When neither lookup yields text, the last two fall back to a readable placeholder that
 * carries the missing key. The attached GestureAction is kept in a plain field that no constructor
 * sets.
 */
using FenleRix.Models.Common.Description;
using FenleRix.Models.Device.Gestures;
using LanbeTro.Models;
using System.Windows;

namespace FenleRix.Util
{
    public class GestureActionGroup : DependencyObject
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name",
            typeof(string), typeof(GestureActionGroup), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Strings default to string.Empty and flags to false; the constructors' empty-string test
        /// on DisplayName depends on this default.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName",
            typeof(string), typeof(GestureActionGroup), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool), typeof(GestureActionGroup), new PropertyMetadata(false));

        public static readonly DependencyProperty IsExtraProperty = DependencyProperty.Register("IsExtra",
            typeof(bool), typeof(GestureActionGroup), new PropertyMetadata(false));

        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName",
            typeof(string), typeof(GestureActionGroup), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsConfigurableProperty = DependencyProperty.Register("IsConfigurable",
            typeof(bool), typeof(GestureActionGroup), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPluginTaskProperty = DependencyProperty.Register("IsPluginTask",
            typeof(bool), typeof(GestureActionGroup), new PropertyMetadata(false));


        /// <summary>
        /// A plain field rather than a dependency property, so assigning it raises no change
        /// notification to bindings.
        /// </summary>
        public GestureAction GestureAction;

        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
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

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        public bool IsExtra
        {
            get
            {
                return (bool)GetValue(IsExtraProperty);
            }
            set
            {
                SetValue(IsExtraProperty, value);
            }
        }

        public string GroupName
        {
            get
            {
                return (string)GetValue(GroupNameProperty);
            }
            set
            {
                SetValue(GroupNameProperty, value);
            }
        }

        public bool IsConfigurable
        {
            get
            {
                return (bool)GetValue(IsConfigurableProperty);
            }
            set
            {
                SetValue(IsConfigurableProperty, value);
            }
        }

        public bool IsPluginTask
        {
            get
            {
                return (bool)GetValue(IsPluginTaskProperty);
            }
            set
            {
                SetValue(IsPluginTaskProperty, value);
            }
        }

        /// <summary>
        /// Sets only the shown text and the extra flag; Name and GroupName keep their empty
        /// defaults.
        /// </summary>
        public GestureActionGroup(string name, bool extra)
        {
            this.DisplayName = name;
            this.IsExtra = extra;
        }

        public GestureActionGroup(string name)
        {
            this.DisplayName = name;
        }

        public GestureActionGroup(string name, Descriptions descs, bool extra, bool configure, string groupName = "")
        {
            this.GroupName = groupName;
            this.Name = name;

            // descs must not be null. The first description whose Id equals name wins, and the
            // break ignores any later duplicates.
            foreach (GestureActionGroupDescription _tmp in descs.GestureActionGroupDescriptions)
            {
                if (_tmp.Id.Equals(name))
                {
                    this.DisplayName = _tmp.Description;
                    break;
                }
            }

            // Reached with the empty default when no Id matched, e.g. name "Swipe" becomes
            // "(Missing Description Swipe)"; a null description text is not replaced.
            if (string.Empty == this.DisplayName)
            {
                this.DisplayName = $"(Missing Description {name})";
            }

            this.IsExtra = extra;
            this.IsConfigurable = configure;
        }

        public GestureActionGroup(string name, string pluginTaskName, PluginApplicationScanner pluginApplicationScanner,
            string profileGuid, bool extra, bool configure, string groupName = "")
        {
            this.GroupName = groupName;
            this.Name = name;

            // The text comes from the scanner keyed by profile GUID and plugin task name, so the
            // fallback below quotes pluginTaskName, not name.
            this.DisplayName = pluginApplicationScanner.GetPluginTranslationString(profileGuid, pluginTaskName, false);

            if (string.Empty == this.DisplayName)
            {
                this.DisplayName = $"(Missing Description {pluginTaskName})";
            }

            this.IsExtra = extra;
            this.IsConfigurable = configure;
            // Only this constructor marks the group as a plugin task.
            this.IsPluginTask = true;
        }
    }
}
