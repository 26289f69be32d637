/*
 * Puts one LinkPart or a list of them into content controls through two overloads.
 */
using RalreLin.Word.Logic.Data;
using System.Collections.Generic;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.Links
{
    public interface IContentControlBuilder : IRalreLinSublogic
    {
        void PutIntoContentControl(LinkPart linkPart);
        void PutIntoContentControl(List<LinkPart> linkParts);
    }
}
