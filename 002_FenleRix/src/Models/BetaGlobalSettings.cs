using FenleRix.Models.Common.Options;
using System.Windows;


namespace FenleRix.Models
{
    public class BetaGlobalSettings : DependencyObject
    {
        public static readonly DependencyProperty IsBetaRegisteredProperty =
            DependencyProperty.Register("IsBetaRegistered", typeof(bool), typeof(BetaGlobalSettings), new PropertyMetadata(false));

        public bool IsBetaRegistered
        {
            get { return (bool)GetValue(IsBetaRegisteredProperty); }
            set { SetValue(IsBetaRegisteredProperty, value); }
        }

        /// <summary>
        /// This is registered as "BetaEmailProperty", not "BetaEmail". Lookups by registered name
        /// must use that string.
        /// </summary>
        public static readonly DependencyProperty BetaEmailProperty =
            DependencyProperty.Register("BetaEmailProperty", typeof(string), typeof(BetaGlobalSettings), new PropertyMetadata(""));

        public string BetaEmail
        {
            get { return (string)GetValue(BetaEmailProperty); }
            set { SetValue(BetaEmailProperty, value); }
        }

        /// <summary>
        /// This is registered as "BetaName", although the field is NameProperty.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("BetaName", typeof(string), typeof(BetaGlobalSettings), new PropertyMetadata(""));

        public string BetaName
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly DependencyProperty BetaIDProperty =
            DependencyProperty.Register("BetaID", typeof(string), typeof(BetaGlobalSettings), new PropertyMetadata(""));

        /// <summary>
        /// The ID is stored as text, empty by default. BetaFeedbackDialog converts it to int on
        /// load.
        /// </summary>
        public string BetaID
        {
            get { return (string)GetValue(BetaIDProperty); }
            set { SetValue(BetaIDProperty, value); }
        }
    }
}
