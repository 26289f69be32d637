// Stand-in for the Lex API's sign-in (POST /api/auth/token and the browser page /api/oauth/authorize)
// as RalreLin.Common.Authentication.AuthenticationContext uses it. It knows one user, the one named
// in the data file ("user": login, password, privileges), and hands out random tokens for it:
// grants "password", "refresh_token" and "authorization_code" (codes from the browser page, which
// asks for the login and password, or for anonymous=true none, giving a session without login or
// privileges). It knows no network addresses, so the "ip" grant is refused (NoAccess).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using ApiServers;
using Newtonsoft.Json.Linq;

namespace LexApiServer
{
    internal sealed class SignIn
    {
        private const int ExpiresIn = 3600;

        private readonly JObject _user;
        private readonly object _lock = new object();
        private readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, JObject> _refreshTokens = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _codes = new Dictionary<string, JObject>();

        public SignIn(JObject user)
        {
            _user = user;
        }

        /// <summary>
        /// The answer to a token request and its status: a session, or {"error": code}.
        /// </summary>
        public JObject Token(JObject body, out int status)
        {
            JObject account = null;
            var error = "InvalidGrant";

            lock (_lock)
            {
                switch ((string)body["grantType"])
                {
                    case "password":
                        account = Check((string)body["login"], (string)body["password"]);
                        error = "IncorrectPassword";
                        break;
                    case "ip":
                        error = "NoAccess";
                        break;
                    case "refresh_token":
                        account = Take(_refreshTokens, (string)body["refreshToken"]);
                        break;
                    case "authorization_code":
                        account = Take(_codes, (string)body["code"]);
                        if (account != null && (string)account["redirectUri"] != (string)body["redirectUri"])
                        {
                            account = null;
                        }

                        break;
                }

                if (account == null)
                {
                    status = error == "NoAccess" ? 401 : 400;
                    return new JObject { ["error"] = error };
                }

                status = 200;
                var accessToken = Guid.NewGuid().ToString("N");
                var refreshToken = Guid.NewGuid().ToString("N");
                _accessTokens[accessToken] = DateTime.UtcNow.AddSeconds(ExpiresIn);
                _refreshTokens[refreshToken] = Account(account["login"], account["privileges"]);

                return new JObject
                {
                    ["accessToken"] = accessToken,
                    ["refreshToken"] = refreshToken,
                    ["expiresIn"] = ExpiresIn,
                    ["login"] = account["login"],
                    ["privileges"] = account["privileges"]
                };
            }
        }

        public bool IsSignedIn(string authorization)
        {
            const string bearer = "Bearer ";
            if (authorization == null || !authorization.StartsWith(bearer))
            {
                return false;
            }

            lock (_lock)
            {
                return _accessTokens.TryGetValue(authorization.Substring(bearer.Length), out var expires) && expires > DateTime.UtcNow;
            }
        }

        /// <summary>
        /// GET shows the sign-in form (none for anonymous=true); its POST checks the login and
        /// password. Both end by sending the browser to redirect_uri with a code, or with
        /// error=access_denied. Only loopback redirect addresses are served.
        /// </summary>
        public void Authorize(HttpListenerRequest request, HttpListenerResponse response)
        {
            var parameters = request.QueryString;
            if (request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    parameters = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
            }

            var redirectUri = parameters["redirect_uri"] ?? string.Empty;
            var state = parameters["state"] ?? string.Empty;
            if (!redirectUri.StartsWith("http://127.0.0.1:"))
            {
                ApiListener.WriteJson(response, 400, new JObject { ["message"] = "redirect_uri must be a loopback address." });
                return;
            }

            JObject account;
            if (parameters["anonymous"] == "true")
            {
                account = Account(null, new JArray());
            }
            else if (request.HttpMethod == "GET")
            {
                var page = "<html><body><form method=\"post\">" +
                           "<p>Login: <input name=\"login\"/></p><p>Hasło: <input name=\"password\" type=\"password\"/></p>" +
                           Hidden("redirect_uri", redirectUri) + Hidden("state", state) +
                           "<p><input type=\"submit\" value=\"Zaloguj\"/></p></form></body></html>";
                response.ContentType = "text/html; charset=utf-8";
                ApiListener.Write(response, 200, Encoding.UTF8.GetBytes(page));
                return;
            }
            else
            {
                lock (_lock)
                {
                    account = Check(parameters["login"], parameters["password"]);
                }
            }

            string query;
            if (account == null)
            {
                query = "error=access_denied";
            }
            else
            {
                var code = Guid.NewGuid().ToString("N");
                account["redirectUri"] = redirectUri;
                lock (_lock)
                {
                    _codes[code] = account;
                }

                query = "code=" + code;
            }

            response.Redirect(redirectUri + "?" + query + "&state=" + Uri.EscapeDataString(state));
            response.Close();
        }

        private JObject Check(string login, string password)
        {
            return string.Equals(login, (string)_user["login"], StringComparison.OrdinalIgnoreCase) && password == (string)_user["password"]
                ? Account(_user["login"], _user["privileges"])
                : null;
        }

        private static JObject Take(Dictionary<string, JObject> grants, string key)
        {
            if (key == null || !grants.TryGetValue(key, out var account))
            {
                return null;
            }

            grants.Remove(key);
            return account;
        }

        private static JObject Account(JToken login, JToken privileges)
        {
            return new JObject { ["login"] = login, ["privileges"] = privileges?.DeepClone() ?? new JArray() };
        }

        private static string Hidden(string name, string value)
        {
            return $"<input type=\"hidden\" name=\"{name}\" value=\"{HttpUtility.HtmlAttributeEncode(value)}\"/>";
        }
    }
}
