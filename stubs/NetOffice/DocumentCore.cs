// Stand-in for Word and the NetOffice wrappers (not served here): one open document. Its content
// is a WordprocessingML package in memory (DocumentFormat.OpenXml); saving writes that package to
// the file as a .docx, whatever the file's extension (the stand-in keeps no other file format);
// saving as PDF writes the text as a plain PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    internal sealed class DocumentCore
    {
        private readonly Dictionary<object, Story> _stories = new Dictionary<object, Story>(ReferenceComparer.Instance);
        private string _newName;

        public Document_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;
        public Document_ContentControlOnEnterEventHandler ContentControlOnEnter;

        private DocumentCore(ApplicationCore application, MemoryStream stream, WordprocessingDocument package)
        {
            Application = application;
            Stream = stream;
            Package = package;
            if (MainPart.Document == null)
            {
                MainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document();
            }

            if (MainPart.Document.Body == null)
            {
                MainPart.Document.AppendChild(new Body(new W.Paragraph()));
            }

            if (!MainPart.Document.Body.Elements<W.Paragraph>().Any())
            {
                MainPart.Document.Body.PrependChild(new W.Paragraph());
            }

            Main = new Story(this, MainPart, MainPart.Document.Body, WdStoryType.wdMainTextStory);
            _stories[Main.Root] = Main;
            TrackRevisions = Settings?.GetFirstChild<TrackRevisions>() != null;
        }

        public ApplicationCore Application { get; }
        public MemoryStream Stream { get; }
        public WordprocessingDocument Package { get; }
        public MainDocumentPart MainPart => Package.MainDocumentPart;
        public Story Main { get; }
        public WindowCore Window { get; set; }
        public string FullPath { get; private set; }
        public bool Saved { get; set; } = true;
        public bool ReadOnly { get; private set; }
        public bool TrackRevisions { get; set; }
        public bool Closed { get; private set; }

        public string Name => FullPath == null ? _newName : Path.GetFileName(FullPath);
        public string FullName => FullPath ?? _newName;
        public string DirectoryPath => FullPath == null ? string.Empty : Path.GetDirectoryName(FullPath);

        public Settings Settings => MainPart.DocumentSettingsPart?.Settings;

        public void MarkChanged()
        {
            Saved = false;
        }

        #region Creating, loading, saving

        public static DocumentCore CreateBlank(ApplicationCore application)
        {
            var stream = new MemoryStream();
            var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document, true);
            var main = package.AddMainDocumentPart();
            main.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(
                new Body(
                    new W.Paragraph(),
                    new SectionProperties(
                        new PageSize { Width = 11906U, Height = 16838U },
                        new PageMargin { Top = 1417, Right = 1417U, Bottom = 1417, Left = 1417U, Header = 708U, Footer = 708U, Gutter = 0U })));
            // A blank document here gets only these two styles, an empty settings part and the
            // fixed page size and margins above. Word instead builds a new document from its
            // Normal template, with that template's full set of styles and settings.
            var styles = main.AddNewPart<StyleDefinitionsPart>();
            styles.Styles = new Styles(
                new Style(new StyleName { Val = "Normal" }, new PrimaryStyle()) { Type = StyleValues.Paragraph, StyleId = "Normal", Default = true },
                new Style(new StyleName { Val = "Default W.Paragraph Font" }, new UIPriority { Val = 1 }, new SemiHidden(), new UnhideWhenUsed())
                { Type = StyleValues.Character, StyleId = "DefaultParagraphFont", Default = true });
            var settings = main.AddNewPart<DocumentSettingsPart>();
            settings.Settings = new Settings();
            return new DocumentCore(application, stream, package) { _newName = application.NextDocumentName() };
        }

        public static DocumentCore Load(ApplicationCore application, string path)
        {
            var document = Read(application, path);
            document.FullPath = path;
            document.ReadOnly = (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
            document.Saved = true;
            return document;
        }

        private static DocumentCore Read(ApplicationCore application, string path)
        {
            if (!File.Exists(path))
            {
                throw new COMException("Sorry, we couldn't find your file. (" + path + ")", unchecked((int)0x800A1436));
            }

            var bytes = File.ReadAllBytes(path);
            var stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            try
            {
                return new DocumentCore(application, stream, WordprocessingDocument.Open(stream, true));
            }
            catch (Exception e) when (!(e is COMException))
            {
                throw new COMException("Word experienced an error trying to open the file. (" + path + ")", unchecked((int)0x800A175D));
            }
        }

        /// <summary>
        /// Saves as the user does: DocumentBeforeSave first (which may cancel), then the package is
        /// written to the file. A document never saved has no file: the stand-in has no Save As
        /// dialog, so Save of such a document fails after the event; SaveAs2 names the file.
        /// Saving as PDF writes a copy (the document keeps its own file), as Word does.
        /// </summary>
        public void Save(string path, int? format)
        {
            bool saveAsUi = path == null && FullPath == null;
            bool cancel = false;
            var document = new Document(this);
            // Word shows its Save As dialog when a DocumentBeforeSave handler leaves SaveAsUI
            // true. This stub never reads saveAsUi back after the event, so a handler that sets or
            // clears it changes nothing.
            ApplicationCore.Raise(Application.DocumentBeforeSave, h => ((Application_DocumentBeforeSaveEventHandler)h)(document, ref saveAsUi, ref cancel));
            if (cancel)
            {
                return;
            }

            if (format == (int)WdSaveFormat.wdFormatPDF)
            {
                PlainPdf.Write(Path.GetFullPath(path ?? Path.ChangeExtension(FullName, ".pdf")), Main.Text(0, Main.Length).Split('\r'));
                return;
            }

            path = path ?? FullPath;
            if (path == null)
            {
                throw new COMException("The stand-in Word has no Save As dialog: call SaveAs2 with a file name.", unchecked((int)0x800A1066));
            }

            if (ReadOnly && string.Equals(path, FullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("This file is read-only.", unchecked((int)0x800A1066));
            }

            path = Path.GetFullPath(path);
            WriteTo(path);
            FullPath = path;
            ReadOnly = false;
            Saved = true;
        }

        private void WriteTo(string path)
        {
            Package.Save();
            using (var file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            using (Package.Clone(file))
            {
            }
        }

        public string FlatOpc()
        {
            Package.Save();
            return Package.ToFlatOpcString();
        }

        /// <summary>Closes as the user does: DocumentBeforeClose (which may cancel), then the document leaves.</summary>
        public bool CloseDocument(bool save)
        {
            bool cancel = false;
            var document = new Document(this);
            ApplicationCore.Raise(Application.DocumentBeforeClose, h => ((Application_DocumentBeforeCloseEventHandler)h)(document, ref cancel));
            if (cancel)
            {
                return false;
            }

            if (save && !Saved)
            {
                Save(null, null);
            }

            Closed = true;
            Application.Closed(this);
            Package.Dispose();
            Stream.Dispose();
            return true;
        }

        #endregion

        #region Stories

        public Story StoryOf(OpenXmlPart part, OpenXmlElement root, WdStoryType type)
        {
            if (!_stories.TryGetValue(root, out var story))
            {
                story = new Story(this, part, root, type);
                _stories[root] = story;
            }

            return story;
        }

        #endregion

        #region Content controls, footnotes, settings

        public void OnContentControlBeforeDelete(SdtElement sdt, Story story)
        {
            var control = new ContentControl(sdt, story);
            // The InUndoRedo argument is always false here. Word passes true when the content
            // control is deleted by undo or redo.
            ApplicationCore.Raise(ContentControlBeforeDelete, h => ((Document_ContentControlBeforeDeleteEventHandler)h)(control, false));
        }

        public void RemoveFootnotes(IEnumerable<string> ids)
        {
            var footnotes = MainPart.FootnotesPart?.Footnotes;
            if (footnotes == null)
            {
                return;
            }

            var gone = new HashSet<string>(ids.Where(i => i != null));
            foreach (var footnote in footnotes.Elements<W.Footnote>().Where(f => gone.Contains(f.Id?.Value.ToString())).ToList())
            {
                footnote.Remove();
            }
        }

        public Settings RequireSettings()
        {
            var part = MainPart.DocumentSettingsPart ?? MainPart.AddNewPart<DocumentSettingsPart>();
            if (part.Settings == null)
            {
                part.Settings = new Settings();
            }

            return part.Settings;
        }

        public WdProtectionType ProtectionType
        {
            get
            {
                var protection = Settings?.GetFirstChild<DocumentProtection>();
                if (protection?.Enforcement == null || !protection.Enforcement.Value || protection.Edit == null)
                {
                    return WdProtectionType.wdNoProtection;
                }

                switch (protection.Edit.Value)
                {
                    case DocumentProtectionValues.ReadOnly: return WdProtectionType.wdAllowOnlyReading;
                    case DocumentProtectionValues.Comments: return WdProtectionType.wdAllowOnlyComments;
                    case DocumentProtectionValues.TrackedChanges: return WdProtectionType.wdAllowOnlyRevisions;
                    case DocumentProtectionValues.Forms: return WdProtectionType.wdAllowOnlyFormFields;
                    default: return WdProtectionType.wdNoProtection;
                }
            }
        }

        /// <summary>Adds a style the stand-in's own formatting names, when the document lacks it.</summary>
        public void EnsureStyle(string styleId, StyleValues type, Func<Style> create)
        {
            var part = MainPart.StyleDefinitionsPart ?? MainPart.AddNewPart<StyleDefinitionsPart>();
            if (part.Styles == null)
            {
                part.Styles = new Styles();
            }

            if (!part.Styles.Elements<Style>().Any(s => s.StyleId?.Value == styleId))
            {
                var style = create();
                style.Type = type;
                style.StyleId = styleId;
                part.Styles.AppendChild(style);
            }
        }

        #endregion
    }
}
