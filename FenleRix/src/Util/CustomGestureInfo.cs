using System.ComponentModel;
using FenleRix.Models.Assignments;

namespace FenleRix.Util
{
    /// <summary>
    /// The five tasks of a gesture button's custom gesture (up, down, left, right, click) and the
    /// text shown for each. The page keeps it (ICustomGestureUpdates.UpdateCustomGestureInfo) so the
    /// custom set can be restored after another gesture group was chosen. The texts notify, as the
    /// gesture panel binds them.
    /// </summary>
    public class CustomGestureInfo : INotifyPropertyChanged
    {
        private string _gestureUpText;
        private string _gestureDownText;
        private string _gestureLeftText;
        private string _gestureRightText;
        private string _gestureClickText;

        public event PropertyChangedEventHandler PropertyChanged;

        public Task GestureUpId { get; set; }
        public Task GestureDownId { get; set; }
        public Task GestureLeftId { get; set; }
        public Task GestureRightId { get; set; }
        public Task GestureClickId { get; set; }

        public string GestureUpText
        {
            get { return _gestureUpText; }
            set { _gestureUpText = value; OnPropertyChanged("GestureUpText"); }
        }

        public string GestureDownText
        {
            get { return _gestureDownText; }
            set { _gestureDownText = value; OnPropertyChanged("GestureDownText"); }
        }

        public string GestureLeftText
        {
            get { return _gestureLeftText; }
            set { _gestureLeftText = value; OnPropertyChanged("GestureLeftText"); }
        }

        public string GestureRightText
        {
            get { return _gestureRightText; }
            set { _gestureRightText = value; OnPropertyChanged("GestureRightText"); }
        }

        public string GestureClickText
        {
            get { return _gestureClickText; }
            set { _gestureClickText = value; OnPropertyChanged("GestureClickText"); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
