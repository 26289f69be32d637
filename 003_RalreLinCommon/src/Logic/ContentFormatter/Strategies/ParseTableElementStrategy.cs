/*
 * Converts an XHTML table into a Table of TableRow parts holding TableCell parts in three passes:
 * size a grid from the table's own rows, fill it by parsing each cell and placing it at the first
 * free slot of its row while reserving rowspan slots below, then read the grid row by row. Rows
 * are matched to their nearest table ancestor, so a table nested in a cell is left to the cell's
 * own parsing. Later rows of a rowspan get fresh placeholder cells marked VerticalMerge, and slots
 * covered by a colspan stay empty.
 */
using System.Linq;
using System.Xml.Linq;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;
using RalreLin.Common.Logic.ContentFormatter.Document.Parts;
using RalreLin.Common.Logic.ContentFormatter.Extensions;

namespace RalreLin.Common.Logic.ContentFormatter.Strategies
{
    public class ParseTableElementStrategy : ParseStrategyBase
    {
        public override void ParseElement(XElement element, IDocumentPart parentPart)
        {
            var table = new Table();

            // The matrix is [column slot, row]: a table of 3 rows covering at most 4 columns per row
            // gives TableCell[4, 3].
            var cells = PrepareCellsMatrix(element);

            // Has to follow PrepareCellsMatrix, since placement writes into the grid it sized.
            ParseTable(element, cells);

            // Runs after every row is placed, because rowspan placeholders are written into later
            // rows ahead of time.
            BuildTableStructure(table, cells);

            parentPart.AddPart(table);
        }

        /// <summary>
        /// "columnCount" counts the most columns any tr covers (a cell covers its colspan) and
        /// "rowCount" counts the tr elements of this table, not those of a table nested in a cell,
        /// matching the [slot, row] layout.
        /// </summary>
        private TableCell[,] PrepareCellsMatrix(XElement element)
        {
            var columnCount = 0;
            var rowCount = 0;
            // First() on Ancestors gives the nearest enclosing table, so rows of nested tables are
            // excluded.
            foreach (var rowElement in element.Descendants("{http://www.w3.org/1999/xhtml}tr").Where(r => r.Ancestors("{http://www.w3.org/1999/xhtml}table").First() == element))
            {
                // Max(1, …) counts a cell without colspan as one slot, e.g. td colspan="3" plus a
                // plain td gives 4 slots.
                var currentTdCount = rowElement.Elements().Sum(cell => System.Math.Max(1, cell.GetIntAttribute("colspan")));
                if (currentTdCount > columnCount)
                {
                    columnCount = currentTdCount;
                }

                rowCount += 1;
            }

            return new TableCell[columnCount, rowCount];
        }

        private void BuildTableStructure(Table table, TableCell[,] cells)
        {
            for (var row = 0; row < cells.GetLength(1); row++)
            {
                var tableRow = new TableRow();

                for (var col = 0; col < cells.GetLength(0); col++)
                {
                    // Empty slots are those covered by a colspan and are skipped, so each cell
                    // appears once in its row.
                    if (cells[col, row] != null)
                    {
                        tableRow.AddPart(cells[col, row]);
                    }
                }

                table.AddPart(tableRow);
            }
        }

        private void ParseTable(XElement element, TableCell[,] cells)
        {
            var rowNumber = 0;
            foreach (var rowElement in element.Descendants("{http://www.w3.org/1999/xhtml}tr").Where(r => r.Ancestors("{http://www.w3.org/1999/xhtml}table").First() == element))
            {
                ParseRow(rowElement, cells, rowNumber);
                rowNumber++;
            }
        }

        private void ParseRow(XElement rowElement, TableCell[,] cells, int rowNumber)
        {
            var cellElements = rowElement.Elements().ToArray();
            foreach (var cellElement in cellElements)
            {
                ParseCell(cellElement, cells, rowNumber);
            }
        }

        private void ParseCell(XElement cellElement, TableCell[,] cells, int rowNumber)
        {
            // Both are 0 when absent; the span checks below only act on values above 1.
            var colspan = cellElement.GetIntAttribute("colspan");
            var rowspan = cellElement.GetIntAttribute("rowspan");

            var cell = new TableCell { ColumnSpan = colspan };

            foreach (var element in cellElement.Elements())
            {
                // Each child element goes through the general dispatch with the cell as parent, so
                // nested tables and paragraphs become parts of the cell.
                base.ParseElement(element, cell);
            }

            // A cell whose children produce no blocks, such as an empty td, gets a blank paragraph
            // so it always has some content.
            if (!cell.GetInternalBuildingBlocks().Any())
            {
                cell.AddPart(new TextParagraph(false));
            }

            AllocateCell(cells, cell, colspan, rowspan, rowNumber);
        }

        /// <summary>
        /// Places the cell at the first free slot of its row, jumping over slots covered by earlier
        /// colspans. For example, if row 0 holds A with rowspan=2 at slot 0, a placeholder fills
        /// slot 0 of row 1, so that row's first cell B lands at slot 1.
        /// </summary>
        private void AllocateCell(TableCell[,] cells, TableCell cell, int colspan, int rowspan, int rowNumber)
        {
            for (var col = 0; col < cells.GetLength(0); col++)
            {
                if (cells[col, rowNumber] == null)
                {
                    cells[col, rowNumber] = cell;
                    if (rowspan > 1)
                    {
                        // Only the top cell is marked FirstCellInMerge; the placeholders below get
                        // VerticalMerge alone.
                        cell.FirstCellInMerge = true;
                        cell.VerticalMerge = true;
                        AllocateMergedRows(cells, rowspan - 1, rowNumber + 1, col, colspan);
                    }

                    return;
                }

                if (cells[col, rowNumber].ColumnSpan > 1)
                {
                    // Together with the loop's own increment this moves past the covered slots,
                    // e.g. a colspan=3 cell at slot 0 makes the next check start at slot 3.
                    col += cells[col, rowNumber].ColumnSpan - 1;
                }
            }
        }

        /// <summary>
        /// Writes count placeholders straight down from startRow in the same column and with the
        /// same span, e.g. rowspan=3 at row 1, column 2 fills [2,2] and [2,3]; each holds an empty
        /// default paragraph.
        /// </summary>
        private void AllocateMergedRows(TableCell[,] cells, int count, int startRow, int column, int columnSpan)
        {
            var i = 0;
            while (i < count)
            {
                var cell = new TableCell { VerticalMerge = true, ColumnSpan = columnSpan };
                cell.AddPart(new TextParagraph(TextAttributes.Default));
                cells[column, startRow + i] = cell;
                i++;
            }
        }
    }
}
