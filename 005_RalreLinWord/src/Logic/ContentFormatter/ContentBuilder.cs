/*
 * Builds WordprocessingML content inside a document that the factory creates over a Word range.
 * Callers add paragraphs, text runs, line breaks and separator lines, and can nest tables through
 * paired Begin/End calls for table, row and cell. _activeElement is the container that receives
 * block content, and _currentParagraph receives runs and breaks, so a paragraph must be appended
 * before any run or break. A Begin/End call made out of order throws InvalidOperationException.
 * Disposing the builder disposes the wrapped document.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using Range = NetOffice.WordApi.Range;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;

namespace RalreLin.Word.Logic.ContentFormatter
{
    internal class ContentBuilder : IDisposable
    {
        /// <summary>
        /// Multiplied by the paragraph's indent level: an Indent of 2 gives Left="1134", about 2
        /// cm.
        /// </summary>
        private const int IndentUnit = 567; //in twieps
        private readonly WordProcessingDocumentWrapper _document;
        private readonly Body _body;
        /// <summary>
        /// Font sizes are in half-points, so "16" is 8 pt.
        /// </summary>
        private readonly StringValue _smallFontSize = "16";

        /// <summary>
        /// These track the innermost open table, row and cell; EndTable rebuilds them from the
        /// parent chain.
        /// </summary>
        private Table _currentTable;
        private TableRow _currentTableRow;
        private TableCell _currentTableCell;
        private Paragraph _currentParagraph;

        /// <summary>
        /// Starts as the body; it becomes a table, row or cell while those are open.
        /// </summary>
        private OpenXmlElement _activeElement;


        public ContentBuilder(IWordProcessingDocumentFactory factory, Range range)
        {
            _document = factory.CreateDocument(range, readOnly: false, trimRange: false);
            _body = _document.Content.Body;
            _activeElement = _body;
        }

        public void AppendParagraph(TextParagraph textParagraph)
        {
            // A separator leaves _currentParagraph unchanged, so later runs still go into the
            // previous paragraph.
            if (textParagraph.Separator)
            {
                AppendHorizontalLine();
            }
            else
            {
                var parNode = _activeElement.AppendChild(new Paragraph());
                var properties = new ParagraphProperties();
                // Center takes precedence when both Center and Justify are set.
                if (textParagraph.TextAttributes.Center)
                    properties.AppendChild(new Justification() { Val = JustificationValues.Center });
                else if (textParagraph.TextAttributes.Justify)
                    properties.AppendChild(new Justification() { Val = JustificationValues.Both });
                // Zero or negative indents add no Indentation element.
                if (textParagraph.Indent > 0)
                    properties.AppendChild(new Indentation()
                    {
                        Left = (IndentUnit * textParagraph.Indent).ToString()
                    });
                // The paragraph is still empty here, so the properties become its first child,
                // which the schema requires.
                parNode.AppendChild(properties);
                _currentParagraph = parNode;
            }
        }

        /// <summary>
        /// Requires an earlier AppendParagraph; otherwise _currentParagraph is null and the append
        /// throws. Null, empty or whitespace-only text adds nothing.
        /// </summary>
        public void AppendRun(string text, TextAttributes attributes)
        {
            var run = CreateRun(text, attributes);
            if (run != null)
                _currentParagraph.AppendChild(run);
        }

        public void AppendRuns(IEnumerable<TextRun> units)
        {
            foreach (var unit in units)
            {
                if (unit.LineBreak)
                    AppendLineBreak();
                else
                    AppendRun(unit.Text, unit.TextAttributes);
            }
        }

        /// <summary>
        /// Draws the line as an empty paragraph with a bottom border. Size is in eighths of a point
        /// (12 gives 1.5 pt), and Space is in points.
        /// </summary>
        public void AppendHorizontalLine()
        {
            var paragraph = new Paragraph();
            var paragraphProperties = new ParagraphProperties();
            var paragraphBorders = new ParagraphBorders();
            var bottomBorder = new BottomBorder()
            {
                Val = BorderValues.Single,
                Color = "auto",
                Size = 12u,
                Space = 1u
            };

            paragraphBorders.AppendChild(bottomBorder);
            paragraphProperties.AppendChild(paragraphBorders);
            paragraph.AppendChild(paragraphProperties);
            _activeElement.AppendChild(paragraph);
        }

        /// <summary>
        /// The table goes into the current container, either the body or an open cell, which is how
        /// tables nest. It gets 1.5 pt single borders on its outer edges and between all cells.
        /// </summary>
        public void BeginTable()
        {
            _currentTable = _activeElement.AppendChild(new Table());
            _activeElement = _currentTable;

            var borders = new TableBorders(new OpenXmlElement[]
            {
                new TopBorder
                {
                    Val = new EnumValue<BorderValues>(BorderValues.Single),
                    Size = 12u
                },
                new LeftBorder
                {
                    Val = new EnumValue<BorderValues>(BorderValues.Single),
                    Size = 12u
                },
                new BottomBorder
                {
                    Val = new EnumValue<BorderValues>(BorderValues.Single),
                    Size = 12u
                },
                new RightBorder
                {
                    Val = new EnumValue<BorderValues>(BorderValues.Single),
                    Size = 12u
                },
                new InsideHorizontalBorder
                {
                    Val = new EnumValue<BorderValues> (BorderValues.Single),
                    Size = 12u
                },
                new InsideVerticalBorder
                {
                    Val = new EnumValue<BorderValues> (BorderValues.Single),
                    Size = 12u
                }
            }
            );


            // The width goes before the borders, as the schema orders table properties.
            var tPr = new TableProperties(new TableWidth()
            {
                 Width ="0",
                 Type = TableWidthUnitValues.Pct
            }, borders);
            _currentTable.AppendChild(tPr);
        }

        public void EndTable()
        {
            // Also fails while a row is still open, because the row is then the active element.
            if (_activeElement != _currentTable)
                throw new InvalidOperationException("Missing BeginTable call.");

            // Returns to where the table was begun: the body, or the cell of an outer table, whose
            // row and table become current again.
            _activeElement = _currentTable.Parent;
            // At body level the cast yields null, so the cell, row and table all become null.
            _currentTableCell = _activeElement as TableCell;
            _currentTableRow = _currentTableCell?.Parent as TableRow;
            _currentTable = _currentTableRow?.Parent as Table;
        }

        public void BeginTableRow()
        {
            // A row can only be started directly inside the current table, not inside an open row
            // or cell.
            if (_activeElement != _currentTable)
                throw new InvalidOperationException("Missing BeginTable call.");

            _currentTableRow = _currentTable.AppendChild(new TableRow());
            _activeElement = _currentTableRow;
        }

        public void EndTableRow()
        {
            if (_activeElement != _currentTableRow)
                throw new InvalidOperationException("Missing BeginTableRow call.");

            _activeElement = _currentTable;
            _currentTableRow = null;
        }

        /// <summary>
        /// For a cell spanning three rows, pass (1, true, true) in the first row for Restart and
        /// (1, true, false) in the next two for Continue; verticalMarge false adds no merge
        /// element.
        /// </summary>
        public void BeginTableCell(int colspan, bool verticalMarge, bool firstInMerge)
        {
            if (_activeElement != _currentTableRow)
                throw new InvalidOperationException("Missing BeginTableRow call.");

            _currentTableCell = _currentTableRow.AppendChild(new TableCell());

            // Cell properties must come first in the cell, so they are added before any content.
            var tcPr = _currentTableCell.AppendChild(new TableCellProperties(new TableCellWidth { Type = TableWidthUnitValues.Pct, Width = "0" }));

            // A colspan of 0 or 1 adds no GridSpan.
            if (colspan > 1)
                tcPr.AppendChild(new GridSpan { Val = colspan });


            if (verticalMarge && !firstInMerge)
                tcPr.AppendChild(new VerticalMerge { Val = MergedCellValues.Continue });
            else if (verticalMarge & firstInMerge)
                tcPr.AppendChild(new VerticalMerge { Val = MergedCellValues.Restart });




            // Paragraphs and nested tables now go into this cell until EndTableCell is called.
            _activeElement = _currentTableCell;
        }

        internal void RemoveFirstParagraph()
        {
            // Removes whatever element comes first in the body, not only a paragraph; it throws if
            // the body is empty.
            _body.FirstChild.Remove();
        }

        public void EndTableCell()
        {
            // Fails if a nested table inside the cell is still open.
            if (_activeElement != _currentTableCell)
                throw new InvalidOperationException("Missing BeginTableCell call.");

            _activeElement = _currentTableRow;
            _currentTableCell = null;
        }

        public void AppendLineBreak()
        {
            // Each break is a separate run, so it also needs an existing current paragraph.
            _currentParagraph.AppendChild(new Run(new Break()));
        }

        public void Dispose()
        {
            _document.Dispose();
        }

        private Run CreateRun(string text, TextAttributes attributes)
        {
            // Returning null lets AppendRun skip the text, so runs that hold only spaces are
            // dropped.
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var run = new Run();
            var runProperties = new RunProperties();
            // Run properties are added before the text because the schema puts them first in a
            // run.
            run.AppendChild(runProperties);
            if (attributes.Bold)
                runProperties.AppendChild(new Bold());
            if (attributes.Superscript)
                runProperties.AppendChild(new VerticalTextAlignment() { Val = VerticalPositionValues.Superscript });
            if (attributes.SmallFont)
                runProperties.AppendChild(new FontSize() { Val = _smallFontSize });
            // Preserve keeps leading and trailing spaces, which XML whitespace handling would
            // otherwise remove.
            run.AppendChild(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
            return run;
        }
    }
}
