using System.Threading.Tasks;

namespace RalreLin.Common.Authentication
{
    /// <summary>
    /// The signed-in user of the add-in, shared by the whole add-in. A sign-in is remembered
    /// between Word sessions until Clear.
    /// </summary>
    public interface IAuthenticationContext
    {
        bool Authenticated { get; }

        /// <summary>
        /// The signed-in user's login, null when signed out or signed in anonymously.
        /// </summary>
        string Login { get; }

        /// <summary>
        /// The text of the last failed sign-in, null after a successful one.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// The bearer token sent with API requests, null when signed out.
        /// </summary>
        string AccessToken { get; }

        /// <summary>
        /// Signs in with login and password. A failure leaves the context signed out and sets
        /// ErrorMessage; it does not throw.
        /// </summary>
        void LogOn(string login, string password);

        /// <summary>
        /// Signs in by the network address the request comes from. Failures as for LogOn.
        /// </summary>
        void LogOnWithIp();

        /// <summary>
        /// Signs in in the browser. Throws AuthenticationException when the sign-in is refused,
        /// cancelled or times out.
        /// </summary>
        Task LogOnWithOAuth();

        /// <summary>
        /// Like LogOnWithOAuth, but asks for a session without a user account.
        /// </summary>
        Task LogOnWithOAuthAnonymous();

        /// <summary>
        /// Silent sign-in with the remembered session; never asks the user.
        /// </summary>
        Task AutoLogOn();

        /// <summary>
        /// Renews the remembered session when the context is signed out or its token has expired.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Signs out and forgets the remembered session.
        /// </summary>
        void Clear();

        /// <summary>
        /// False whenever signed out.
        /// </summary>
        bool HasPrivilege(Privilege privilege);
    }
}
