using RalreLin.UI.Authenticate;
using Xunit;

namespace RalreLin.UI.Tests
{
    /// <summary>
    /// The sign-in validators. The address-source validators (name, URL) name their view model,
    /// whose interface names a WPF type, so they cannot be loaded where WPF is missing.
    /// </summary>
    public class ValidatorTests
    {
        [Theory]
        [InlineData("jan.kowalski@example.pl", true)]
        [InlineData("jan.kowalski.example.pl", false)]
        [InlineData("  ", false)]
        public void EmailValidatorAcceptsOnlyAnAddressWithAtAndDomain(string email, bool valid)
        {
            Assert.Equal(valid, new EmailValidator().Validate(null, email) == null);
        }

        [Theory]
        [InlineData("secret", null)]
        [InlineData(" ", "")]
        public void PasswordValidatorRequiresAPassword(string password, string error)
        {
            Assert.Equal(error, new PasswordValidator().Validate(null, password));
        }
    }
}
