namespace RalreLin.Services.Contracts
{
    /// <summary>
    /// An address source: an address API the user added, kept in the AddressApiDefinitions
    /// setting. Url is the API's base address.
    /// </summary>
    public class ApiDefinition
    {
        public string Name { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// The API wants the signed-in user's token.
        /// </summary>
        public bool AuthRequired { get; set; }
    }
}
