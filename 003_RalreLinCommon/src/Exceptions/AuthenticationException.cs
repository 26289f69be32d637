using System;

namespace RalreLin.Common.Exceptions
{
    /// <summary>
    /// A sign-in that could not complete; Message is the text shown to the user.
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }

        public AuthenticationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
