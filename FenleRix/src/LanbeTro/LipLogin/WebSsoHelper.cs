/*
 * Signs the user in through a web login page in their browser, using an authorization code with
 * PKCE. It makes a random verifier and its SHA-256 challenge, and it opens a loopback TCP listener
 * on a port the system chooses. It then starts a background thread that waits for the browser's
 * redirect, and it opens the login page with the challenge and the redirect address. The waiting
 * thread reads the code from the first request, answers with a short page and passes the code,
 * verifier and challenge to PostToMgr.LoginWithWebSSO. The listener is stopped by the thread when
 * it finishes, or by the launcher if the launch fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using FenleRix.Util;

namespace LanbeTro.LipLogin
{
    /// <summary>
    /// Sign-in through the account server's web page in the user's browser (authorization code with
    /// PKCE). The page's address is a setting (start value from the environment variable
    /// LIPLOGIN_WEBSSO_LOGIN_PAGE). The page sends the browser back to a
    /// loopback address of this process with the code, which goes to the device manager with the
    /// verifier and challenge.
    /// </summary>
    public static class WebSsoHelper
    {
        /// <summary>
        /// 300000 ms: the user has five minutes to finish signing in before the waiting thread
        /// stops the listener.
        /// </summary>
        private const int REDIRECT_WAIT_MS = 5 * 60 * 1000;

        public static string LoginPageUrl { get; set; } = Environment.GetEnvironmentVariable("LIPLOGIN_WEBSSO_LOGIN_PAGE") ?? "";

        public static void launchWebSSO_ForAuthentication()
        {
            GarlanixTracer.TraceInformation("Start");

            if (string.IsNullOrWhiteSpace(LoginPageUrl))
            {
                GarlanixTracer.TraceError("Web SSO login page is not set");
                return;
            }

            // 32 random bytes make 44 Base64 characters; the one '=' of padding is dropped, which
            // leaves a 43-character verifier.
            string codeVerifier = Base64Url(RandomBytes(32));
            string codeChallenge;
            using (SHA256 sha = SHA256.Create())
            {
                // Only this challenge goes into the URL. The verifier stays in this process until
                // the code comes back.
                codeChallenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            try
            {
                listener.Start();
                string redirectUri = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)listener.LocalEndpoint).Port);

                // The separator is '&' when LoginPageUrl already has a query and '?' otherwise.
                // The redirect address is escaped because it contains ':' and '/'. The challenge
                // needs no escaping, because Base64url uses only letters, digits, '-' and '_'.
                string url = string.Format("{0}{1}response_type=code&code_challenge={2}&code_challenge_method=S256&redirect_uri={3}",
                    LoginPageUrl, LoginPageUrl.Contains("?") ? "&" : "?", codeChallenge, Uri.EscapeDataString(redirectUri));

                // From here the thread stops the listener when it is done. IsBackground lets the
                // process exit while the thread is still waiting.
                Thread waitThread = new Thread(() => WaitForCode(listener, codeVerifier, codeChallenge)) { IsBackground = true };
                waitThread.Start();

                Process.Start(url);
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("launchWebSSO_ForAuthentication - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
                // If opening the browser fails after the thread has started, stopping the listener
                // also ends the thread's pending accept; the thread logs the error.
                listener.Stop();
            }
        }

        /// <summary>
        /// Takes one request on the loopback listener, reads its "code" query value and passes it on.
        /// Gives up after the wait time.
        /// </summary>
        private static void WaitForCode(TcpListener listener, string codeVerifier, string codeChallenge)
        {
            try
            {
                // Only the first connection is handled. The listener is stopped afterwards, so any
                // later request to the port is refused.
                var accept = listener.AcceptTcpClientAsync();
                if (!accept.Wait(REDIRECT_WAIT_MS))
                {
                    GarlanixTracer.TraceWarning("Web SSO: no answer from the login page");
                    return;
                }

                using (TcpClient client = accept.Result)
                using (NetworkStream stream = client.GetStream())
                {
                    // Request line: "GET /?code=...&state=... HTTP/1.1"
                    string requestLine = new StreamReader(stream, Encoding.ASCII).ReadLine() ?? string.Empty;
                    // Splitting "GET /?code=abc&state=x HTTP/1.1" on spaces puts
                    // "/?code=abc&state=x" in parts[1].
                    string[] parts = requestLine.Split(' ');
                    string code = parts.Length > 1 ? GetQueryValue(parts[1], "code") : null;

                    byte[] page = Encoding.UTF8.GetBytes("<html><body>You can close this page.</body></html>");
                    byte[] header = Encoding.ASCII.GetBytes(string.Format(
                        "HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", page.Length));
                    // The closing page is sent before the code is checked, so the browser gets an
                    // answer even when no code came.
                    stream.Write(header, 0, header.Length);
                    stream.Write(page, 0, page.Length);

                    if (string.IsNullOrEmpty(code))
                    {
                        GarlanixTracer.TraceWarning("Web SSO: the login page sent no code");
                        return;
                    }

                    PostToMgr.LoginWithWebSSO(code, codeVerifier, codeChallenge);
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("Web SSO - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }
            finally
            {
                // Runs on every path, including the timeout, so the port is always released.
                listener.Stop();
            }
        }

        private static string GetQueryValue(string pathAndQuery, string name)
        {
            int start = pathAndQuery.IndexOf('?');
            if (start < 0)
            {
                return null;
            }

            foreach (string pair in pathAndQuery.Substring(start + 1).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq) == name)
                {
                    // The first pair with exactly this name wins, and the comparison is
                    // case-sensitive. eq > 0 skips pairs with an empty name. '+' becomes a space
                    // before unescaping, so "a%2Fb+c" gives "a/b c".
                    return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }

            return null;
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                // Uses the cryptographic generator, so the verifier cannot be worked out from
                // other values.
                rng.GetBytes(bytes);
            }
            return bytes;
        }

        private static string Base64Url(byte[] bytes)
        {
            // Makes Base64 safe in a URL without escaping: bytes FB FF give "+/8=", which becomes
            // "-_8".
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
