/*
 * Declares basic editing calls on the document. They read the selected text and insert plain text,
 * new lines or HTML into the body or footnotes. Other calls build judgment content from a
 * JudgmentHeader and a list of Thesis objects, create a new document from text, and convert
 * unsupported documents to docx. CanInsertText is a separate bool check available before
 * InsertText.
 */
using System.Collections.Generic;
using RalreLin.Common.Logic.SendDocumentByEmail;
using RalreLin.Common.Links;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic
{
    public interface IBasicLogic : IRalreLinLogic
    {
        string GetSelectionText();
        void InsertTextIntoFootnote(string text);
        void InsertHtmlIntoFootnote(string html);
        void InsertEditorialUnitHtmlIntoFootnote(string html, DocumentLink link);
        bool CanInsertText();
        void InsertText(string text);
        void InsertNewLine();
        void InsertFullHtml(string html);
        void InsertFullHtml(string html, JudgmentHeader judgmentHeader, List<Thesis> thesises);
        string CreateTmpJudgmentFile(string judgmentContent, JudgmentHeader judgmentHeader,
            List<Thesis> thesises, ConvertFileType fileType);
        void InsertEditorialUnitHtml(string html, DocumentLink link);
        void InsertHtmlParagraphs(string html);
        void CreateNewDocumentWithText(string text);
        void ConvertNotSupportedDocumentToDocx();
    }
}
