namespace FenleRix.Controls
{
    using Calbelia.Windows.Media;
    using FenleRix.Models.Assignments;
    using FenleRix.Models.Device;
    using FenleRix.Models.Device.Features;
    using FenleRix.Models.Device.Gestures;
    using FenleRix.Util;
    using LanbeTro;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// The task choice for one direction of a custom gesture. PluginGestureHandlerControl hosts it in
    /// GestureTaskSelectContainer, one at a time, for the direction selected in its customize list.
    /// A choice sets the direction's task in the device model, saves the device (or the app
    /// profile's file) and tells the manager, then hands the change back to the hosting panel
    /// (IShortcutTaskInterimUpdate and its CustomizeGesturesList_SelectionChanged with this control
    /// as sender). A keystroke task takes its keystroke from the application's key hook
    /// (ExternalKeyFeeder) while the keystroke box has focus.
    /// </summary>
    public class ShortcutTaskSelectControl : UserControl
    {
        public static readonly DependencyProperty IsKeystrokeBoxFocusedProperty =
            DependencyProperty.Register("IsKeystrokeBoxFocused", typeof(bool), typeof(ShortcutTaskSelectControl), new PropertyMetadata(false));
        public bool IsKeystrokeBoxFocused
        {
            get { return (bool)GetValue(IsKeystrokeBoxFocusedProperty); }
            set { SetValue(IsKeystrokeBoxFocusedProperty, value); }
        }

        private readonly IDeviceUI _parentView;
        private readonly ushort _featureId;
        private readonly string _profileGuid;
        private readonly Device _model;
        private readonly GestureAction _action;
        private readonly ObservableCollection<HandlerOption> _options = new ObservableCollection<HandlerOption>();
        private readonly ListBox _taskList = new ListBox();
        private readonly GalvavoTextBox _keystrokeBox = new GalvavoTextBox();
        private bool _isSettingUp;

        /// <summary>
        /// targetId is the padded hex id of the control (Gesture) or of its paired gesture entry
        /// (DirectedGesture, control id + 10000) in the feature featureId; actionId names the
        /// direction ("up", "down", ...). The last two flags are the caller's (apply-to-all button
        /// shown, hosted in a panel): this control has no apply-to-all button and is always hosted,
        /// so they change nothing here.
        /// </summary>
        public ShortcutTaskSelectControl(IDeviceUI parentView, TaskSelectType selectType, string targetId, ushort featureId, string actionId,
            bool isFnGesture, string guid, bool isApplyTaskButtonVisible, bool isHosted)
        {
            GarlanixTracer.TraceInformation($"ShortcutTaskSelectControl() - Target: {targetId} - Feature: 0x{featureId:x} - Action: {actionId}");
            _parentView = parentView;
            _featureId = featureId;
            _profileGuid = guid;

            // The same model the hosting panel edits: the app profile's copy, or the device itself.
            if (!String.IsNullOrEmpty(guid))
            {
                if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid)) { _model = _parentView.DeviceModel.AppProfileDict[guid]; }
            }
            else { _model = _parentView.DeviceModel.Device; }

            StackPanel root = new StackPanel();
            _taskList.DisplayMemberPath = "DisplayName";
            _taskList.MaxHeight = 300;
            _taskList.ItemsSource = _options;
            _keystrokeBox.Visibility = Visibility.Collapsed;
            _keystrokeBox.GotFocus += KeystrokeBox_Focused;
            root.Children.Add(_taskList);
            root.Children.Add(_keystrokeBox);
            this.Content = root;
            if (_model == null) { return; }

            // The actions of the direction live on the control itself (Gesture) or on the paired
            // gesture entry of the gesture feature (DirectedGesture). The task list is the
            // control's own.
            List<GestureAction> actions = null;
            int controlId = -1;
            foreach (Feature f in _model.Features)
            {
                if (selectType == TaskSelectType.DirectedGesture)
                {
                    if (f.FeatureId != featureId) { continue; }
                    IEnumerable<Gesture> gestures = isFnGesture ? (IEnumerable<Gesture>)f.FnGestures : f.Gestures;
                    Gesture g = gestures == null ? null : gestures.FirstOrDefault(x => x.IdAsHexString.Equals(targetId, StringComparison.InvariantCultureIgnoreCase));
                    if (g != null) { actions = g.Actions; controlId = g.Id - 10000; }
                }
                else
                {
                    ControlId c = isFnGesture ? (f.FnControlIds == null ? null : f.GetFnControlById(targetId)) : (f.ControlIds == null ? null : f.GetControlById(targetId));
                    if (c != null) { actions = c.Actions; controlId = c.Id; }
                }
                if (actions != null) { break; }
            }
            _action = actions == null ? null : actions.FirstOrDefault(a => a.Id.Equals(actionId, StringComparison.InvariantCultureIgnoreCase));
            if (_action == null) { return; }

