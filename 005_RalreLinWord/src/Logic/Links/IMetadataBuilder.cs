/*
 * Declares one call that inserts metadata for a given Link.
 */
using RalreLin.Common.Links;

namespace RalreLin.Word.Logic.Links
{
    public interface IMetadataBuilder :  IRalreLinSublogic
    {
        void InsertLinkMetadata(Link link);
    }
}
