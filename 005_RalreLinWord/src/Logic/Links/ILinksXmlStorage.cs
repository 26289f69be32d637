/*
 * Saves links and restores them as a DocumentLink list.
 */
using RalreLin.Common.Links;
using System.Collections.Generic;

namespace RalreLin.Word.Logic.Links
{
    public interface ILinksXmlStorage : IRalreLinSublogic
    {
        void Save();
        List<DocumentLink> Restore();
    }

}
