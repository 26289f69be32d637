// Stand-in for Word and the NetOffice wrappers (not served here): Range.WordOpenXML and
// Range.InsertXML. A range is given as a flat OPC package (pkg:package) holding a document with
// only that range, its styles, numbering, footnotes and section; InsertXML takes such a package
// (or a bare w:document) and brings its body, hyperlinks, pictures, footnotes, styles and
// numbering into the document, and its section (headers, footers) when it replaces the end of
// the main text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    /// <summary>
    /// Builds the flat OPC text for a range and carries such text back into a document.
    /// RangeFlatOpc copies the styles, numbering, theme, font table and note parts (and the
    /// headers, footers and pictures for the main story) into a new in-memory package. It then
    /// clones the story's blocks and the last section into it and trims the copy to start and end.
    /// InsertXml reads the text through FlatPackage and rebinds hyperlink, picture and footnote
    /// references to new relationships in the target part. It adds styles and numbering whose ids
    /// are not yet present, renumbers bookmarks and content-control IDs, replaces the range's
    /// content and shifts the other live ranges by the change in length.
    /// </summary>
    internal static class Packages
    {
        private const string RelationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

        public static string RangeFlatOpc(Story story, int start, int end)
        {
            var source = story.Document.MainPart;
            bool main = story.Type == WdStoryType.wdMainTextStory;
            story.Document.Package.Save();
            using (var stream = new MemoryStream())
            using (var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document, true))
            {
                var target = package.AddMainDocumentPart();
                foreach (var pair in source.Parts.ToList())
                {
                    var part = pair.OpenXmlPart;
                    // Only these part kinds are copied, so this package has no settings or
                    // document-property parts; Word's WordOpenXML also includes the settings part
                    // and the docProps core and app parts.
                    if (part is StyleDefinitionsPart || part is StylesWithEffectsPart || part is NumberingDefinitionsPart || part is ThemePart
                        || part is FontTablePart || part is FootnotesPart || part is EndnotesPart
                        || (main && (part is HeaderPart || part is FooterPart || part is ImagePart)))
                    {
                        target.AddPart(part, pair.RelationshipId);
                    }
                }

                if (!main)
                {
                    foreach (var pair in story.Part.Parts.Where(p => p.OpenXmlPart is ImagePart).ToList())
                    {
                        target.AddPart(pair.OpenXmlPart, pair.RelationshipId);
                    }
                }

                foreach (var relationship in story.Part.HyperlinkRelationships)
                {
                    target.AddHyperlinkRelationship(relationship.Uri, relationship.IsExternal, relationship.Id);
                }

                var body = new Body();
                foreach (var child in story.Root.ChildElements.Where(c => !(c is SectionProperties)))
                {
                    body.AppendChild(child.CloneNode(true));
                }

                var section = (SectionProperties)story.Document.Main.Root.Elements<SectionProperties>().LastOrDefault()?.CloneNode(true);
                if (section != null)
                {
                    if (!main)
                    {
                        section.RemoveAllChildren<HeaderReference>();
                        section.RemoveAllChildren<FooterReference>();
                    }

                    body.AppendChild(section);
                }

                var document = new W.Document(body);
                foreach (var declaration in source.Document.NamespaceDeclarations)
                {
                    if (document.LookupNamespace(declaration.Key) == null)
                    {
                        document.AddNamespaceDeclaration(declaration.Key, declaration.Value);
                    }
                }

                target.Document = document;
                new Story(null, target, body, story.Type).Trim(start, end);
                target.Document.Save();
                return package.ToFlatOpcString();
            }
        }

        public static void InsertXml(Range range, string xml)
        {
            var flat = new FlatPackage(xml);
            var story = range.Story;
            var document = story.Document;
            var body = flat.Body();
            var blocks = body.ChildElements.Where(c => !(c is SectionProperties)).Select(c => c.CloneNode(true)).ToList();
            var section = body.Elements<SectionProperties>().LastOrDefault();
            bool replacesEnd = story.Type == WdStoryType.wdMainTextStory && range.SpanEnd >= story.Length;

            ImportHyperlinks(flat, blocks, story.Part);
            ImportPictures(flat, blocks, story.Part);
            // Only footnotes are brought over here: endnote references in the inserted markup keep
            // their ids and get no note copied, whereas Word inserts the endnotes that come with
            // the markup.
            if (story.Type == WdStoryType.wdMainTextStory)
            {
                ImportFootnotes(flat, blocks, document);
            }

            MergeStyles(flat, document);
            MergeNumbering(flat, document);
            ImportBookmarks(blocks, story);

            // Ranges and the selection within the replaced range keep their positions (as Word
            // keeps the selection's); those after it move by the change of length.
            int replacedStart = range.SpanStart;
            int replacedEnd = range.SpanEnd;
            int oldLength = story.Length;
            var spans = story.LiveSpans().Where(x => !ReferenceEquals(x, range)).Select(x => (Span: x, Start: x.SpanStart, End: x.SpanEnd)).ToList();

            var controls = GiveIds(blocks);
            story.Delete(range.SpanStart, range.SpanEnd, false);
            int start = range.SpanStart;
            int added = story.InsertBlocks(start, blocks);
            range.SpanStart = start;
            range.SpanEnd = start + added;
            var outside = new HashSet<int>(story.Root.Descendants<SdtElement>().Except(controls)
                .Select(c => c.SdtProperties?.GetFirstChild<SdtId>()?.Val?.Value ?? 0));
            foreach (var control in controls.Where(c => outside.Contains(c.SdtProperties.GetFirstChild<SdtId>().Val.Value)))
            {
                Markup.NewSdtId(control);
            }

            int delta = story.Length - oldLength;
            int Map(int p) => p < replacedStart ? p : p <= replacedEnd ? Math.Min(p, replacedEnd + delta) : p + delta;
            foreach (var (span, spanStart, spanEnd) in spans)
            {
                span.SpanStart = Map(spanStart);
                span.SpanEnd = Math.Max(span.SpanStart, Map(spanEnd));
            }

            if (replacesEnd && section != null)
            {
                ReplaceSection(flat, (SectionProperties)section.CloneNode(true), document);
            }

            RemoveUnusedRelationships(story);
        }

        /// <summary>
        /// Inserted content controls keep their IDs unless another control left outside the
        /// replaced range has it; those without an ID get one, as Word gives them.
        /// </summary>
        private static List<SdtElement> GiveIds(List<OpenXmlElement> blocks)
        {
            var inserted = blocks.SelectMany(b => b.Descendants<SdtElement>().Concat(b is SdtElement e ? new[] { e } : new SdtElement[0])).ToList();
            var taken = new HashSet<int>();
            foreach (var sdt in inserted)
            {
                var id = sdt.SdtProperties?.GetFirstChild<SdtId>()?.Val?.Value;
                if (id == null || !taken.Add(id.Value))
                {
                    if (sdt.SdtProperties == null)
                    {
                        sdt.PrependChild(new SdtProperties());
                    }

                    Markup.NewSdtId(sdt);
                    taken.Add(sdt.SdtProperties.GetFirstChild<SdtId>().Val.Value);
                }
            }

            return inserted;
        }

        /// <summary>Bookmark names stay unique: an inserted bookmark replaces one of the same name.</summary>
        private static void ImportBookmarks(List<OpenXmlElement> blocks, Story story)
        {
            var inserted = blocks.SelectMany(b => b.Descendants<BookmarkStart>()).ToList();
            if (inserted.Count == 0)
            {
                return;
            }

            var names = new HashSet<string>(inserted.Select(b => b.Name?.Value));
            foreach (var old in story.Root.Descendants<BookmarkStart>().Where(b => names.Contains(b.Name?.Value)).ToList())
            {
                foreach (var oldEnd in story.Root.Descendants<BookmarkEnd>().Where(e => e.Id?.Value == old.Id?.Value).ToList())
                {
                    oldEnd.Remove();
                }

                old.Remove();
            }

            int id = story.Root.Descendants<BookmarkStart>().Select(b => int.TryParse(b.Id?.Value, out int i) ? i : 0).DefaultIfEmpty(0).Max();
            var ends = blocks.SelectMany(b => b.Descendants<BookmarkEnd>()).ToList();
            foreach (var bookmark in inserted)
            {
                var fresh = (++id).ToString();
                foreach (var end in ends.Where(e => e.Id?.Value == bookmark.Id?.Value))
                {
                    end.Id = fresh;
                }

                bookmark.Id = fresh;
            }

            story.Invalidate();
        }

        private static void ImportHyperlinks(FlatPackage flat, List<OpenXmlElement> blocks, OpenXmlPart part)
        {
            foreach (var hyperlink in blocks.SelectMany(b => b.Descendants<W.Hyperlink>().Concat(b is W.Hyperlink h ? new[] { h } : new W.Hyperlink[0])))
            {
                if (hyperlink.Id?.Value == null)
                {
                    continue;
                }

                var relationship = flat.Relationship(hyperlink.Id.Value);
                hyperlink.Id = relationship == null
                    ? null
                    : part.AddHyperlinkRelationship(Hyperlink.UriOf(relationship.Value.Target), relationship.Value.External).Id;
            }
        }

        private static void ImportPictures(FlatPackage flat, List<OpenXmlElement> blocks, OpenXmlPart part)
        {
            foreach (var blip in blocks.SelectMany(b => b.Descendants<DocumentFormat.OpenXml.Drawing.Blip>()))
            {
                var relationship = blip.Embed?.Value == null ? null : flat.Relationship(blip.Embed.Value);
                string contentType = null;
                var data = relationship == null ? null : flat.Binary(flat.Resolve(relationship.Value.Target), out contentType);
                if (data == null)
                {
                    continue;
                }

                ImagePart image;
                switch (part)
                {
                    case MainDocumentPart mainPart: image = mainPart.AddImagePart(contentType); break;
                    case HeaderPart headerPart: image = headerPart.AddImagePart(contentType); break;
                    case FooterPart footerPart: image = footerPart.AddImagePart(contentType); break;
                    case FootnotesPart footnotesPart: image = footnotesPart.AddImagePart(contentType); break;
                    // Pictures in other kinds of parts are skipped, so their blip keeps the
                    // package's relationship id and gets no image; Word brings the picture in
                    // wherever the markup is inserted.
                    default: continue;
                }

                using (var stream = new MemoryStream(data))
                {
                    image.FeedData(stream);
                }

                blip.Embed = part.GetIdOfPart(image);
            }
        }

        private static void ImportFootnotes(FlatPackage flat, List<OpenXmlElement> blocks, DocumentCore document)
        {
            var references = blocks.SelectMany(b => b.Descendants<FootnoteReference>()).ToList();
            var source = flat.RelatedPart("footnotes");
            if (references.Count == 0 || source == null)
            {
                return;
            }

            var sourceNotes = new W.Footnotes(source.ToString());
            var part = document.MainPart.FootnotesPart ?? document.MainPart.AddNewPart<FootnotesPart>();
            if (part.Footnotes == null)
            {
                part.Footnotes = new W.Footnotes();
            }

            foreach (var separator in sourceNotes.Elements<W.Footnote>().Where(f => f.Type != null && f.Type.Value != FootnoteEndnoteValues.Normal))
            {
                if (!part.Footnotes.Elements<W.Footnote>().Any(f => f.Id?.Value == separator.Id?.Value))
                {
                    part.Footnotes.AppendChild(separator.CloneNode(true));
                }
            }

            foreach (var reference in references)
            {
                var note = sourceNotes.Elements<W.Footnote>().FirstOrDefault(f => f.Id?.Value == reference.Id?.Value);
                if (note == null)
                {
                    continue;
                }

                long id = part.Footnotes.Elements<W.Footnote>().Select(f => f.Id?.Value ?? 0).DefaultIfEmpty(0).Max() + 1;
                var copy = (W.Footnote)note.CloneNode(true);
                copy.Id = id;
                part.Footnotes.AppendChild(copy);
                reference.Id = id;
            }
        }

        private static void MergeStyles(FlatPackage flat, DocumentCore document)
        {
            var source = flat.RelatedPart("styles");
            if (source == null)
            {
                return;
            }

            var styles = new Styles(source.ToString());
            var part = document.MainPart.StyleDefinitionsPart ?? document.MainPart.AddNewPart<StyleDefinitionsPart>();
            if (part.Styles == null)
            {
                part.Styles = (Styles)styles.CloneNode(true);
                return;
            }

            if (part.Styles.DocDefaults == null && styles.DocDefaults != null)
            {
                part.Styles.PrependChild(styles.DocDefaults.CloneNode(true));
            }

            var existing = new HashSet<string>(part.Styles.Elements<Style>().Select(s => s.StyleId?.Value));
            foreach (var style in styles.Elements<Style>().Where(s => !existing.Contains(s.StyleId?.Value)))
            {
                part.Styles.AppendChild(style.CloneNode(true));
            }
        }

        private static void MergeNumbering(FlatPackage flat, DocumentCore document)
        {
            var source = flat.RelatedPart("numbering");
            if (source == null)
            {
                return;
            }

            var numbering = new Numbering(source.ToString());
            var part = document.MainPart.NumberingDefinitionsPart ?? document.MainPart.AddNewPart<NumberingDefinitionsPart>();
            if (part.Numbering == null)
            {
                part.Numbering = (Numbering)numbering.CloneNode(true);
                return;
            }

            var abstracts = new HashSet<int>(part.Numbering.Elements<AbstractNum>().Select(a => a.AbstractNumberId?.Value ?? -1));
            var firstInstance = part.Numbering.Elements<NumberingInstance>().FirstOrDefault();
            foreach (var item in numbering.Elements<AbstractNum>().Where(a => !abstracts.Contains(a.AbstractNumberId?.Value ?? -1)))
            {
                if (firstInstance != null)
                {
                    firstInstance.InsertBeforeSelf(item.CloneNode(true));
                }
                else
                {
                    part.Numbering.AppendChild(item.CloneNode(true));
                }
            }

            var instances = new HashSet<int>(part.Numbering.Elements<NumberingInstance>().Select(n => n.NumberID?.Value ?? -1));
            foreach (var item in numbering.Elements<NumberingInstance>().Where(n => !instances.Contains(n.NumberID?.Value ?? -1)))
            {
                part.Numbering.AppendChild(item.CloneNode(true));
            }
        }

        private static void ReplaceSection(FlatPackage flat, SectionProperties section, DocumentCore document)
        {
            var main = document.MainPart;
            var body = document.Main.Root;
            var old = body.Elements<SectionProperties>().LastOrDefault();
            var oldParts = old == null
                ? new List<OpenXmlPart>()
                : old.Elements<HeaderReference>().Select(r => r.Id?.Value).Concat(old.Elements<FooterReference>().Select(r => r.Id?.Value))
                    .Where(id => id != null).Select(id => main.GetPartById(id)).ToList();

            foreach (var reference in section.Elements<HeaderReference>().ToList())
            {
                var xml = reference.Id?.Value == null ? null : flat.RelatedPart(reference.Id.Value, true);
                if (xml == null)
                {
                    reference.Remove();
                    continue;
                }

                var part = main.AddNewPart<HeaderPart>();
                part.Header = new Header(xml.ToString());
                reference.Id = main.GetIdOfPart(part);
            }

            foreach (var reference in section.Elements<FooterReference>().ToList())
            {
                var xml = reference.Id?.Value == null ? null : flat.RelatedPart(reference.Id.Value, true);
                if (xml == null)
                {
                    reference.Remove();
                    continue;
                }

                var part = main.AddNewPart<FooterPart>();
                part.Footer = new Footer(xml.ToString());
                reference.Id = main.GetIdOfPart(part);
            }

            if (old != null)
            {
                old.InsertBeforeSelf(section);
                old.Remove();
            }
            else
            {
                body.AppendChild(section);
            }

            var stillUsed = new HashSet<string>(body.Descendants<HeaderReference>().Select(r => r.Id?.Value)
                .Concat(body.Descendants<FooterReference>().Select(r => r.Id?.Value)));
            foreach (var part in oldParts.Where(p => !stillUsed.Contains(main.GetIdOfPart(p))))
            {
                main.DeletePart(part);
            }

            document.Main.Invalidate();
        }

        /// <summary>Drops hyperlink targets and pictures that the story's part no longer uses.</summary>
        private static void RemoveUnusedRelationships(Story story)
        {
            var part = story.Part;
            var root = part.RootElement;
            if (root == null)
            {
                return;
            }

            var used = new HashSet<string>(root.Descendants().SelectMany(e => e.GetAttributes())
                .Where(a => a.NamespaceUri == "http://schemas.openxmlformats.org/officeDocument/2006/relationships")
                .Select(a => a.Value));
            foreach (var relationship in part.HyperlinkRelationships.Where(r => !used.Contains(r.Id)).ToList())
            {
                part.DeleteReferenceRelationship(relationship);
            }

            foreach (var pair in part.Parts.Where(p => p.OpenXmlPart is ImagePart && !used.Contains(p.RelationshipId)).ToList())
            {
                part.DeletePart(pair.OpenXmlPart);
            }
        }

        /// <summary>A flat OPC package read as XML (without System.IO.Packaging).</summary>
        private sealed class FlatPackage
        {
            private static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            private static readonly XNamespace Wml = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            private readonly Dictionary<string, XElement> _parts = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
            private readonly XElement _document;
            private readonly string _mainName;

            public FlatPackage(string xml)
            {
                var root = XDocument.Parse(xml).Root;
                if (root == null)
                {
                    throw new ArgumentException("Empty XML.");
                }

                if (root.Name == Pkg + "package")
                {
                    foreach (var part in root.Elements(Pkg + "part"))
                    {
                        _parts[(string)part.Attribute(Pkg + "name")] = part;
                    }

                    var main = _parts.FirstOrDefault(p => p.Value.Element(Pkg + "xmlData")?.Elements().FirstOrDefault()?.Name == Wml + "document");
                    _mainName = main.Key;
                    _document = main.Value?.Element(Pkg + "xmlData")?.Elements().First();
                }
                else if (root.Name == Wml + "document")
                {
                    _document = root;
                }
                else if (root.Name == Wml + "body")
                {
                    _document = new XElement(Wml + "document", root);
                }

                // A Word 2003 XML root also ends up here, because only the pkg:package, w:document
                // and w:body roots are read; Word's InsertXML accepts that format too.
                if (_document?.Element(Wml + "body") == null)
                {
                    throw new System.Runtime.InteropServices.COMException("The XML markup cannot be inserted in the specified location.", unchecked((int)0x800A1801));
                }
            }

            public Body Body()
            {
                var body = new XElement(_document.Element(Wml + "body"));
                foreach (var declaration in _document.Attributes().Where(a => a.IsNamespaceDeclaration))
                {
                    if (body.Attribute(declaration.Name) == null)
                    {
                        body.Add(new XAttribute(declaration));
                    }
                }

                return new Body(body.ToString(SaveOptions.DisableFormatting));
            }

            private IEnumerable<XElement> Relationships()
            {
                if (_mainName == null)
                {
                    return Enumerable.Empty<XElement>();
                }

                int slash = _mainName.LastIndexOf('/');
                string name = _mainName.Substring(0, slash + 1) + "_rels/" + _mainName.Substring(slash + 1) + ".rels";
                return _parts.TryGetValue(name, out var part)
                    ? part.Element(Pkg + "xmlData")?.Elements().FirstOrDefault()?.Elements() ?? Enumerable.Empty<XElement>()
                    : Enumerable.Empty<XElement>();
            }

            public (string Target, bool External)? Relationship(string id)
            {
                var relationship = Relationships().FirstOrDefault(r => (string)r.Attribute("Id") == id);
                if (relationship == null)
                {
                    return null;
                }

                return ((string)relationship.Attribute("Target"), (string)relationship.Attribute("TargetMode") == "External");
            }

            /// <summary>The XML of the part the main part relates to by type (or by id).</summary>
            public XElement RelatedPart(string typeOrId, bool byId = false)
            {
                var relationship = Relationships().FirstOrDefault(r => byId
                    ? (string)r.Attribute("Id") == typeOrId
                    : (string)r.Attribute("Type") == RelationshipsNs + typeOrId);
                if (relationship == null || !_parts.TryGetValue(Resolve((string)relationship.Attribute("Target")), out var part))
                {
                    return null;
                }

                return part.Element(Pkg + "xmlData")?.Elements().FirstOrDefault();
            }

            public string Resolve(string target)
            {
                if (target.StartsWith("/"))
                {
                    return target;
                }

                var folder = _mainName.Substring(0, _mainName.LastIndexOf('/') + 1);
                var parts = (folder + target).Split('/').ToList();
                for (int i = 0; i < parts.Count; i++)
                {
                    if (parts[i] == "..")
                    {
                        parts.RemoveAt(i);
                        parts.RemoveAt(--i);
                        i--;
                    }
                }

                return string.Join("/", parts);
            }

            public byte[] Binary(string name, out string contentType)
            {
                contentType = null;
                if (!_parts.TryGetValue(name, out var part) || part.Element(Pkg + "binaryData") == null)
                {
                    return null;
                }

                contentType = (string)part.Attribute(Pkg + "contentType");
                return Convert.FromBase64String(part.Element(Pkg + "binaryData").Value);
            }
        }
    }
}
