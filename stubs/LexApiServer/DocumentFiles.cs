// Stand-in for the Lex legal database's API: the docx and pdf files of a document version
// (GET /api/documents/{nro}/docx|pdf?version=...). Both are made from the version's XHTML
// content, one paragraph a block (an element with a class, or a p) with its own text: a plain
// WordprocessingML package, and a PDF of Helvetica text lines (letters without their diacritics).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace LexApiServer
{
    /// <summary>
    /// Docx and Pdf both take their text from Paragraphs, which parses the content as XML and reads
    /// the blocks under its first body element, or under the root when there is no body. Docx
    /// writes three entries into an in-memory zip. Pdf wraps each paragraph into lines, cuts the
    /// lines into pages of 50, and writes numbered objects while recording each one's offset, then
    /// the cross-reference table and a trailer that points at catalog object 1. Offsets and Length
    /// count characters, which match bytes only because Latin leaves ASCII alone. Content with no
    /// paragraphs still yields one empty page.
    /// </summary>
    internal static class DocumentFiles
    {
        private const int LinesPerPage = 50;
        private const int CharactersPerLine = 90;

        public static byte[] Docx(string content)
        {
            var body = string.Concat(Paragraphs(content).Select(p =>
                $"<w:p><w:r><w:t xml:space=\"preserve\">{SecurityElement.Escape(p)}</w:t></w:r></w:p>"));

            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    Add(zip, "[Content_Types].xml",
                        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                        "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                        "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                        "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                    Add(zip, "_rels/.rels",
                        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                        "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                    Add(zip, "word/document.xml",
                        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" +
                        body + "</w:body></w:document>");
                }

                return stream.ToArray();
            }
        }

        public static byte[] Pdf(string content)
        {
            var lines = Paragraphs(content).SelectMany(Wrap).Select(Latin).ToList();
            var pages = Enumerable.Range(0, (lines.Count + LinesPerPage - 1) / LinesPerPage)
                .Select(i => lines.Skip(i * LinesPerPage).Take(LinesPerPage).ToList()).DefaultIfEmpty(new List<string>()).ToList();

            // Objects: 1 catalog, 2 pages, 3 font, then a page and its content stream for each page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((p, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };

            for (var i = 0; i < pages.Count; i++)
            {
                var text = "BT /F1 11 Tf 14 TL 50 800 Td " + string.Concat(pages[i].Select(l => "(" + Escape(l) + ") Tj T* ")) + "ET";
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");

            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// The text of each block of the content: the text outside its nested blocks, spaces
        /// collapsed; empty ones left out.
        /// </summary>
        private static IEnumerable<string> Paragraphs(string content)
        {
            var body = XDocument.Parse(content).Root;
            body = body.Descendants().FirstOrDefault(e => e.Name.LocalName == "body") ?? body;

            return body.Descendants().Where(IsBlock)
                .Select(block => string.Join(" ", block.Nodes().Where(n => !(n is XElement e && IsBlock(e)))
                    .Select(n => n is XElement e ? e.Value : (n as XText)?.Value)))
                .Select(text => Regex.Replace(text, @"\s+", " ").Trim())
                .Where(text => text.Length > 0);
        }

        private static bool IsBlock(XElement element)
        {
            return element.Name.LocalName == "p" || element.Attribute("class") != null;
        }

        private static IEnumerable<string> Wrap(string paragraph)
        {
            var line = new StringBuilder();
            foreach (var word in paragraph.Split(' '))
            {
                if (line.Length > 0 && line.Length + word.Length >= CharactersPerLine)
                {
                    yield return line.ToString();
                    line.Clear();
                }

                line.Append(line.Length > 0 ? " " : string.Empty).Append(word);
            }

            yield return line.ToString();
        }

        /// <summary>
        /// The text in the letters Helvetica's plain encoding has: "Łódź" becomes "Lodz".
        /// </summary>
        private static string Latin(string text)
        {
            var decomposed = text.Replace('ł', 'l').Replace('Ł', 'L').Replace('§', 'S').Normalize(NormalizationForm.FormD);
            return new string(decomposed.Where(c => c < 128).ToArray());
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }

        private static void Add(ZipArchive zip, string name, string xml)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(xml);
            }
        }
    }
}
