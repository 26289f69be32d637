/*
 * Reads the template content controls from the active document through an Open XML wrapper and
 * returns one entry per tag, with its text and its location (body, header or footer). It later
 * replaces every control with a given tag by a plain text run that keeps the control's last run
 * formatting. Replacement works one Word range at a time: the body, then each section header or
 * footer that contains content controls, each wrapped separately. It also opens an embedded .docx
 * template, converts it to flat OPC XML and inserts it into a new Word document.
 */
namespace RalreLin.Word.Logic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    using NetOffice.WordApi;

    using RalreLin.Common.Exceptions;
    using RalreLin.Word.Enums;
    using RalreLin.Word.Extensions;
    using RalreLin.Word.Interceptors;
    using RalreLin.Word.Logic.Data;
    using RalreLin.Word.Templates;
    using RalreLin.Word.Utils;

    using ContentControl = RalreLin.Word.Logic.Data.ContentControl;
    using ContentControls = RalreLin.Word.Utils.ContentControls;

    [UndoClear]
    public class TemplateLogic : ITemplateLogic, IRalreLinLogic
    {
        private const ContentControlType Type = ContentControlType.Template;
        private const string TemplatesPath = "RalreLin.Word.Templates.";
        private const string TemplatesExtension = ".docx";

        private readonly IApplication _application;
        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;

        public TemplateLogic(IApplication application, IWordProcessingDocumentFactory wordProcessingDocumentFactory)
        {
            _application = application;
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;
        }

        public List<ContentControl> GetTemplateContentControls()
        {
            var contentControls = new List<ContentControl>();

            using Document document = _application.Document;
            using WordProcessingDocumentWrapper documentWrapper = _wordProcessingDocumentFactory.CreateDocument(document, false);

            var controls = new ContentControls();

            IEnumerable<DocumentFormat.OpenXml.Wordprocessing.SdtElement> controlsInDocument = controls.GetContentControlsFromDocument(documentWrapper, ContentControlType.Template);

            foreach (DocumentFormat.OpenXml.Wordprocessing.SdtElement control in controlsInDocument)
            {
                var tagName = controls.GetTagName(control, ContentControlType.Template);

                // Only the first control for each tag is kept. Later controls with the same tag
                // are filled from that entry when ReplaceContentControls runs.
                if (contentControls.Any(x => x.TagName == tagName))
                {
                    continue;
                }

                string text = controls.GetInnerText(control).Trim();

                // Text wrapped in angle brackets is treated as a placeholder prompt and cleared.
                // For example, "<Client>" becomes an empty string.
                if (text.StartsWith("<") && text.EndsWith(">"))
                {
                    text = string.Empty;
                }

                contentControls.Add(new ContentControl
                {
                    Text = text,
                    TagName = tagName,
                    Location = controls.GetContentControlLocation(control)
                });
            }

            return contentControls;
        }

        public void ReplaceContentControls(List<ContentControl> contentControls)
        {
            using Document document = _application.Document;
            // Headers and footers are handled before the body. Each call receives only the entries
            // for its own location.
            if (contentControls.Any(x => x.Location != DocumentPartType.Body))
            {
                ReplaceContentControlsFromHeaderAndFooter(document, contentControls);
            }

            if (contentControls.Any(x => x.Location == DocumentPartType.Body))
            {
                ReplaceContentControls(document.Content, contentControls.Where(x => x.Location == DocumentPartType.Body).ToList());
            }
        }

        public void LoadDocumentFile(RalreLin.Word.Templates.TemplateType templateType)
        {
            // Templates are looked up among the resources embedded in this executing assembly.
            Assembly assembly = Assembly.GetExecutingAssembly();

            string templateTypeString = templateType.ToString();
            // For example, a template type named X resolves to the resource
            // "RalreLin.Word.Templates.X.docx". If no such resource is embedded, the stream is
            // null and no document is created.
            string templatePath = $"{TemplatesPath}{templateTypeString}{TemplatesExtension}";

            using Stream stream = assembly.GetManifestResourceStream(templatePath);
            if (stream != null)
            {
                using Documents documents = _application.Word.Documents;

                using var wordprocessingDocument =
                    DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(stream, false);
 
                // The package is flattened into a single flat OPC XML document, the form that
                // InsertXML takes as a string.
                XDocument xDocument = wordprocessingDocument.ToFlatOpcDocument();
                
                Document newDoc = documents.Add();
                InsertOpenXml(newDoc, xDocument);
            }
        }

        private void InsertOpenXml(Document document, XDocument xDocument)
        {
            // Inserting over the full document range puts the template content into the new, empty
            // document.
            document.Range().InsertXML(xDocument.ToString());
        }

        private void ReplaceContentControlsFromHeaderAndFooter(Document document, List<ContentControl> contentControls)
        {
            // Within each section, only header or footer objects whose range already holds content
            // controls are rewritten. This is skipped when no entry has that location.
            foreach (Section section in document.Sections)
            {
                if (contentControls.Any(x => x.Location == DocumentPartType.Header))
                {
                    foreach (HeaderFooter header in section.Headers.Where(header => header.Range.ContentControls.Any()))
                    {
                        ReplaceContentControls(header.Range, contentControls.Where(x => x.Location == DocumentPartType.Header).ToList());
                    }
                }

                if (contentControls.Any(x => x.Location == DocumentPartType.Footer))
                {
                    foreach (HeaderFooter footer in section.Footers.Where(footer => footer.Range.ContentControls.Any()))
                    {
                        ReplaceContentControls(footer.Range, contentControls.Where(x => x.Location == DocumentPartType.Footer).ToList());
                    }
                }
            }
        }

        private void ReplaceContentControls(Range range, IEnumerable<ContentControl> contentControls)
        {
            using WordProcessingDocumentWrapper document = _wordProcessingDocumentFactory.CreateDocument(range, false, false);

            var controls = new ContentControls();

            foreach (ContentControl currentControl in contentControls)
            {
                // The query is re-run for each tag on the current state of the wrapper, after
                // earlier tags' controls have been removed. Every control carrying the tag gets
                // the same text.
                var controlsInDocument = controls.GetContentControlsFromBody(document, ContentControlType.Template)
                    .Where(x => controls.GetTagName(x, ContentControlType.Template) == currentControl.TagName);

                // The matches are copied to an array first, so removing them does not disturb the
                // lazy query.
                var matchingControls = controlsInDocument.ToArray();
                for (int i = 0; i < matchingControls.Count(); i++)
                {
                    InsertTextAfterContentControl(matchingControls[i], currentControl.Text);
                    matchingControls[i].Remove();
                }
            }
        }

        private void InsertTextAfterContentControl(DocumentFormat.OpenXml.Wordprocessing.SdtElement control, string text)
        {
            DocumentFormat.OpenXml.OpenXmlElement parent = control.Parent;

            DocumentFormat.OpenXml.Wordprocessing.Run run;
            // A control inside a paragraph gets a sibling run after it. A block-level control gets
            // a new paragraph after it that holds the run.
            if (parent is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
            {
                run = parent.InsertAfter(new DocumentFormat.OpenXml.Wordprocessing.Run(), control);
            }
            else
            {
                DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph =
                    parent.InsertAfter(new DocumentFormat.OpenXml.Wordprocessing.Paragraph(), control);
                run = paragraph.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Run());
            }

            // Formatting is added before the text because Open XML expects run properties to be
            // the run's first child.
            SetContentControlStyle(run, control);
            run.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Text(text));
        }

        private void SetContentControlStyle(DocumentFormat.OpenXml.Wordprocessing.Run run,
            DocumentFormat.OpenXml.Wordprocessing.SdtElement control)
        {
            // The last run properties inside the control are deep-cloned, so the copy survives the
            // control's removal. If there are none, the run has no formatting.
            var style = control.Descendants<DocumentFormat.OpenXml.Wordprocessing.RunProperties>().LastOrDefault();

            if (style != null)
            {
                style = (DocumentFormat.OpenXml.Wordprocessing.RunProperties)style.CloneNode(true);
                run.AppendChild(style);
            }
        }
    }
}
