namespace RalreLin.Common.Authentication
{
    /// <summary>
    /// Rights a sign-in grants, named as the sign-in answer lists them.
    /// </summary>
    public enum Privilege
    {
        /// <summary>
        /// Reading documents of the Lex database through its API.
        /// </summary>
        LexApi
    }
}
