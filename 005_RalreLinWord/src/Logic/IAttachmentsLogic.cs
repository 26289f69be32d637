/*
 * Declares attachment operations: detecting and inserting attachments, taking the next hyperlink
 * number, and updating stored paths or converting them to absolute paths against a given base
 * path.
 */
using NetOffice.WordApi;

namespace RalreLin.Word.Logic
{
    public interface IAttachmentsLogic : IRalreLinLogic
    {
        bool DocumentContainsAttachments();
        int GetNextHyperlinkNumber();
        void InsertAttachment(int attachmentNumber, string attachmentTitle, string attachmentPath);
        void UpdateAttachmentsPaths();
        bool CanInsertAttachment();
        void ConvertAllToAbsolutePaths(Document document, string basePath);
    }
}
