/*
 * Gets and sets a nullable document date, also as text, plus a non-nullable link-changes update
 * date.
 */
using System;


namespace RalreLin.Word.Logic
{
    public interface IDateLogic : IRalreLinLogic
    {
        string GetDocumentDateAsText();
        DateTime? GetDocumentDate();

        void SetDocumentDate(DateTime? date);
        DateTime GetLinkChangesUpdateDate();
        void SetLinkChangesUpdateDate(DateTime date);
    }
}
