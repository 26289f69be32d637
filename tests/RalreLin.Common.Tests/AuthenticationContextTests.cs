/*
 * Runs AuthenticationContext against LexStandIn and against an address where nothing listens. It
 * covers refused sign-ins, a session kept from one context to the next, and a server that cannot
 * be reached. Each test checks the context's state and its error message.
 */
using RalreLin.Common.Authentication;
using RalreLin.Common.Properties;
using RalreLin.Tests;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// The sign-in's rules, against the Lex API stand-in's sign-in.
    /// </summary>
    public class AuthenticationContextTests
    {
        [Theory]
        [InlineData(false, nameof(Resources.Authentication_ErrorMessage_IncorrectPassword))]
        [InlineData(true, nameof(Resources.Authentication_ErrorMessage_NoAccess))]
        public void RefusedSignInsLeaveTheContextSignedOut(bool byAddress, string message)
        {
            using (var lex = new LexStandIn(signIn: false))
            {
                var context = lex.Authentication;

                // One case signs in by address and the other by a wrong password. Each case
                // expects its own message.
                if (byAddress)
                {
                    context.LogOnWithIp();
                }
                else
                {
                    context.LogOn(LexStandIn.Login, "złe");
                }

                Assert.False(context.Authenticated);
                Assert.False(context.HasPrivilege(Privilege.LexApi));
                Assert.Null(context.AccessToken);
                // The message is looked up by resource name, so the test follows the resource
                // text.
                Assert.Equal(Resources.ResourceManager.GetString(message), context.ErrorMessage);
            }
        }

        [Fact]
        public void RememberedSessionIsRenewedInTheNextSession()
        {
            using (new LexStandIn(signIn: false))
            {
                // This context only signs in and is then dropped.
                new AuthenticationContext().LogOn(LexStandIn.Login, LexStandIn.Password);

                var nextSession = new AuthenticationContext();
                // The new context is given nothing by the first one, so Refresh can only renew the
                // session from what the first context left outside itself.
                nextSession.Refresh();

                Assert.True(nextSession.Authenticated);
                Assert.Equal(LexStandIn.Login, nextSession.Login);

                // Clear signs the session out. A context made afterwards must find nothing to
                // renew.
                nextSession.Clear();
                var afterSignOut = new AuthenticationContext();
                afterSignOut.Refresh();
                Assert.False(afterSignOut.Authenticated);
            }
        }

        [Fact]
        public void UnreachableServerIsACommunicationError()
        {
            var previous = Settings.Default.LexApiUrl;
            // The URL points at a port FreePort has just released, so the sign-in request gets no
            // answer.
            Settings.Default.LexApiUrl = $"http://127.0.0.1:{Loopback.FreePort()}/api/";
            try
            {
                var context = new AuthenticationContext();
                context.LogOn(LexStandIn.Login, LexStandIn.Password);

                Assert.False(context.Authenticated);
                Assert.Equal(Resources.Authentication_ErrorMessage_CommunicationError, context.ErrorMessage);
            }
            finally
            {
                // The original URL is restored in finally, even when an assertion fails.
                Settings.Default.LexApiUrl = previous;
            }
        }
    }
}
