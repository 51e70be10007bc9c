/*
 * Implements a WPF emoji picker control that holds one selected emoji as a dependency property and
 * reports changes through its SelectionChanged event. Selections arrive from the list views, from
 * clicked emoji controls and from the embedded search control, and each path ends by assigning
 * SelectedEmoji, whose property callback raises SelectionChanged. A pick in a list view also sends
 * an analytics event. That event is tagged with the loaded device and with the executable of the
 * active app profile, both read from the cached main window. Focus moving between the search box
 * and the tab control toggles IsListVisible and the search results panel. A boolean-inverting
 * converter that can be used directly as a markup extension is declared alongside.
 */
using GarlanixEmoji;
using LanbeTro.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace FenleRix.Controls.EmojiPicker
{
    using static GarlanixEmoji.EmojiData;

    /// <summary>
    /// Interaction logic for EmojiPicker.xaml
    /// </summary>
    public partial class EmojiPicker : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Main window captured in the constructor; it is read only in
        /// EmojiListView_SelectionChanged to build the analytics event.
        /// </summary>
        private MainWindow mw;
        public EmojiPicker()
        {
            this.InitializeComponent();
            // Group names are replaced with localized strings right after the XAML has been
            // loaded.
            this.LocalizeCategories();
            // Cached once. When the main window is not a MainWindow, this is null and no
            // analytics event is sent.
            this.mw = System.Windows.Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// Identifier of the control this picker serves; in this code it is used only inside the
        /// extra info of the analytics event.
        /// </summary>
        public string ControlID { get; set; }

        /// <summary>
        /// CLR wrapper for DoubleClickOnSelectedItemEvent, so handlers can be attached with += or
        /// in XAML under this name.
        /// </summary>
        public event RoutedEventHandler DoubleCkickOnSelectedItem
        {
            add { this.AddHandler(EmojiPicker.DoubleClickOnSelectedItemEvent, value); }
            remove { this.RemoveHandler(EmojiPicker.DoubleClickOnSelectedItemEvent, value); }
        }


        /// <summary>
        /// Raises the routed event from this control; called both for double clicks in the list
        /// views and for double clicks forwarded from the search control.
        /// </summary>
        private void RaiseDobuleClickOnSelectedItemEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EmojiPicker.DoubleClickOnSelectedItemEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Bubbling routed event, so once it is raised here any ancestor element can handle it; it
        /// is registered as DoubleClickOnSelectedItem while the CLR event wrapper is spelled
        /// DoubleCkickOnSelectedItem.
        /// </summary>
        public static readonly RoutedEvent DoubleClickOnSelectedItemEvent = EventManager.RegisterRoutedEvent(
"DoubleClickOnSelectedItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
typeof(EmojiPicker));

        /// <summary>
        /// Double clicks on a group header are ignored; only an Emoji selected item raises the
        /// event.
        /// </summary>
        private void EmojiListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((sender as ListView).SelectedItem is Emoji) // it is an element (emoji) not a a group
            {
                this.RaiseDobuleClickOnSelectedItemEvent();
            }
        }

        /// <summary>
        /// Group list exposed for binding; the same groups are the ones renamed by
        /// LocalizeCategories.
        /// </summary>
        public IEnumerable<Group> EmojiGroups
        {
            get { return EmojiData.SelectedGroups; }

        }

        public IEnumerable<Emoji> SmileysAndEmotion
        {
            get { return EmojiData.SmileysAndEmotion; }
        }

        public event PropertyChangedEventHandler SelectionChanged;

        /// <summary>
        /// Registered under the name SelectedEmoji so bindings to that property use this storage;
        /// its default is a fresh Emoji, so SelectedEmoji reads as non-null before anything is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register("SelectedEmoji", typeof(Emoji), typeof(EmojiPicker),
                new FrameworkPropertyMetadata(new Emoji(), new PropertyChangedCallback(OnSelectionPropertyChanged)));
        /// <summary>
        /// WPF calls this only when the stored value actually changes, so reassigning the same
        /// emoji object raises no SelectionChanged.
        /// </summary>
        private static void OnSelectionPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // call OnSelectionChanged to generate event to the user
            (source as EmojiPicker)?.OnSelectionChanged(e.NewValue as Emoji);
        }

        /// <summary>
        /// Selected emoji property that allows seeting and getting the selected emoji
        /// </summary>
        public Emoji SelectedEmoji
        {
            get { return (Emoji)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        /// <summary>
        /// Raises SelectionChanged with the property name SelectedEmoji; the emoji passed in is not
        /// put into the event args, so handlers read SelectedEmoji back.
        /// </summary>
        private void OnSelectionChanged(Emoji s)
        {
            this.SelectionChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.SelectedEmoji)));
        }

        /// <summary>
        /// Handler for emoji controls: it takes the Emoji from the sender's DataContext.
        /// </summary>
        private void OnEmojiSelected(object sender, RoutedEventArgs e)
        {
            var data = (sender as System.Windows.Controls.Control)?.DataContext as Emoji;
            // A Button always selects its emoji; any other control selects only an emoji whose
            // VariationList is empty, and otherwise the event is left unhandled and keeps routing.
            if (data.VariationList.Count == 0 || sender is System.Windows.Controls.Button)
            {
                this.SelectedEmoji = data;
                // Marks the routed event handled so ancestors do not process the same click.
                e.Handled = true;
            }
        }


        /// <summary>
        /// Central selection path for the two list views: it builds the analytics data, assigns
        /// SelectedEmoji and keeps at most one of the two lists highlighted.
        /// </summary>
        private void EmojiListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when a group header is selected or when the selection was cleared, for example
            // by the other list view below; in both cases nothing happens.
            var localSelectedEmoji = (sender as ListView).SelectedItem as Emoji;
            if (localSelectedEmoji != null)
            {
                // Lower-cased executable name of the app whose table entry Id equals the selected
                // app profile's UniqueId; it stays empty when there is no main window, no selected
                // profile or no matching entry.
                string prcname = "";
                if(this.mw != null)
                {
                    if(this.mw.Actual.LoadedDevice.Actual.SelectedAppProfile != null)
                    {
                        string tempProfileGuid = this.mw.Actual.LoadedDevice.Actual.SelectedAppProfile.UniqueId;
                        AppTableEntry tempEntry = this.mw.Actual.CoreModel.AppTable.AppEntries.Find((LanbeTro.Models.AppTableEntry x) => {
                            return x.Id == tempProfileGuid;
                        });
                        if(tempEntry != null)
                        {
                            prcname = this.mw.Actual.CoreModel.AppTable.AppEntries.Find((LanbeTro.Models.AppTableEntry x) => {
                                return x.Id == tempProfileGuid;
                            }).Executable.ToLower();
                        }
                    }
                }
                // This must run before SelectedEmoji is assigned, because comparing against the
                // previous text is what stops a reselection of the same emoji from sending another
                // event; the device id is written in hexadecimal, e.g. 255 becomes ff.
                if(this.mw != null && localSelectedEmoji.Text != SelectedEmoji.Text)
                    GarlanixAnalytics.UIToAnalytics.AddEvent("settings", "unicode_emoji_assignment", this.mw.Actual.LoadedDevice.DeviceId.ToString("x"), "", localSelectedEmoji.Sequence, prcname, new FenleRix.Util.EmojiAssignmentExtraInfo(ControlID, this.mw.Actual.LoadedDevice.ExtendedId.ToString()));
                SelectedEmoji = localSelectedEmoji;
                // Clearing the other list's selection fires its SelectionChanged with a null
                // SelectedItem, which the null check above ignores, so the two handlers do not
                // loop.
                if ((sender as ListView).Name.Equals("RecommendedEmojiListView"))
                {
                    // Found by name in the visual tree under EmojiMainGrid; when that list is not
                    // found, nothing is cleared.
                    ListView smilies = EmojiPicker.FindChild<ListView>(this.EmojiMainGrid, "SmileysAndEmotionList");
                    if (smilies != null)
                    {
                        smilies.SelectedValue = null;
                    }
                }
                if ((sender as ListView).Name.Equals("SmileysAndEmotionList"))
                {
                    ListView recomended = EmojiPicker.FindChild<ListView>(this.EmojiMainGrid, "RecommendedEmojiListView");
                    if (recomended != null)
                    {
                        recomended.SelectedValue = null;
                    }
                }
              
            }

        }

        /// <summary>
        /// Raises PropertyChanged; in this code it is called only from the IsListVisible setter.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Entering the search box swaps the category list for the search results panel; GotFocus
        /// below does the same, and LostFocus reverses it.
        /// </summary>
        private void EmojiSearchControl_SearchBoxFocused(object sender, RoutedEventArgs e)
        {
            this.IsListVisible = false;
            this.EmojiSearchCtrl.SearchResultsPanel.Visibility = Visibility.Visible;
        }

        bool _isListVisible = true;
        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsListVisible
        {
            get
            {
                return _isListVisible;
            }
            set
            {
                _isListVisible = value;
                OnPropertyChanged("IsListVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void EmojiSearchControl_LostFocus(object sender, RoutedEventArgs e)
        {
            this.IsListVisible = true;
            this.EmojiSearchCtrl.SearchResultsPanel.Visibility = Visibility.Collapsed;
        }

        private void EmojiSearchControl_GotFocus(object sender, RoutedEventArgs e)
        {
            this.IsListVisible = false;
            this.EmojiSearchCtrl.SearchResultsPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies the search control's choice into SelectedEmoji, so search selections raise
        /// SelectionChanged through the same callback as list selections.
        /// </summary>
        private void EmojiSearchCtrl_SelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SelectedEmoji = this.EmojiSearchCtrl.SelectedEmoji;
        }

        private void EmojiSearchCtrl_DoubleCkickOnSelectedItem(object sender, RoutedEventArgs e)
        {
            this.RaiseDobuleClickOnSelectedItemEvent();
        }

        public IEnumerable<Emoji> RecommendedEmojiList
        {
            get
            {
                return GarlanixEmoji.EmojiData.RecommendedEmoji;
            }
        }

        /// <summary>
        /// Moves keyboard focus from the search control onto the tab control.
        /// </summary>
        private void EmojiSearchCtrl_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.EmojiTabControl.Focus();
        }

        /// <summary>
        /// Resets the search whenever the tab control gains focus: previous results are removed and
        /// the search text is emptied.
        /// </summary>
        private void EmojiTabControl_GotFocus(object sender, RoutedEventArgs e)
        {
            this.EmojiSearchCtrl.SearchResultEmoji.Clear();
            this.EmojiSearchCtrl.SearchBox.TextBoxText = string.Empty;
        }

        /// <summary>
        /// Replaces the built-in English group names with strings from the main window's resources.
        /// A group keeps its name when there is no main window, when the resource is missing or is
        /// not a string, or when its name matches none of the nine cases.
        /// </summary>
        private void LocalizeCategories()
        {
            // Looked up again here instead of using the field, because the constructor calls this
            // method before the field is assigned.
            MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
            if (mw != null)
            {
                foreach (Group g in EmojiGroups)
                {
                    switch (g.Name)
                    {
                        case "Smileys & Emotion":
                            {
                                string loc = mw.TryFindResource("Emoji:SmileysEmotion") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "People & Body":
                            {
                                string loc = mw.TryFindResource("Emoji:PeopleBody") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "Animals & Nature":
                            {
                                string loc = mw.TryFindResource("Emoji:AnimalsNature") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "Travel & Places":
                            {
                                string loc = mw.TryFindResource("Emoji:TravelPlaces") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "Food & Drink":
                            {
                                string loc = mw.TryFindResource("Emoji:FoodDrink") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "Activities":
                            {
                                string loc = mw.TryFindResource("Emoji:Activities") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "Objects":
                            {
                                string loc = mw.TryFindResource("Emoji:Objects") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "Symbols":
                            {
                                string loc = mw.TryFindResource("Emoji:Symbols") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }
                        case "Flags":
                            {
                                string loc = mw.TryFindResource("Emoji:Flags") as string;
                                if (loc != null)
                                {
                                    g.Name = loc;
                                }
                                break;
                            }

                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below parent. It returns the first element of type
        /// T whose Name equals childName, or the first T of any name when childName is null or
        /// empty. It returns null when parent is null or nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // Only elements that are not T are searched into; a T whose name does not match is
                // skipped together with everything below it.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = EmojiPicker.FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
    }

    /// <summary>
    /// Converter that negates bool values in both directions and passes any other value through
    /// unchanged, e.g. true becomes false; as a markup extension it can be written inline in a
    /// binding.
    /// </summary>
    [MarkupExtensionReturnType(typeof(bool))]
    public class BoolInverterr : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returns the instance itself, so the markup extension syntax yields the converter object.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
            {
                return value;
            }

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
            {
                return value;
            }

            return !(bool)value;
        }
    }
}
