/*
 * Holds three strings naming the current rotate, press and press-and-rotate actions for binding.
 * Each setter stores the value and raises OnPropertyChanged with the property's name so bound
 * views refresh.
 */
using Calbelia.ComponentModel;

namespace FenleRix.Controls.Crown
{
    public class CrownActionsViewModel : ObservableObject
    {
        private string _currentRotateAction;
        private string _currentPressAction;
        private string _currentPressAndRotateAction;

        public string CurrentRotateAction
        {
            get { return _currentRotateAction; }
            // Notification is raised on every assignment, even when the new value equals the old
            // one.
            set
            {
                _currentRotateAction = value;
                OnPropertyChanged(nameof(CurrentRotateAction));
            }
        }

        public string CurrentPressAction
        {
            get { return _currentPressAction; }
            set
            {
                _currentPressAction = value;
                OnPropertyChanged(nameof(CurrentPressAction));
            }
        }

        public string CurrentPressAndRotateAction
        {
            get { return _currentPressAndRotateAction; }
            set
            {
                _currentPressAndRotateAction = value;
                OnPropertyChanged(nameof(CurrentPressAndRotateAction));
            }
        }
    }
}
