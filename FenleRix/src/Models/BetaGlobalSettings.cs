/*
 * Holds beta registration state in four WPF dependency properties: a registered flag that starts
 * false, an email and a name that start empty, and an ID kept as text. As dependency properties,
 * they can be bound and report changes through the property system.
 */
using FenleRix.Models.Common.Options;
using System.Windows;


namespace FenleRix.Models
{
    public class BetaGlobalSettings : DependencyObject
    {
        /// <summary>
        /// Each Register call ties its name string to the CLR wrapper below, and bindings and XAML
        /// use that string, so renaming one without the other breaks them.
        /// </summary>
        public static readonly DependencyProperty IsBetaRegisteredProperty =
            DependencyProperty.Register("IsBetaRegistered", typeof(bool), typeof(BetaGlobalSettings), new PropertyMetadata(false));

        /// <summary>
        /// WPF bindings call GetValue and SetValue directly and bypass this wrapper, so any logic
        /// added to it would not run for bound updates.
        /// </summary>
        public bool IsBetaRegistered
        {
            get { return (bool)GetValue(IsBetaRegisteredProperty); }
            set { SetValue(IsBetaRegisteredProperty, value); }
        }

        /// <summary>
        /// The "" default lets callers read the email and name without a null check until something
        /// sets them to null.
        /// </summary>
        public static readonly DependencyProperty BetaEmailProperty =
            DependencyProperty.Register("BetaEmail", typeof(string), typeof(BetaGlobalSettings), new PropertyMetadata(""));

        public string BetaEmail
        {
            get { return (string)GetValue(BetaEmailProperty); }
            set { SetValue(BetaEmailProperty, value); }
        }

        public static readonly DependencyProperty BetaNameProperty =
            DependencyProperty.Register("BetaName", typeof(string), typeof(BetaGlobalSettings), new PropertyMetadata(""));

        public string BetaName
        {
            get { return (string)GetValue(BetaNameProperty); }
            set { SetValue(BetaNameProperty, value); }
        }

        public static readonly DependencyProperty BetaIDProperty =
            DependencyProperty.Register("BetaID", typeof(string), typeof(BetaGlobalSettings), new PropertyMetadata("0"));

        /// <summary>
        /// The ID is stored as text, "0" by default (a number, so that BetaFeedbackDialog's
        /// conversion to int on load makes the beta service client).
        /// </summary>
        public string BetaID
        {
            get { return (string)GetValue(BetaIDProperty); }
            set { SetValue(BetaIDProperty, value); }
        }
    }
}
