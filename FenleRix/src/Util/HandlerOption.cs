using FenleRix.Models.Assignments;
using FenleRix.Models.Common.Description;
using LanbeTro.Models;
using System.Windows;

namespace FenleRix.Util
{
    /// <summary>
    /// This is a bindable list entry for one task a control can be given. It is the task twin of
    /// GestureActionGroup: each flag is a dependency property, so bound views update when it changes.
    /// </summary>
    public class HandlerOption : DependencyObject
    {
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName",
            typeof(string), typeof(HandlerOption), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool), typeof(HandlerOption), new PropertyMetadata(false));

        public static readonly DependencyProperty IsExtraProperty = DependencyProperty.Register("IsExtra",
            typeof(bool), typeof(HandlerOption), new PropertyMetadata(false));

        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName",
            typeof(string), typeof(HandlerOption), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsConfigurableOptionSetProperty = DependencyProperty.Register("IsConfigurableOptionSet",
            typeof(bool), typeof(HandlerOption), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPluginTaskProperty = DependencyProperty.Register("IsPluginTask",
            typeof(bool), typeof(HandlerOption), new PropertyMetadata(false));


        /// <summary>
        /// The task this entry stands for. This is a plain field rather than a dependency property, so
        /// changes to it do not notify bindings.
        /// </summary>
        public Task AssociatedTask;

        /// <summary>
        /// Which settings area the task's class opens in the panels. A keystroke task is only
        /// configurable when its parameters say so (configure="1"); a fixed keystroke (Copy,
        /// Paste...) has none, as has any class not named here.
        /// </summary>
        public ConfigurableOptions ConfigurableOption
        {
            get
            {
                if (AssociatedTask == null || AssociatedTask.TaskClass == null)
                {
                    return ConfigurableOptions.None;
                }
                TaskParams parms = AssociatedTask.TaskParameters;
                switch (AssociatedTask.TaskClass)
                {
                    case "virtualkey":
                        return (parms != null && parms.Configure == true) ? ConfigurableOptions.KeySelect : ConfigurableOptions.None;
                    case "openwebpage": return ConfigurableOptions.WebLaunch;
                    case "filelauncher": return ConfigurableOptions.FileLaunch;
                    case "folderlauncher": return ConfigurableOptions.FolderLaunch;
                    case "dpiadjustment": return ConfigurableOptions.DpiAdjustment;
                    case "dpishift": return ConfigurableOptions.DpiShift;
                    case "hostswitch": return ConfigurableOptions.EasySwitch;
                    case "hscroll":
                        return (parms != null && parms.LeftScroll == true) ? ConfigurableOptions.TiltLeftSpeed : ConfigurableOptions.TiltRightSpeed;
                    case "advancekey": return ConfigurableOptions.AdvancedClick;
                    case "modkeys": return ConfigurableOptions.ModifierKeys;
                    case "crowncustomkeyleftright": return ConfigurableOptions.LeftRightKeystroke;
                    case "crowncustomactions": return ConfigurableOptions.CrownCustomActions;
                    case "emoji": return ConfigurableOptions.Emoji;
                    case "emojiwechat": return ConfigurableOptions.EmojiWeChat;
                    default: return ConfigurableOptions.None;
                }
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

        /// <summary>
        /// Set once the task's own settings (keystroke, path, url...) have been given, so that
        /// choosing the entry again can apply them straight away.
        /// </summary>
        public bool IsConfigurableOptionSet
        {
            get
            {
                return (bool)GetValue(IsConfigurableOptionSetProperty);
            }
            set
            {
                SetValue(IsConfigurableOptionSetProperty, value);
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
        /// The display text is given by the caller, so no description lookup takes place.
        /// </summary>
        public HandlerOption(Task task, string displayName, bool extra, string groupName = "")
        {
            this.AssociatedTask = task;
            this.GroupName = groupName;
            this.DisplayName = displayName;
            this.IsExtra = extra;
        }

        /// <summary>
        /// The display text is the description whose task id equals the task's. If descs or its list
        /// is null, the loop throws.
        /// </summary>
        public HandlerOption(Task task, Descriptions descs, bool extra, string groupName = "")
        {
            this.AssociatedTask = task;
            this.GroupName = groupName;

            // The first description whose id equals the task id wins, and later duplicates are
            // ignored. With no match, DisplayName keeps its empty default.
            foreach (TaskDescription _tmp in descs.TaskDescriptions)
            {
                if (_tmp.TaskId == task.TaskId)
                {
                    this.DisplayName = _tmp.Description;
                    break;
                }
            }

            // No matching description shows a placeholder instead of a blank entry.
            if (string.Empty == this.DisplayName)
            {
                this.DisplayName = $"(Missing Description {task.TaskIdAsHexString})";
            }

            this.IsExtra = extra;
        }

        /// <summary>
        /// This is the plugin variant. It always sets IsPluginTask, and its display text comes from
        /// the plugin translations of the task's name under the given profile.
        /// </summary>
        public HandlerOption(Task task, PluginApplicationScanner pluginApplicationScanner, string profileGuid,
            bool extra = false, string groupName = "")
        {
            this.AssociatedTask = task;
            this.GroupName = groupName;

            // The final argument is passed as false, as GestureActionGroup does.
            this.DisplayName = pluginApplicationScanner.GetPluginTranslationString(profileGuid, task.Name, false);

            // An empty translation from the scanner is replaced by a placeholder built from the
            // task's name.
            if (string.IsNullOrEmpty(this.DisplayName))
            {
                this.DisplayName = $"(Missing Description {task.Name})";
            }

            this.IsExtra = extra;
            this.IsPluginTask = true;
        }
    }
}
