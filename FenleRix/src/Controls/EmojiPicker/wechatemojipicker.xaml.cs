/*
 * Shows the WeChat emoji set, using the Chinese list when the UI language code is "zh" and the
 * default list otherwise, and stores the clicked item in the SelectedEmoji dependency property.
 * Picking a different emoji first logs an analytics event tagged with the loaded device, the emoji
 * text and the lowercased executable of the selected app profile, read through the main window
 * captured at construction. Selection changes raise SelectionChanged, and a double-click on a
 * selected item raises a bubbling routed event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarlanixEmoji.AppSpecific;
using LanbeTro;
using LanbeTro.Models;
using Double = System.Double;
using GarlanixAnalytics;
using FenleRix.Util;

namespace FenleRix.Controls.EmojiPicker
{
    public partial class WeChatEmojiPicker : UserControl
    {
        /// <summary>
        /// Set once in the constructor; it is null if the application's main window is not a
        /// MainWindow at that moment, and then no analytics event is logged.
        /// </summary>
        private MainWindow mw;
        public static readonly RoutedEvent DoubleClickOnSelectedItemEvent = EventManager.RegisterRoutedEvent("DoubleClickOnSelectedItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WeChatEmojiPicker));

        /// <summary>
        /// The default is one WeChatEmojiData created at registration, so the first Text comparison
        /// in the selection handler is made against it.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register("SelectedEmoji", typeof(WeChatEmojiData), typeof(WeChatEmojiPicker), new FrameworkPropertyMetadata(new WeChatEmojiData(), OnSelectionPropertyChanged));

        /// <summary>
        /// Passed into the analytics extra info together with the device's extended id.
        /// </summary>
        public string ControlID { get; set; }

        public WeChatEmojiPicker()
        {
            InitializeComponent();
            // This is an exact, case-sensitive match on "zh"; any other code picks the default
            // list.
            if (CultureHelper.Instance.CultureObject.LanguageCode.Equals("zh"))
                EmojiListView.ItemsSource = WeChatEmoji.EmojiDataChinese;
            else
                EmojiListView.ItemsSource = WeChatEmoji.EmojiData;
            mw = Application.Current.MainWindow as MainWindow;
        }

        public event RoutedEventHandler DoubleCkickOnSelectedItem
        {
            add { AddHandler(DoubleClickOnSelectedItemEvent, value); }
            remove { RemoveHandler(DoubleClickOnSelectedItemEvent, value); }
        }

        private void RaiseDobuleClickOnSelectedItemEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DoubleClickOnSelectedItemEvent);
            RaiseEvent(newEventArgs);
        }

        public event PropertyChangedEventHandler SelectionChanged;

        public WeChatEmojiData SelectedEmoji
        {
            get { return (WeChatEmojiData)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        private static void OnSelectionPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as WeChatEmojiPicker)?.OnSelectionChanged(e.NewValue as string);
        }

        private void OnSelectionChanged(string s)
        {
            SelectionChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedEmoji)));
        }

        private void EmojiListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var clickedEmoji = (sender as ListView).SelectedItem as WeChatEmojiData;
            if (clickedEmoji != null)
            {
                // Stays empty when there is no main window, no selected app profile, or no app
                // entry whose Id matches the profile's UniqueId.
                string executable = "";
                if (mw != null && mw.Actual.LoadedDevice.Actual.SelectedAppProfile != null)
                {
                    var tempProfileGuid = mw.Actual.LoadedDevice.Actual.SelectedAppProfile.UniqueId;
                    var selectedApp = mw.Actual.CoreModel.AppTable.AppEntries.Find(x => x.Id == tempProfileGuid);
                    if (selectedApp != null)
                    {
                        executable = mw.Actual.CoreModel.AppTable.AppEntries.Find(x => x.Id == tempProfileGuid).Executable.ToLower();
                    }
                }
                // The event is logged only when the clicked text differs from the current
                // selection, so reselecting the same emoji is not counted again. It is skipped
                // when mw is null.
                if (mw != null && clickedEmoji.Text != SelectedEmoji.Text)
                    UIToAnalytics.AddEvent("settings", "wechat_emoji_assignment", mw.Actual.LoadedDevice.DeviceId.ToString("x"), "", clickedEmoji.Text, executable, new EmojiAssignmentExtraInfo(ControlID, mw.Actual.LoadedDevice.ExtendedId.ToString()));
                // Assigned after logging, so the Text comparison above still sees the previous
                // selection.
                SelectedEmoji = clickedEmoji;
            }
        }

        private void EmojiListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var clickedEmoji = (sender as ListView).SelectedItem as WeChatEmojiData;
            // The raised event carries no emoji; handlers read the choice from SelectedEmoji.
            if (clickedEmoji != null)
            {
                RaiseDobuleClickOnSelectedItemEvent();
            }
        }
    }
}
