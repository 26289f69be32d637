namespace RalreLin.Common.Services
{
    public enum ApiErrorCode
    {
        /// <summary>
        /// The API could not be reached.
        /// </summary>
        ConnectionException,

        /// <summary>
        /// The API answered with something the add-in cannot use.
        /// </summary>
        InvalidResponseException
    }
}
