/*
 * A WPF DependencyObject holding a gesture task's name, numeric id and enabled state as dependency
 * properties, so bindings see changes without INotifyPropertyChanged. Each CLR property only
 * forwards to GetValue or SetValue.
 */
using System.Windows;

namespace FenleRix.Util
{
    public class ObservableGestureTask : DependencyObject
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(ObservableGestureTask), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register("Id", typeof(int), typeof(ObservableGestureTask), new PropertyMetadata(0));

        /// <summary>
        /// Nullable with a null default, so a new instance is neither enabled nor disabled until a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool?), typeof(ObservableGestureTask), new PropertyMetadata(null));

        public ObservableGestureTask()
        {
        }

        public ObservableGestureTask(string name, int id, bool? enabled) : this()
        {
            Name = name;
            Id = id;
            IsEnabled = enabled;
        }

        /// <summary>
        /// WPF bindings write through SetValue directly, not through these setters, so logic added
        /// to a setter would not run for bound updates.
        /// </summary>
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public int Id
        {
            get { return (int)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public bool? IsEnabled
        {
            get { return (bool?)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
    }
}
