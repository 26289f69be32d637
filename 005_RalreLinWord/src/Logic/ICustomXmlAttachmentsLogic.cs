/*
 * Declares custom-XML attachment storage: list Attachment entries, fetch AttachmentData by id, add
 * an attachment with its data, and delete by id.
 */
using System.Collections.Generic;
using RalreLin.Word.Logic.Data;

namespace RalreLin.Word.Logic
{
    public interface ICustomXmlAttachmentsLogic : IRalreLinLogic
    {
        List<Attachment> GetAttachments();
        AttachmentData GetData(string dataId);

        void Add(Attachment attachment, AttachmentData data);
        void Delete(string attachmentId);
    }
}
