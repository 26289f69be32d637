using Autofac;
using RalreLin.Common.Authentication;
using RalreLin.Common.Properties;
using Xunit;

namespace RalreLin.Common.Tests
{
    public class AuthenticationContextTests
    {
        [Fact]
        public void SignedOutContextGrantsNothing()
        {
            using (var container = CommonContainer.Build())
            using (new TokenEndpoint(401, "{\"error\":\"IncorrectPassword\"}"))
            {
                var context = container.Resolve<IAuthenticationContext>();
                context.Clear();

                context.LogOn("jan@example.com", "złe");

                Assert.False(context.Authenticated);
                Assert.False(context.HasPrivilege(Privilege.LexApi));
                Assert.Null(context.AccessToken);
                Assert.Equal(Resources.Authentication_ErrorMessage_IncorrectPassword, context.ErrorMessage);
            }
        }

        [Fact]
        public void PrivilegesLastUntilSignOut()
        {
            using (var container = CommonContainer.Build())
            using (var endpoint = new TokenEndpoint(200, "{\"accessToken\":\"t1\",\"login\":\"jan@example.com\",\"privileges\":[\"LexApi\",\"Unknown\"]}"))
            {
                var context = container.Resolve<IAuthenticationContext>();

                context.LogOn("jan@example.com", "dobre");

                Assert.Contains("\"grantType\":\"password\"", endpoint.LastRequest);
                Assert.True(container.Resolve<IAuthenticationContext>().HasPrivilege(Privilege.LexApi));
                Assert.Equal("jan@example.com", context.Login);

                context.Clear();
                Assert.False(context.Authenticated);
                Assert.False(context.HasPrivilege(Privilege.LexApi));
            }
        }

        [Fact]
        public void RememberedSessionIsRenewedInTheNextSession()
        {
            using (var endpoint = new TokenEndpoint(200, "{\"accessToken\":\"t2\",\"refreshToken\":\"r1\",\"expiresIn\":60}"))
            {
                new AuthenticationContext().LogOn("jan@example.com", "dobre");

                var nextSession = new AuthenticationContext();
                nextSession.Refresh();

                Assert.Contains("\"grantType\":\"refresh_token\"", endpoint.LastRequest);
                Assert.Contains("\"refreshToken\":\"r1\"", endpoint.LastRequest);
                Assert.True(nextSession.Authenticated);

                nextSession.Clear();
                var afterSignOut = new AuthenticationContext();
                afterSignOut.Refresh();
                Assert.False(afterSignOut.Authenticated);
            }
        }

        [Theory]
        [InlineData(401, "{\"error\":\"NoLicence\"}", nameof(Resources.Authentication_ErrorMessage_NoLicence))]
        [InlineData(403, "{\"error\":\"NoAccess\"}", nameof(Resources.Authentication_ErrorMessage_NoAccess))]
        [InlineData(400, "{\"error\":\"ExceededMaximumFailedLogOnTrials\"}", nameof(Resources.Authentication_ErrorMessage_ExceededMaximumFailedLogOnTrials))]
        [InlineData(500, "not json", nameof(Resources.Authentication_ErrorMessage_CommunicationError))]
        [InlineData(200, "{\"login\":\"jan@example.com\"}", nameof(Resources.Authentication_ErrorMessage_CommunicationError))]
        public void RefusedSignInsLeaveTheContextSignedOut(int status, string answer, string message)
        {
            using (var endpoint = new TokenEndpoint(status, answer))
            {
                var context = new AuthenticationContext();

                context.LogOnWithIp();

                Assert.Contains("\"grantType\":\"ip\"", endpoint.LastRequest);
                Assert.False(context.Authenticated);
                Assert.Equal(Resources.ResourceManager.GetString(message), context.ErrorMessage);
            }
        }

        [Fact]
        public void UnreachableServerIsACommunicationError()
        {
            var previous = Settings.Default.LexApiUrl;
            Settings.Default.LexApiUrl = $"http://127.0.0.1:{TokenEndpoint.FreePort()}/api/";
            try
            {
                var context = new AuthenticationContext();
                context.LogOn("jan@example.com", "hasło");

                Assert.False(context.Authenticated);
                Assert.Equal(Resources.Authentication_ErrorMessage_CommunicationError, context.ErrorMessage);
            }
            finally
            {
                Settings.Default.LexApiUrl = previous;
            }
        }
    }
}
