/*
 * A signature string together with its list of ambiguous link entries.
 */
using System.Collections.Generic;

namespace RalreLin.Common.Links;

public class AmbiguousSignature
{
    public string Signature { get; set; }
    public List<AmbiguousDocumentLink> Links { get; set; }
}
