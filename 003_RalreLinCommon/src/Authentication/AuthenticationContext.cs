/*
 * Keeps one signed-in session under a lock and gets it from the token endpoint with one of four
 * grant types: password, ip, refresh_token or authorization_code. Every path ends in SignIn, which
 * posts the request and turns the answer into a Session or an error text. Under the lock, SignIn
 * then replaces the session and the error together and persists the new refresh token. That token
 * is stored DPAPI-encrypted for the current Windows user and base64-encoded, and Refresh reads it
 * back when no session is in memory. Browser sign-in first gets an authorization code through a
 * loopback HttpListener and then passes it to SignIn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RalreLin.Common.Exceptions;
using RalreLin.Common.Extensions;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using log4net;

namespace RalreLin.Common.Authentication
{
    /// <summary>
    /// Signs in against the Lex API's token endpoint (POST {LexApiUrl}auth/token). The refresh
    /// token of a session is kept, encrypted for the Windows user, in the RefreshToken setting, so
    /// Refresh and AutoLogOn can renew the session in the next Word session.
    /// </summary>
    public class AuthenticationContext : IAuthenticationContext
    {
        /// <summary>
        /// Sent in every token request through TokenRequest's initializer and in the browser
        /// authorize URL.
        /// </summary>
        private const string ClientId = "RalreLin";
        /// <summary>
        /// How long SignInInBrowser waits for the browser's redirect before it gives up.
        /// </summary>
        private static readonly TimeSpan BrowserSignInTimeout = TimeSpan.FromMinutes(5);
        private static readonly ILog Logger = Logging.Logger.GetLoggerInstance(typeof(AuthenticationContext));

        /// <summary>
        /// Guards _session and _errorMessage so that readers see a matching pair; network calls run
        /// outside it, and only the swap and the token store run inside.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Null means signed out; Authenticated, Login, AccessToken and HasPrivilege all derive
        /// from it.
        /// </summary>
        private Session _session;
        private string _errorMessage;

        public bool Authenticated
        {
            get { lock (_lock) return _session != null; }
        }

        public string Login
        {
            get { lock (_lock) return _session?.Login; }
        }

        public string ErrorMessage
        {
            get { lock (_lock) return _errorMessage; }
        }

        public string AccessToken
        {
            get { lock (_lock) return _session?.AccessToken; }
        }

        public void LogOn(string login, string password)
        {
            SignIn(new TokenRequest { GrantType = "password", Login = login, Password = password });
        }

        public void LogOnWithIp()
        {
            SignIn(new TokenRequest { GrantType = "ip" });
        }

        public Task LogOnWithOAuth()
        {
            return Task.Run(() => SignInInBrowser(false));
        }

        public Task LogOnWithOAuthAnonymous()
        {
            return Task.Run(() => SignInInBrowser(true));
        }

        public Task AutoLogOn()
        {
            return Task.Run(() => Refresh());
        }

        public void Refresh()
        {
            string refreshToken;
            lock (_lock)
            {
                // A session whose expiry is still in the future needs no renewal, so no request is
                // made.
                if (_session != null && _session.ExpiresAt > DateTime.UtcNow)
                {
                    return;
                }

                // The in-memory token of an expired session comes first; the stored one is used
                // when no session exists, e.g. right after Word starts.
                refreshToken = _session?.RefreshToken ?? LoadRefreshToken();
            }

            // With nothing remembered the context stays signed out, and ErrorMessage is left
            // untouched.
            if (string.IsNullOrEmpty(refreshToken))
            {
                return;
            }

            // On failure SignIn has already signed out and set ErrorMessage to the mapped text.
            var error = SignIn(new TokenRequest { GrantType = "refresh_token", RefreshToken = refreshToken });
            if (error == null)
            {
                return;
            }

            lock (_lock)
            {
                // A refused refresh token is of no further use; a communication error keeps it
                // for the next attempt.
                if (error != Resources.Authentication_ErrorMessage_CommunicationError)
                {
                    StoreRefreshToken(null);
                    // Whatever refusal code the server gave, e.g. NoLicence, the user is shown the
                    // refresh error text instead.
                    _errorMessage = Resources.Authentication_ErrorMessage_RefreshError;
                }
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _session = null;
                _errorMessage = null;
                // Clearing the stored token too means the next AutoLogOn finds nothing to renew.
                StoreRefreshToken(null);
            }
        }

        public bool HasPrivilege(Privilege privilege)
        {
            lock (_lock)
            {
                // Privileges holds only the names from the answer that parsed into the enum.
                return _session != null && _session.Privileges.Contains(privilege);
            }
        }

        /// <summary>
        /// Returns null on success, otherwise the error text it also puts into ErrorMessage. Any
        /// failure leaves the context signed out.
        /// </summary>
        private string SignIn(TokenRequest tokenRequest)
        {
            // Stays null on every failure path, so the lock block below signs the context out.
            Session session = null;
            string error;

            try
            {
                // WithTrailingSlash makes a setting with or without a final "/" give exactly one
                // slash before auth/token.
                var request = JsonRequest.Create(Settings.Default.LexApiUrl.WithTrailingSlash() + "auth/token", "POST");
                JsonRequest.WriteBody(request, tokenRequest);

                using (var response = request.GetResponse())
                {
                    var token = JsonRequest.Read<TokenResponse>(response);
                    session = CreateSession(token);
                    // A successful HTTP answer without an access token still counts as a
                    // communication error.
                    error = session == null ? Resources.Authentication_ErrorMessage_CommunicationError : null;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                // HTTP error statuses arrive as a WebException that carries the response, which is
                // disposed here after its body is read.
                using (response)
                {
                    error = MapError(response);
                }
            }
            catch (Exception e)
            {
                // Covers failures without an HTTP answer, such as no network, timeouts or
                // unreadable JSON.
                Logger.Error("Sign-in failed.", e);
                error = Resources.Authentication_ErrorMessage_CommunicationError;
            }

            lock (_lock)
            {
                // Replaces even a working session, so a failed sign-in always leaves the context
                // signed out.
                _session = session;
                _errorMessage = error;

                if (session != null)
                {
                    // The stored token changes only on success; on failure Refresh decides whether
                    // to forget it.
                    StoreRefreshToken(session.RefreshToken);
                }
            }

            return error;
        }

        private static Session CreateSession(TokenResponse token)
        {
            // Null makes SignIn report a communication error.
            if (token == null || string.IsNullOrEmpty(token.AccessToken))
            {
                return null;
            }

            var privileges = new List<Privilege>();
            // Unknown privilege names are skipped without failing the sign-in; the matching is
            // case-sensitive.
            foreach (var name in token.Privileges ?? new List<string>())
            {
                if (Enum.TryParse(name, out Privilege privilege))
                {
                    privileges.Add(privilege);
                }
            }

            // An ExpiresIn of zero or below falls back to one hour; e.g. 1800 gives the local UTC
            // time of receipt plus 30 minutes.
            return new Session
            {
                AccessToken = token.AccessToken,
                RefreshToken = token.RefreshToken,
                Login = token.Login,
                ExpiresAt = DateTime.UtcNow.AddSeconds(token.ExpiresIn > 0 ? token.ExpiresIn : 3600),
                Privileges = privileges
            };
        }

        /// <summary>
        /// Error codes of the sign-in answer. An unknown code or a body that is not the error JSON
        /// reads as a communication error.
        /// </summary>
        private static string MapError(HttpWebResponse response)
        {
            // Stays null when the body is unreadable, which lands in the default case.
            ErrorResponse errorResponse = null;
            try
            {
                errorResponse = JsonRequest.Read<ErrorResponse>(response);
            }
            catch (Exception e)
            {
                Logger.Warn("Unreadable sign-in error.", e);
            }

            switch (errorResponse?.Error)
            {
                case "IncorrectPassword":
                    return Resources.Authentication_ErrorMessage_IncorrectPassword;
                case "NoAccess":
                    return Resources.Authentication_ErrorMessage_NoAccess;
                case "NoLicence":
                    return Resources.Authentication_ErrorMessage_NoLicence;
                case "ExceededMaximumFailedLogOnTrials":
                    return Resources.Authentication_ErrorMessage_ExceededMaximumFailedLogOnTrials;
                case "InvalidGrant":
                    return Resources.Authentication_ErrorMessage_RefreshError;
                default:
                    // Only the status code is logged, since the error code was missing or unknown.
                    Logger.ErrorFormat("Sign-in answered {0}.", response.StatusCode);
                    return Resources.Authentication_ErrorMessage_CommunicationError;
            }
        }

        /// <summary>
        /// Opens {LexApiUrl}oauth/authorize in the browser and waits on a loopback address for the
        /// redirect that brings the authorization code, then exchanges the code for a session.
        /// </summary>
        private void SignInInBrowser(bool anonymous)
        {
            // The same redirectUri string is sent again in the authorization_code request below;
            // the two must match for the code exchange.
            var redirectUri = $"http://127.0.0.1:{FindFreePort()}/";
            // A random 32-hex-digit value; a redirect that returns any other state is refused.
            var state = Guid.NewGuid().ToString("N");
            var url = Settings.Default.LexApiUrl.WithTrailingSlash() + "oauth/authorize?response_type=code" +
                      "&client_id=" + ClientId +
                      "&redirect_uri=" + Uri.EscapeDataString(redirectUri) +
                      "&state=" + state +
                      (anonymous ? "&anonymous=true" : string.Empty);

            string code;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(redirectUri);
                // The listener starts before the browser opens, so the redirect cannot arrive
                // before anyone is listening.
                listener.Start();

                Process.Start(url);

                var contextTask = listener.GetContextAsync();
                // Blocks this thread-pool thread for up to five minutes; a timeout throws without
                // changing the session or ErrorMessage.
                if (!contextTask.Wait(BrowserSignInTimeout))
                {
                    throw new AuthenticationException(Resources.Authentication_ErrorMessage_CommunicationError);
                }

                var context = contextTask.Result;
                code = context.Request.QueryString["code"];
                var returnedState = context.Request.QueryString["state"];
                var error = context.Request.QueryString["error"];

                // The browser gets its page before the checks, so the tab shows it on failure as
                // well.
                var page = Encoding.UTF8.GetBytes("<html><body><p>" + WebUtility.HtmlEncode(Resources.Authentication_BrowserPage) + "</p></body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();

                // An error parameter, a missing code or a state mismatch signs out with NoAccess.
                if (!string.IsNullOrEmpty(error) || string.IsNullOrEmpty(code) || returnedState != state)
                {
                    lock (_lock)
                    {
                        _session = null;
                        _errorMessage = Resources.Authentication_ErrorMessage_NoAccess;
                    }

                    throw new AuthenticationException(Resources.Authentication_ErrorMessage_NoAccess);
                }
            }

            // The code is exchanged after the listener has been disposed; SignIn sets the session
            // or the error.
            var signInError = SignIn(new TokenRequest { GrantType = "authorization_code", Code = code, RedirectUri = redirectUri });
            if (signInError != null)
            {
                // ErrorMessage already holds the same text that the exception carries.
                throw new AuthenticationException(signInError);
            }
        }

        private static int FindFreePort()
        {
            // Port 0 lets the system choose any free loopback port, which is released again before
            // the HttpListener binds it.
            var tcpListener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            var port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }

        private static string LoadRefreshToken()
        {
            var stored = Settings.Default.RefreshToken;
            if (string.IsNullOrEmpty(stored))
            {
                return null;
            }

            try
            {
                // CurrentUser scope means only the same Windows user can decrypt; a failure is
                // logged and treated as if nothing were stored.
                var data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                Logger.Warn("Stored session could not be read.", e);
                return null;
            }
        }

        /// <summary>
        /// Null forgets the stored session. The setting is saved at once.
        /// </summary>
        private static void StoreRefreshToken(string refreshToken)
        {
            // An empty string means nothing is stored; if encryption fails, the empty value also
            // replaces the old token.
            var stored = string.Empty;

            if (!string.IsNullOrEmpty(refreshToken))
            {
                try
                {
                    var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(refreshToken), null, DataProtectionScope.CurrentUser);
                    stored = Convert.ToBase64String(data);
                }
                catch (Exception e)
                {
                    Logger.Warn("Session could not be stored.", e);
                }
            }

            // Skips Save when nothing changed, e.g. when clearing an already empty setting.
            if (Settings.Default.RefreshToken == stored)
            {
                return;
            }

            Settings.Default.RefreshToken = stored;
            Settings.Default.Save();
        }

        private class Session
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public string Login { get; set; }
            public DateTime ExpiresAt { get; set; }
            public List<Privilege> Privileges { get; set; }
        }

        private class TokenRequest
        {
            public string GrantType { get; set; }
            public string ClientId { get; set; } = AuthenticationContext.ClientId;
            public string Login { get; set; }
            public string Password { get; set; }
            public string Code { get; set; }
            public string RedirectUri { get; set; }
            public string RefreshToken { get; set; }
        }

        private class TokenResponse
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            /// <summary>
            /// Lifetime in seconds; 0 when the answer omits it.
            /// </summary>
            public int ExpiresIn { get; set; }
            public string Login { get; set; }
            public List<string> Privileges { get; set; }
        }

        private class ErrorResponse
        {
            public string Error { get; set; }
        }
    }
}
