/*
 * Subtype record: a name and an integer Nrs.
 */
using Newtonsoft.Json;

namespace RalreLin.Common.Links;

public class DocumentSubtype
{
    public string Name { get; set; }

    public int Nrs { get; set; }
}
