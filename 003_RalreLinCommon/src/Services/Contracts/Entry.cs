using System.Collections.Generic;

namespace RalreLin.Services.Contracts
{
    /// <summary>
    /// One addressee found by an address API.
    /// </summary>
    public class Entry
    {
        public string Name { get; set; }
        public Address Address { get; set; }
        public List<string> PhoneNumbers { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
