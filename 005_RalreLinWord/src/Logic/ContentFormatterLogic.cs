/*
 * Turns markup into parsed document parts and writes their building blocks into a Word document
 * through a ContentBuilder. Before parsing, judgment content is loaded as XML, and a bold
 * statement header and thesis blocks are prepended to its body. Insertion at the selection keeps
 * its builder in a field that BuildContent falls back to. Insertion into a given document passes a
 * local builder through every recursive call. Tables, rows and cells are bracketed by begin and
 * end calls around their nested blocks.
 */
using RalreLin.Common.Links;
using RalreLin.Common.Logic.ContentFormatter;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Logic.ContentFormatter;
using RalreLin.Word.Properties;
using RalreLin.Word.Utils;
using NetOffice.WordApi;
using System.Collections.Generic;
using System.Xml;
using Table = RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks.Table;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class ContentFormatterLogic : SimpleContentFormatterLogic, IContentFormatterLogic
    {
        private readonly IApplication _application;
        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;
        /// <summary>
        /// Set only while InsertContentIntoDocument runs; BuildContent uses it when no builder is
        /// passed.
        /// </summary>
        private ContentBuilder _contentBuilder;

        public ContentFormatterLogic(IApplication application, IWordProcessingDocumentFactory wordProcessingDocumentFactory)
        {
            _application = application;
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;
        }

        [EnableUndo]
        public void InsertDocumentContent(string html)
        {
            var part = GetParsedDocument(html, null);
            InsertContentIntoDocument(part);
        }

        [EnableUndo]
        public void InsertJudgmentContent(string html, JudgmentHeader judgmentHeader, List<Thesis> thesises, Document document = null)
        {
            var xml = GetXmlFromHtml(html);
            // The header is prepended before the theses, so the theses end up above it in the
            // body.
            xml = AddStatementHeader(xml, html);
            // From here the markup is serialized XML, so the parser receives the rebuilt body
            // rather than the caller's original string.
            html = AddThesisesToJudgmentContent(xml, thesises);
            var part = GetParsedDocument(html, judgmentHeader);

            if (document != null)
                InsertContentIntoGivenDocument(part, document);
            else
                InsertContentIntoDocument(part);
        }

        private XmlDocument AddStatementHeader(XmlDocument xml, string html)
        {
            if (string.IsNullOrEmpty(html))
                return xml;

            // Matching on local-name finds body whether or not the markup uses the XHTML
            // namespace; the markup is expected to contain a body element.
            var root = xml.SelectSingleNode("//*[local-name()='body']");
            root.PrependChild(CreateBoldParagraphElement(xml, Resources.ContentFormatterLogic_Judgment_StatementHeader));

            return xml;
        }

        private XmlDocument GetXmlFromHtml(string html)
        {
            var xml = new XmlDocument();

            // Empty input becomes an empty body, so the header and thesis steps still have a body
            // to work on. Non-empty input must be well-formed XML, because LoadXml throws
            // otherwise.
            if (string.IsNullOrEmpty(html))
                html = "<html><body></body></html>";

            xml.LoadXml(html);
            return xml;
        }

        private string AddThesisesToJudgmentContent(XmlDocument xml, List<Thesis> thesises)
        {
            var root = xml.SelectSingleNode("//*[local-name()='body']");

            if (thesises == null)
                return xml.OuterXml;

            // Each thesis is prepended, so the list is walked in reverse to keep its order: for
            // theses A and B, B goes in first and A is then put above it. The second Reverse
            // restores the caller's list.
            thesises.Reverse();
            foreach (var thesis in thesises)
            {
                var thesisElement = xml.CreateElement("div");
                var classAttr = thesisElement.Attributes.Append(xml.CreateAttribute("class"));
                classAttr.Value = "j_thesis";

                var headerElement = CreateBoldParagraphElement(xml, thesis.Header);
                thesisElement.AppendChild(headerElement);

                var thesisXml = new XmlDocument();
                // Each thesis content must be a well-formed XML document with a body element; only
                // that body's children are copied, and ImportNode makes them belong to the target
                // document.
                thesisXml.LoadXml(thesis.Content);
                var body = thesisXml.SelectSingleNode("//*[local-name()='body']");

                foreach (var node in body.ChildNodes)
                {
                    thesisElement.AppendChild(xml.ImportNode((XmlNode)node, deep: true));
                }

                root.PrependChild(thesisElement);
            }
            thesises.Reverse();

            return xml.OuterXml;
        }

        private XmlElement CreateBoldParagraphElement(XmlDocument xml, string text)
        {
            var paragraphElement = xml.CreateElement("p", "http://www.w3.org/1999/xhtml");
            var boldElement = xml.CreateElement("b", "http://www.w3.org/1999/xhtml");
            // InnerXml parses the text as markup, so it may carry inline tags but must be a
            // well-formed fragment.
            boldElement.InnerXml = text;
            paragraphElement.AppendChild(boldElement);

            return paragraphElement;
        }

        [EnableUndo]
        public void InsertEditorialUnitContent(string html, string id)
        {
            var part = GetParsedDocument(html, null);
            // If the lookup yields null, nothing is inserted, since InsertContentIntoDocument
            // returns early on a null part.
            InsertContentIntoDocument(part.GetElementById(id));
        }

        [EnableUndo]
        private void InsertContentIntoDocument(IDocumentPart part)
        {
            if (part == null)
                return;

            using (var scope = new DisabledScreenUpdatingScope(_application))
            {
                using(var selection = _application.Selection)
                {
                    selection.LeaveContentControl();

                    using (var range = selection.Range)
                    {
                        // The builder is created while the range holds the new paragraph, and the
                        // range is emptied before building. RemoveFirstParagraph runs inside the
                        // using, before the builder is disposed.
                        range.InsertParagraph();
                        using(_contentBuilder = new ContentBuilder(_wordProcessingDocumentFactory, range))
                        {
                            range.Delete();
                            BuildContent(part.GetBuildingBlocks());
                            _contentBuilder.RemoveFirstParagraph();
                        }                    
                    }
                }
            }
        }
        /// <summary>
        /// Unlike insertion at the selection, this uses no screen-updating scope, does not call
        /// RemoveFirstParagraph and passes a local builder explicitly.
        /// </summary>
        private void InsertContentIntoGivenDocument(IDocumentPart part, Document document)
        {
            using (var range = document.Range())
            {
                range.InsertParagraph();
                using (var contentBuilder = new ContentBuilder(_wordProcessingDocumentFactory, range))
                {
                    range.Delete();
                    BuildContent(part.GetBuildingBlocks(), contentBuilder);
                }

            }
        }
        /// <summary>
        /// Recurses through nested blocks and always passes the builder on, so nested calls never
        /// fall back to the field. Blocks of other types are skipped.
        /// </summary>
        private void BuildContent(IEnumerable<BuildingBlock> buildingBlocks, ContentBuilder contentBuilder = null)
        {
            if (contentBuilder == null)
            {
                contentBuilder = _contentBuilder;
            }

            foreach (var buildingBlock in buildingBlocks)
            {
                if (buildingBlock is TextParagraph)
                {
                    var paragraph = buildingBlock as TextParagraph;                    
                    contentBuilder.AppendParagraph(paragraph);
                    contentBuilder.AppendRuns(paragraph.TextRuns);
                }
                if (buildingBlock is Table)
                {
                    var table = buildingBlock as Table;
                    contentBuilder.BeginTable();
                    BuildContent(table.GetInternalBuildingBlocks(), contentBuilder);
                    contentBuilder.EndTable();
                }
                if (buildingBlock is TableRow)
                {
                    var tableRow = buildingBlock as TableRow;
                    contentBuilder.BeginTableRow();
                    BuildContent(tableRow.GetInternalBuildingBlocks(), contentBuilder);
                    contentBuilder.EndTableRow();
                }
                if (buildingBlock is TableCell)
                {
                    var tableCell = buildingBlock as TableCell;
                    // Span and merge settings are handed over when the cell begins, before its
                    // contents are built.
                    contentBuilder.BeginTableCell(tableCell.ColumnSpan, tableCell.VerticalMerge, tableCell.FirstCellInMerge);
                    BuildContent(tableCell.GetInternalBuildingBlocks(), contentBuilder);
                    contentBuilder.EndTableCell();
                }
            }
        }
    }
}
