/*
 * Finds links in a NetOffice Range from signature LinkPart items and exposes the resulting
 * DocumentLinks and LinkParts lists.
 */
using RalreLin.Common.Links;
using RalreLin.Word.Logic.Data;
using System.Collections.Generic;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.Links
{
    public interface ILinksFinder : IRalreLinSublogic
    {
        List<DocumentLink> DocumentLinks { get; }
        List<LinkPart> LinkParts { get; }
        void Find(Range range, List<LinkPart> signatureParts);
    }
}