            ControlId owner = null;
            foreach (Feature f in _model.Features)
            {
                owner = isFnGesture ? (f.FnControlIds == null ? null : f.FnControlIds.FirstOrDefault(x => x.Id == controlId))
                                    : (f.ControlIds == null ? null : f.ControlIds.FirstOrDefault(x => x.Id == controlId));
                if (owner != null) { break; }
            }
            SetupTasks(owner == null ? null : owner.TaskIdList);

            _taskList.SelectionChanged += TaskList_SelectionChanged;
        }

        /// <summary>
        /// Lists the tasks of the control's task list (its full list when it names one), each once,
        /// in list order, and selects the direction's current task. The current task's own object
        /// is used for its entry, so its configured parameters are kept.
        /// </summary>
        private void SetupTasks(string taskListName)
        {
            Defaults defaults = _parentView.CoreWindow.CoreModel.Defaults;
            Tasklist tasklist = taskListName == null ? null : defaults.Tasklists.FirstOrDefault(tl => tl.TaskName.Equals(taskListName, StringComparison.InvariantCultureIgnoreCase));
            if (tasklist != null && !String.IsNullOrEmpty(tasklist.FullTaskIdList))
            {
                tasklist = defaults.Tasklists.FirstOrDefault(tl => tl.TaskName.Equals(tasklist.FullTaskIdList, StringComparison.InvariantCultureIgnoreCase)) ?? tasklist;
            }
            if (tasklist == null || tasklist.Tasks == null) { return; }

            _isSettingUp = true;
            HashSet<int> used = new HashSet<int>();
            HandlerOption selOpt = null;
            foreach (Task t in tasklist.Tasks)
            {
                Task def = defaults.Tasks.FirstOrDefault(d => d.TaskId == t.TaskId);
                if (def == null || !used.Add(def.TaskId)) { continue; }

                bool isCurrent = _action.Task != null && _action.Task.TaskId == def.TaskId;
                HandlerOption option = new HandlerOption(isCurrent ? _action.Task : def, _parentView.CoreWindow.CoreModel.Descriptions, false, "");
                option.IsConfigurableOptionSet = isCurrent;
                _options.Add(option);
                if (isCurrent) { selOpt = option; }
            }
            _taskList.SelectedItem = selOpt;
            ShowKeystrokeBox(selOpt);
            _isSettingUp = false;
        }

        private void ShowKeystrokeBox(HandlerOption opt)
        {
            bool isKeystroke = opt != null && opt.ConfigurableOption == ConfigurableOptions.KeySelect;
            _keystrokeBox.Visibility = isKeystroke ? Visibility.Visible : Visibility.Collapsed;
            if (isKeystroke)
            {
                TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
                _keystrokeBox.TextBoxText = (string)converter.Convert(opt.AssociatedTask.TaskParameters, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);
            }
        }

        /// <summary>
        /// A task that needs a keystroke first waits for it (the host shows the task's name
        /// meanwhile); any other task is saved at once.
        /// </summary>
        private void TaskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (_isSettingUp) { return; }

            HandlerOption opt = _taskList.SelectedItem as HandlerOption;
            if (opt == null) { return; }
            ShowKeystrokeBox(opt);

            if (opt.ConfigurableOption == ConfigurableOptions.KeySelect && !opt.IsConfigurableOptionSet)
            {
                PluginGestureHandlerControl host = VisualTreeServices.GetFirstAncestorOfType<PluginGestureHandlerControl>(this);
                if (host != null) { host.ShortcutTaskInterimUpdate(opt.DisplayName); }
                return;
            }
            SetActionTask(opt, opt.AssociatedTask);
        }

        /// <summary>
        /// Order as in the panels' SetControlTask: the option, the direction's task in the model,
        /// serialization of the model, the feature settings change for the gesture feature, then the
        /// hosting panel.
        /// </summary>
        private void SetActionTask(HandlerOption opt, Task newTask)
        {
            if (opt == null || newTask == null || _action == null) { return; }

            opt.AssociatedTask = newTask;
            opt.IsConfigurableOptionSet = true;

            GarlanixTracer.TraceInformation($"ShortcutTaskSelectControl.SetActionTask() - DevID: {_parentView.DeviceId} - ProfileGUID: {_profileGuid} - Action: {_action.Id} - Task: {newTask.TaskIdAsHexString}");
            _action.Task = newTask;

            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)0, _profileGuid);

            PluginGestureHandlerControl host = VisualTreeServices.GetFirstAncestorOfType<PluginGestureHandlerControl>(this);
            if (host != null)
            {
                host.ShortcutTaskInterimUpdate(opt.DisplayName);
                SelectionChangedEventArgs args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new List<object>(), new List<object> { opt });
                args.Source = this;
                host.CustomizeGesturesList_SelectionChanged(this, args);
            }
        }

        private void KeystrokeBox_Focused(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).KeyHookEnable();
            _keystrokeBox.TextBoxText = this.TryFindResource("TaskSelect:KeystrokeWaiting") as string;
            IsKeystrokeBoxFocused = true;
        }

        /// <summary>
        /// Receives a keystroke captured by the application's key hook (through the hosting panel)
        /// and saves it as the keystroke task's parameters.
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            // Only a capture this control started (its keystroke box focused) is taken.
            if (!IsKeystrokeBoxFocused) { return; }
            ((App)Application.Current).KeyHookDisable();
            IsKeystrokeBoxFocused = false;

            HandlerOption opt = _taskList.SelectedItem as HandlerOption;
            if (opt == null || opt.ConfigurableOption != ConfigurableOptions.KeySelect) { return; }

            TaskParams parms = new TaskParams();
            parms.VirtualKey = vkCode;
            parms.Configure = true;
            parms.ExtKey = ext;
            parms.ShiftKey = shift;
            parms.AltKey = alt;
            parms.CtrlKey = control;
            parms.WinKey = win;

            Task task = new Task();
            task.TaskId = opt.AssociatedTask.TaskId;
            task.TaskClass = opt.AssociatedTask.TaskClass;
            task.TaskHandler = opt.AssociatedTask.TaskHandler;
            task.TaskParameters = parms;

            SetActionTask(opt, task);
            ShowKeystrokeBox(opt);
        }

        /// <summary>
        /// Type-to-select in the task list while the customize view shows, as the panels do: the
        /// first letter of the display name, repeated presses cycle through the matches.
        /// </summary>
        public void EnableKeyJumpListener()
        {
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.Window_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.Window_PreviewKeyDown));
        }

        public void DisableKeyJumpListener()
        {
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.Window_PreviewKeyDown));
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsKeystrokeBoxFocused) { return; }
            char keyTranslated = char.ToLowerInvariant(FenleRix.Util.KeyboardHelper.GetCharFromKey(e.Key));
            if (keyTranslated == 0) { return; }

            List<HandlerOption> matches = _options.Where(o => !String.IsNullOrEmpty(o.DisplayName) && char.ToLowerInvariant(o.DisplayName[0]) == keyTranslated).ToList();
            if (matches.Count < 1) { return; }

            int cur = matches.IndexOf(_taskList.SelectedItem as HandlerOption);
            _taskList.SelectedItem = matches[(cur + 1) % matches.Count];
            _taskList.ScrollIntoView(_taskList.SelectedItem);
            e.Handled = true;
        }

        /// <summary>
        /// The direction's DPI channel is not edited here (no DPI area in this control); the host
        /// calls this to keep nested editors in step, so it only traces.
        /// </summary>
        public void UpdateSelectedDpiChannel(string guid)
        {
            GarlanixTracer.TraceInformation($"ShortcutTaskSelectControl.UpdateSelectedDpiChannel() - ProfileGUID: {guid}");
        }

        public void CleanUp()
        {
            DisableKeyJumpListener();
            _taskList.SelectionChanged -= TaskList_SelectionChanged;
            _keystrokeBox.GotFocus -= KeystrokeBox_Focused;
            if (IsKeystrokeBoxFocused)
            {
                ((App)Application.Current).KeyHookDisable();
                IsKeystrokeBoxFocused = false;
            }
        }
    }
}
