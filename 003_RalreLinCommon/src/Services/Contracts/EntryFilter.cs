using System.Collections.Generic;

namespace RalreLin.Services.Contracts
{
    /// <summary>
    /// A search: Text matches any field, each of Fields one field. An API returns the entries
    /// that match all given conditions.
    /// </summary>
    public class EntryFilter
    {
        public string Text { get; set; }
        public List<EntryFieldFilter> Fields { get; set; }
    }
}
