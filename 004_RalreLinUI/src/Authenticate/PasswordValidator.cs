/*
 * Password check for the authentication view: blank input fails with an empty message, and any
 * other text passes with null.
 */
using RalreLin.UI.Utils;
using System;

namespace RalreLin.UI.Authenticate
{
    internal class PasswordValidator : IValidator<AuthenticateViewModel, string>
    {
        public string Validate(AuthenticateViewModel obj, string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return String.Empty;
            }
            return null;
        }
    }
}
