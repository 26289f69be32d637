using System;

namespace RalreLin.Common.Services
{
    /// <summary>
    /// A failed call to the Lex or an address API; ErrorCode picks the message shown.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiErrorCode ErrorCode { get; }

        public ApiException(ApiErrorCode errorCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
