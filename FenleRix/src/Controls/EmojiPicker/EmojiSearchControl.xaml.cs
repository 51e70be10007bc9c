/*
 * Provides a search box over the full emoji list that fills a capped, observable result collection
 * as the user types, and exposes the chosen result as the SelectedEmoji dependency property. Each
 * text change clears and refills SearchResultEmoji in place, so a list bound to it sees collection
 * changes rather than a new instance. Focus changes, double-clicks on a selected result and the
 * close button are reported as bubbling routed events, and selection changes also raise the plain
 * SelectionChanged event. StringExtensions supplies the case-insensitive substring test the search
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarlanixEmoji;
using Double = System.Double;

namespace FenleRix.Controls.EmojiPicker
{
    using Emoji = GarlanixEmoji.EmojiData.Emoji;

    /// <summary>
    /// Interaction logic for EmojiSearchControl.xaml
    /// </summary>
    public partial class EmojiSearchControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Both focus events bubble, so any ancestor element can handle them without holding a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent SearchBoxFocusedEvent = EventManager.RegisterRoutedEvent("SearchBoxFocused", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmojiSearchControl));
        public static readonly RoutedEvent SearchBoxLostFocusEvent = EventManager.RegisterRoutedEvent("SearchBoxLostFocus", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmojiSearchControl));

        /// <summary>
        /// Created once per control; the search handler clears and refills this same instance
        /// rather than replacing it.
        /// </summary>
        private ObservableCollection<Emoji> _searchResultEmoji = new ObservableCollection<Emoji>();

        public event RoutedEventHandler SearchBoxFocused
        {
            add { AddHandler(SearchBoxFocusedEvent, value); }
            remove { RemoveHandler(SearchBoxFocusedEvent, value); }
        }

        private void RaiseSearchBoxFocusedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SearchBoxFocusedEvent);
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler SearchBoxLostFocus
        {
            add { AddHandler(SearchBoxLostFocusEvent, value); }
            remove { RemoveHandler(SearchBoxLostFocusEvent, value); }
        }

        private void RaiseSearchBoxLostFocusEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SearchBoxLostFocusEvent);
            RaiseEvent(newEventArgs);
        }

        public EmojiSearchControl()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent because SearchBox only exists once
            // it has run.
            SearchBox.TextChanged += SearchBox_TextChanged;
            SearchBox.GotFocus += SearchBox_GotFocus;
            SearchBox.LostFocus += SearchBox_LostFocus;
        }

        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box shows the result list; nothing in this class hides it again, and
            // losing focus only raises the event.
            SearchResultListView.Visibility = Visibility.Visible;
            RaiseSearchBoxFocusedEvent();
        }

        private void SearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            RaiseSearchBoxLostFocusEvent();
        }

        public ObservableCollection<Emoji> SearchResultEmoji
        {
            get
            {
                return _searchResultEmoji;
            }
            set
            {
                // Comparison is by reference, so assigning the same collection again raises no
                // PropertyChanged.
                if (_searchResultEmoji != value)
                {
                    _searchResultEmoji = value;
                    OnPropertyChanged("SearchResultEmoji");
                }
            }
        }

        public IEnumerable<Emoji> AllEmojiList => EmojiData.AllEmoji;

        /// <summary>
        /// Rebuilds the results on every text change by scanning AllEmojiList in order and keeping
        /// the items whose Name contains the typed text, ignoring case. For example, typing "cat"
        /// when 20 names match keeps the first 16 of them in list order.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchResultEmoji.Clear();
            foreach (Emoji emojiItem in AllEmojiList)
            {
                if (SearchBox.TextBoxText != string.Empty &&
                    emojiItem.Name.Contains(SearchBox.TextBoxText, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The count is checked before adding, so at most 16 results are kept and the
                    // scan stops at the 17th match.
                    if (SearchResultEmoji.Count == 16) break;
                    SearchResultEmoji.Add(emojiItem);
                }
                // With an empty box nothing is added and the results are cleared on each pass, so
                // the list stays empty.
                if (SearchBox.TextBoxText.Length == 0)
                    SearchResultEmoji.Clear();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler SelectionChanged;

        /// <summary>
        /// Registered under the name SelectedEmoji; the default is a single Emoji created at
        /// registration and shared as the default by every instance.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register("SelectedEmoji", typeof(Emoji), typeof(EmojiSearchControl), new FrameworkPropertyMetadata(new Emoji(), OnSelectionPropertyChanged));

        public Emoji SelectedEmoji
        {
            get { return (Emoji)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the stored value actually changes; OnSelectionChanged does not
        /// use the value passed to it.
        /// </summary>
        private static void OnSelectionPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as EmojiSearchControl)?.OnSelectionChanged(e.NewValue as Emoji);
        }

        private void OnSelectionChanged(Emoji s)
        {
            SelectionChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedEmoji)));
        }

        private void SearchResultListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null SelectedItem, as when the selection is cleared, leaves SelectedEmoji at its
            // last value.
            var clickedEmoji = (sender as ListView).SelectedItem as Emoji;
            if (clickedEmoji != null)
                SelectedEmoji = clickedEmoji;
        }

        private void SearchResultListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var clickedEmoji = (sender as ListView).SelectedItem as Emoji; ;
            // The raised event carries no emoji, so a handler reads the choice from SelectedEmoji,
            // which the selection handler has set.
            if (clickedEmoji != null)
            {
                RaiseDobuleClickOnSelectedItemEvent();
            }
        }

        public event RoutedEventHandler DoubleCkickOnSelectedItem
        {
            add { AddHandler(DoubleClickOnSelectedItemEvent, value); }
            remove { RemoveHandler(DoubleClickOnSelectedItemEvent, value); }
        }

        public static readonly RoutedEvent DoubleClickOnSelectedItemEvent = EventManager.RegisterRoutedEvent("DoubleClickOnSelectedItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmojiSearchControl));


        private void RaiseDobuleClickOnSelectedItemEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DoubleClickOnSelectedItemEvent);
            RaiseEvent(newEventArgs);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Results and text are reset before the event is raised, so handlers see an empty
            // search.
            SearchResultEmoji.Clear();
            SearchBox.TextBoxText = string.Empty;
            RaiseCloseButtonClickEvent();
        }

        public event RoutedEventHandler CloseButtonClick
        {
            add { AddHandler(CloseButtonClickEvent, value); }
            remove { RemoveHandler(CloseButtonClickEvent, value); }
        }

        public static readonly RoutedEvent CloseButtonClickEvent = EventManager.RegisterRoutedEvent("CloseButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmojiSearchControl));


        private void RaiseCloseButtonClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CloseButtonClickEvent);
            RaiseEvent(newEventArgs);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Returns false when source is null, because the lifted comparison of a null int? with 0
        /// is false.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
