/*
 * Searches a NetOffice Range for LinkPart items, flagging whether it is the selection, and exposes
 * the results and progress text.
 */
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using RalreLin.Word.Logic.Data;

namespace RalreLin.Word.Logic.Links
{
    public interface ISignaturesFinder : IRalreLinSublogic
    {
        List<LinkPart> LinksParts { get; }
        void Find(Range range, bool isSelectionRange = false);
        event Action<string> ProgressInfoChanged;
    }
}
