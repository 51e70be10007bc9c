// Stand-in for the Google sign-in provider's client, which no registry serves here. It never
// reaches the provider (there is no network behind it): a login answers as a provider that
// cannot be reached would, with a status-changed report of ServiceUnavailable and no tokens.
using System;
using System.Net;
using System.Threading;

namespace LanbeTro.LipLogin
{
    /// <summary>
    /// Outcome of a provider login: the provider's status and, on success, its tokens.
    /// </summary>
    public class LoginStatusChangedEventArgs : EventArgs
    {
        public LoginStatusChangedEventArgs(HttpStatusCode status, string idToken, string accessToken)
        {
            Status = status;
            IdToken = idToken;
            AccessToken = accessToken;
        }

        public HttpStatusCode Status { get; private set; }

        public string IdToken { get; private set; }

        public string AccessToken { get; private set; }
    }

    /// <summary>
    /// Outcome of a Google login.
    /// </summary>
    public class GoogleLoginStatusChangedEventArgs : LoginStatusChangedEventArgs
    {
        public GoogleLoginStatusChangedEventArgs(HttpStatusCode status, string idToken, string accessToken)
            : base(status, idToken, accessToken)
        {
        }
    }

    /// <summary>
    /// Logs the user in with Google.
    /// </summary>
    public class GoogleLogin
    {
        private int _pendingLogin;

        public event EventHandler<GoogleLoginStatusChangedEventArgs> OnGoogleLoginStatusChanged;

        /// <summary>
        /// Starts a login; its outcome comes later through OnGoogleLoginStatusChanged, on the
        /// caller's synchronization context where it has one.
        /// </summary>
        public void LoginAsync()
        {
            int login = Interlocked.Increment(ref _pendingLogin);
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            context.Post(state =>
            {
                // A login aborted or followed by another one reports nothing.
                if (login == _pendingLogin)
                {
                    OnGoogleLoginStatusChanged?.Invoke(this, new GoogleLoginStatusChangedEventArgs(HttpStatusCode.ServiceUnavailable, null, null));
                }
            }, null);
        }

        /// <summary>
        /// Abandons the pending login, which then reports nothing.
        /// </summary>
        public void AbortLoginAsync()
        {
            Interlocked.Increment(ref _pendingLogin);
        }
    }
}
