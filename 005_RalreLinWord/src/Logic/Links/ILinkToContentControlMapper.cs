/*
 * Maps content controls to a list of DocumentLink objects, given the full link list too, and
 * reports int progress.
 */
using System;
using System.Collections.Generic;
using RalreLin.Common.Links;

namespace RalreLin.Word.Logic.Links
{
    public interface ILinkToContentControlMapper :  IRalreLinSublogic
    {
        event Action<int> ProgressChanged;
        void MapContentControlsToLinks(List<DocumentLink> links, List<DocumentLink> allLinks);
    }
}
