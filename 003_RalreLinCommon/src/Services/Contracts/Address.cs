/*
 * Holds the postal address of an Entry returned by an address API, each part as a string.
 */
namespace RalreLin.Services.Contracts
{
    public class Address
    {
        public string Street { get; set; }
        public string Number { get; set; }
        public string FlatNumber { get; set; }
        public string PostalCode { get; set; }
        public string Town { get; set; }
    }
}
