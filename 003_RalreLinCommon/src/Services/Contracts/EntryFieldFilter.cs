namespace RalreLin.Services.Contracts
{
    /// <summary>
    /// The entry's Field (a JSON path such as "address.town") contains the text, ignoring case.
    /// </summary>
    public class EntryFieldFilter
    {
        public string Field { get; set; }
        public string Contains { get; set; }
    }
}
