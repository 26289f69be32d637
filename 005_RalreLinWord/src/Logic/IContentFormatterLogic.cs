/*
 * Re-declares three ISimpleContentFormatterLogic methods with new, so calls made through this
 * interface bind to these signatures. The judgment overload adds an optional NetOffice Document
 * that defaults to null.
 */
using RalreLin.Common.Logic.ContentFormatter;
using RalreLin.Common.Links;
using NetOffice.WordApi;
using System.Collections.Generic;

namespace RalreLin.Word.Logic
{
    public interface IContentFormatterLogic : IRalreLinLogic, ISimpleContentFormatterLogic
    {
        new void InsertDocumentContent(string html);
        new void InsertJudgmentContent(string html, JudgmentHeader judgmentHeader, List<Thesis> thesises, Document document = null);
        new void InsertEditorialUnitContent(string html, string id);
    }
}
