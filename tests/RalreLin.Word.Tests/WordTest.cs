using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Word.Enums;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Builds the container as Addin.OnConnection does for Common and Word (Common.IoC, Word.IoC
    /// and the Word application registered as itself), hands the stand-in Word to IApplication and
    /// connects the document events. Each test gets its own Word and container.
    /// </summary>
    public abstract class WordTest : IDisposable
    {
        protected readonly Application Word = new Application { Visible = true };
        protected readonly IContainer Container;
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "RalreLinWordTests", Guid.NewGuid().ToString("N"));

        protected WordTest()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Common.IoC>();
            builder.RegisterModule<IoC>();
            builder.RegisterInstance(Word).AsSelf().SingleInstance();
            Container = builder.Build();

            Container.Resolve<IApplication>().SetApplication(Word);
            Container.Resolve<IRalreLinDocument>().ConnectEvents();
            Directory.CreateDirectory(Folder);
        }

        protected T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// A new document holding the text ("\r" between paragraphs), with the cursor at its end.
        /// </summary>
        protected Document NewDocument(string text = "")
        {
            var document = Word.Documents.Add();
            document.Range(0, 0).Text = text;
            var end = document.Content.End - 1;
            document.Range(end, end).Select();
            return document;
        }

        /// <summary>
        /// The first occurrence of text in the document as a range (Word's Find).
        /// </summary>
        protected Range Find(Document document, string text)
        {
            var range = document.Content;
            range.Find.Execute(text, true, false, false, false, false, true, false, null, null, null);
            return range;
        }

        /// <summary>
        /// Puts the cursor before the first occurrence of text in the document.
        /// </summary>
        protected void PlaceCursorBefore(Document document, string text)
        {
            var start = Find(document, text).Start;
            document.Range(start, start).Select();
        }

        /// <summary>
        /// A document citing art. 5 and art. 7 of an act: the two units and the signature each in
        /// a link content control tagged as the link finder tags them, the links saved in the
        /// document and restored as on opening it.
        /// </summary>
        protected Document LinkedDocument()
        {
            var document = NewDocument("Zgodnie z art. 5 i art. 7 ustawy (Dz. U. z 2020 r. poz. 1740) strony mogą.");
            var signature = new LinkActSignature { Publisher = "Dz.U.", Year = "2020", Position = "1740" };
            AddLinkControl(document, "Dz. U. z 2020 r. poz. 1740", LinkPartType.Signature, signature.Id, 0);
            var links = new[] { "5", "7" }.Select((article, index) =>
            {
                AddLinkControl(document, "art. " + article, LinkPartType.EditorialUnit, signature.Id, index);
                return new DocumentLink
                {
                    Id = Guid.NewGuid(),
                    Index = index,
                    Signature = signature,
                    Unit = new LinkUnit { Artykul = article },
                    Nro = "16798613",
                    Url = "http://127.0.0.1:5080/lex/dokument/16798613",
                    Metadata = new LinkMetadata { Title = "Kodeks cywilny", Validity = ObjectValidityType.Valid }
                };
            }).ToList();

            var ralreLinDocument = Resolve<IRalreLinDocument>();
            ralreLinDocument.CurrentDocument.LoadLinks(links);
            Resolve<ILinksLogic>().SaveLinksToDocumentXml();
            ralreLinDocument.CurrentDocument.LoadLinks(new List<DocumentLink>());
            Resolve<ILinksLogic>().RestoreSavedLinks();
            return document;
        }

        protected ContentControl AddLinkControl(Document document, string text, LinkPartType type, Guid uid, int index)
        {
            var control = document.ContentControls.Add(WdContentControlType.wdContentControlRichText, Find(document, text));
            control.Tag = new TagData
            {
                Type = ContentControlType.Links,
                [TagDataKeys.LinkPartType] = type.GetDescription(),
                [TagDataKeys.Uid] = uid.ToString(),
                [TagDataKeys.Id] = index.ToString()
            }.ToString();
            return control;
        }

        /// <summary>
        /// Saves the document as a .docx file of the test's folder and returns its path.
        /// </summary>
        protected string Save(Document document, string name = "a.docx")
        {
            var path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.SaveAs2(path, WdSaveFormat.wdFormatXMLDocument);
            return path;
        }

        /// <summary>
        /// Saves the document, closes it and opens the file again.
        /// </summary>
        protected Document Reopen(Document document)
        {
            var path = Save(document);
            document.Close(WdSaveOptions.wdDoNotSaveChanges);
            return Word.Documents.Open(path);
        }

        protected string Text(Document document) => document.Content.Text;

        public void Dispose()
        {
            Container.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
