// Stand-in for the Facebook sign-in provider's client, which no registry serves here. Its
// login dialog's address is a setting (LoginDialogUrl; the environment variable
// LIPLOGIN_FACEBOOK_DIALOG_URL sets its start value), empty by default: with no address the
// provider cannot be reached, and the status-changed report says so (ServiceUnavailable). The
// redirect the dialog ends with is read for its tokens, or for the refusal it carries.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Web;

namespace LanbeTro.LipLogin
{
    /// <summary>
    /// Outcome of a Facebook login.
    /// </summary>
    public class FacebookLoginStatusChangedEventArgs : LoginStatusChangedEventArgs
    {
        public FacebookLoginStatusChangedEventArgs(HttpStatusCode status, string idToken, string accessToken)
            : base(status, idToken, accessToken)
        {
        }
    }

    /// <summary>
    /// Logs the user in with Facebook through its login dialog, shown in a web browser.
    /// </summary>
    public class FacebookLogin
    {
        public event EventHandler<FacebookLoginStatusChangedEventArgs> OnFacebookLoginStatusChanged;

        /// <summary>
        /// Address of the provider's login dialog.
        /// </summary>
        public string LoginDialogUrl { get; set; } = Environment.GetEnvironmentVariable("LIPLOGIN_FACEBOOK_DIALOG_URL") ?? "";

        /// <summary>
        /// The address to show the login dialog from; with none set, the failure is reported and
        /// a blank page is given.
        /// </summary>
        public string GetLoginDialogUrl()
        {
            if (string.IsNullOrWhiteSpace(LoginDialogUrl))
            {
                RaiseStatusChanged(HttpStatusCode.ServiceUnavailable, null, null);
                return "about:blank";
            }
            return LoginDialogUrl;
        }

        /// <summary>
        /// Reads the tokens from the address the login dialog redirected to (in its fragment or
        /// its query); a redirect without an access token is a refusal.
        /// </summary>
        public void ExtractSocialAccessCode(Uri uri)
        {
            NameValueCollection values = HttpUtility.ParseQueryString(uri.Fragment.TrimStart('#'));
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            string accessToken = values["access_token"] ?? query["access_token"];
            string idToken = values["id_token"] ?? query["id_token"];

            if (string.IsNullOrEmpty(accessToken))
            {
                RaiseStatusChanged(HttpStatusCode.Unauthorized, null, null);
            }
            else
            {
                RaiseStatusChanged(HttpStatusCode.OK, idToken, accessToken);
            }
        }

        private void RaiseStatusChanged(HttpStatusCode status, string idToken, string accessToken)
        {
            OnFacebookLoginStatusChanged?.Invoke(this, new FacebookLoginStatusChangedEventArgs(status, idToken, accessToken));
        }
    }
}
