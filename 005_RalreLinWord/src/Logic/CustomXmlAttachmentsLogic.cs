/*
 * Stores a document's attachment list and each attachment's payload as custom XML parts of the
 * active Word document. The list lives in one part reached through a CustomXmlWrapper under
 * VariableKeys.Attachments, while each payload added here gets its own part, whose id is kept in
 * the attachment's DataId. Add writes the payload part before appending to the list, Delete
 * rewrites the list before removing the payload part, and GetData reads a payload back by that id.
 * Each method takes the document from _application and disposes it when done.
 */
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class CustomXmlAttachmentsLogic : ICustomXmlAttachmentsLogic, IRalreLinLogic
    {
        private readonly IApplication _application;

        public CustomXmlAttachmentsLogic(IApplication application)
        {
            _application = application;
        }

        public List<Attachment> GetAttachments()
        {
            List<Attachment> attachments;
            using (var document = _application.Document)
            {
                // The wrapper fills attachments from the list part; the part object it returns is
                // not needed for a read.
                var wrapper = CreateAttachmentsWrapper(document);
                wrapper.GetPart(out attachments);
            }

            return attachments;
        }

        public AttachmentData GetData(string dataId)
        {
            using (var document = _application.Document)
            {
                var serializer = new XmlSerializer(typeof(AttachmentData));
                // dataId is the DataId that Add stored on an attachment; the part's XML is
                // deserialized straight into AttachmentData.
                var customXmlPart = document.CustomXMLParts.SelectByID(dataId);
                using (var reader = new StringReader(customXmlPart.XML))
                {
                    return serializer.Deserialize(reader) as AttachmentData;
                }
            }
        }

        public void Add(Attachment attachment, AttachmentData data)
        {
            if (attachment == null)
            {
                throw new ArgumentException("Attachment is null", nameof(attachment));
            }
            // Both the data object and its Data payload are required before anything is written to
            // the document.
            if (data == null || data.Data == null)
            {
                throw new ArgumentException("Data is null.", nameof(data));
            }

            using (var document = _application.Document)
            {
                using (var writer = new StringWriter())
                {
                    var serializer = new XmlSerializer(typeof(AttachmentData));
                    serializer.Serialize(writer, data);
                    // The payload part is created first so that its generated Id can be written
                    // into attachment.DataId before the attachment itself is serialized into the
                    // list part.
                    var dataPart = document.CustomXMLParts.Add(writer.ToString());
                    attachment.DataId = dataPart.Id;
                }

                var wrapper = CreateAttachmentsWrapper(document);

                List<Attachment> attachments;
                // The list is read, extended in memory and written back whole through
                // OverridePart, using the part returned by GetPart.
                var customXmlPart = wrapper.GetPart(out attachments);
                attachments.Add(attachment);
                wrapper.OverridePart(customXmlPart, attachments);
            }
        }

        public void Delete(string attachmentId)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
            {
                throw new ArgumentException("Attachment id is empty.", nameof(attachmentId));
            }

            using (var document = _application.Document)
            {
                var wrapper = CreateAttachmentsWrapper(document);
                List<Attachment> attachments;
                var customXmlPart = wrapper.GetPart(out attachments);
                // First throws if no attachment has this id; with duplicate ids only the first
                // match is removed.
                var attachment = attachments.First(a => a.Id == attachmentId);
                attachments.Remove(attachment);
                wrapper.OverridePart(customXmlPart, attachments);

                // The payload part is deleted only after the list no longer holds the entry, using
                // the DataId of the removed entry.
                document.CustomXMLParts.SelectByID(attachment.DataId).Delete();
            }
        }

        private CustomXmlWrapper<List<Attachment>> CreateAttachmentsWrapper(Document document)
        {
            return new CustomXmlWrapper<List<Attachment>>(document, VariableKeys.Attachments);
        }
    }
}
