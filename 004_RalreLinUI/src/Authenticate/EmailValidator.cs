/*
 * Checks an email address for the authentication view. Blank input, or text that fails a loose
 * pattern, yields the resource error message. A null result means the address is valid.
 */
using RalreLin.UI.Properties;
using RalreLin.UI.Utils;
using System;
using System.Text.RegularExpressions;

namespace RalreLin.UI.Authenticate
{
    internal class EmailValidator : IValidator<AuthenticateViewModel, string>
    {
        public string Validate(AuthenticateViewModel obj, string value)
        {
            if (String.IsNullOrWhiteSpace(value)
                || !IsEmailAddressValid(value))
            {
                return Resources.AuthenticateView_Error_Email;
            }
            return null;
        }

        private bool IsEmailAddressValid(String emailAddress)
        {
            if (String.IsNullOrEmpty(emailAddress))
                return false;
            return Regex.IsMatch(emailAddress,
                @"^(\S)*(@){1}(\S)*(\.){1}(.){2,}$",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
        }
    }
}
