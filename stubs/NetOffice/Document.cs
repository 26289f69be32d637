// Stand-in for Word and the NetOffice wrappers (not served here): Word's Document and the
// collections hanging from it (variables, bookmarks, hyperlinks, paragraphs, footnotes, sections,
// tables). Document variables live in the settings part (w:docVars) and travel with the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    public delegate void Document_ContentControlBeforeDeleteEventHandler(ContentControl oldContentControl, bool inUndoRedo);

    public delegate void Document_ContentControlOnEnterEventHandler(ContentControl contentControl);


    /// <summary>A wrapper of one element of a story; its range is the element's span.</summary>
    public abstract class StoryElement<TElement> : COMObject where TElement : OpenXmlElement
    {
        private protected readonly Story _story;
        private protected readonly TElement _element;

        private protected StoryElement(Story story, TElement element)
        {
            _story = story;
            _element = element;
        }

        internal override object Underlying => _element;

        public Range Range
        {
            get
            {
                var (s, e) = _story.SpanOf(_element);
                return new Range(_story, s, e);
            }
        }
    }

    /// <summary>A collection that wraps each of its items when it is enumerated.</summary>
    public abstract class Wrappers<TItem, TWrapper> : COMObject, IEnumerable<TWrapper>
    {
        private protected readonly List<TItem> _items;
        private readonly Func<TItem, TWrapper> _wrap;

        private protected Wrappers(List<TItem> items, Func<TItem, TWrapper> wrap)
        {
            _items = items;
            _wrap = wrap;
        }

        internal override object Underlying => this;

        public IEnumerator<TWrapper> GetEnumerator() => _items.Select(_wrap).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Document : COMObject
    {
        internal readonly DocumentCore Core;

        internal Document(DocumentCore core)
        {
            Core = core;
        }

        internal override object Underlying => Core;

        public Application Application => new Application(Core.Application);

        public Window ActiveWindow => Core.Window == null || Core.Closed ? null : new Window(Core.Window);

        public Windows Windows => new Windows(Core.Window == null || Core.Closed ? new List<WindowCore>() : new List<WindowCore> { Core.Window });

        public Range Content => Range();

        public Range Range()
        {
            return new Range(Core.Main, 0, Core.Main.Length);
        }

        public Range Range(object start, object end)
        {
            int s = Position(start, 0);
            int e = Position(end, Core.Main.Length);
            return new Range(Core.Main, s, Math.Max(s, e));
        }

        private static int Position(object value, int missing)
        {
            return value == null || value == Type.Missing ? missing : Convert.ToInt32(value);
        }

        public ContentControls ContentControls => new ContentControls(Core.Main, Core.Main.Root.Descendants<SdtElement>().ToList());

        public Bookmarks Bookmarks => new Bookmarks(Core.Main, 0, int.MaxValue);

        public Hyperlinks Hyperlinks => new Hyperlinks(Core.Main, Core.Main.Root.Descendants<W.Hyperlink>().ToList());

        public Variables Variables => new Variables(Core);

        public CustomXMLParts CustomXMLParts => new CustomXMLParts(Core);

        public Paragraphs Paragraphs => new Paragraphs(Core.Main, Core.Main.Root.Descendants<W.Paragraph>().ToList());

        public Footnotes Footnotes => new Footnotes(Core);

        public Sections Sections => new Sections(Core);

        public bool Saved
        {
            get => Core.Saved;
            set => Core.Saved = value;
        }

        public string FullName => Core.FullName;

        public string Name => Core.Name;

        public string Path => Core.DirectoryPath;

        public WdProtectionType ProtectionType => Core.ProtectionType;

        public bool TrackRevisions
        {
            get => Core.TrackRevisions;
            set => Core.TrackRevisions = value;
        }

        /// <summary>The stand-in never autosaves.</summary>
        public bool IsInAutosave => false;

        /// <summary>The whole document as flat OPC XML (pkg:package).</summary>
        public string WordOpenXML => Core.FlatOpc();

        /// <summary>Saves to the document's file (the user's Save); raises DocumentBeforeSave.</summary>
        public void Save()
        {
            Core.Save(null, null);
        }

        /// <summary>Saves under a file name (the user's Save As); raises DocumentBeforeSave.</summary>
        public void SaveAs2(object fileName, object fileFormat)
        {
            Core.Save((string)fileName, fileFormat == null || fileFormat == Type.Missing ? (int?)null : Convert.ToInt32(fileFormat));
        }

        /// <summary>Closes the document (the user closing it); raises DocumentBeforeClose.</summary>
        public void Close(object saveChanges)
        {
            // Only wdSaveChanges saves here. A missing argument, wdDoNotSaveChanges and
            // wdPromptToSaveChanges all close without saving. Word instead asks the user for
            // wdPromptToSaveChanges, and also when the argument is missing and there are unsaved
            // changes.
            bool save = saveChanges != null && saveChanges != Type.Missing && Convert.ToInt32(saveChanges) == (int)WdSaveOptions.wdSaveChanges;
            Core.CloseDocument(save);
        }

        public void Activate()
        {
            Core.Application.Activate(Core.Window);
        }

        /// <summary>The stand-in keeps no undo history.</summary>
        public void UndoClear()
        {
        }

        /// <summary>
        /// Writes the document's text as a plain PDF: the stand-in has no layout, so the file
        /// holds the paragraphs as lines of text.
        /// </summary>
        public void ExportAsFixedFormat(string outputFileName, WdExportFormat exportFormat, bool openAfterExport, WdExportOptimizeFor optimizeFor)
        {
            // Word can also export XPS (wdExportFormatXPS). This stub throws for it. The stub also
            // has no overloads taking the further optional arguments of Word's
            // ExportAsFixedFormat, such as page range or item.
            if (exportFormat != WdExportFormat.wdExportFormatPDF)
            {
                throw new COMException("The stand-in Word exports only PDF.", unchecked((int)0x800A1066));
            }

            PlainPdf.Write(outputFileName, Core.Main.Text(0, Core.Main.Length).Split('\r'));
        }

        public event Document_ContentControlBeforeDeleteEventHandler ContentControlBeforeDeleteEvent
        {
            add => Core.ContentControlBeforeDelete += value;
            remove => Core.ContentControlBeforeDelete -= value;
        }

        public event Document_ContentControlOnEnterEventHandler ContentControlOnEnterEvent
        {
            add => Core.ContentControlOnEnter += value;
            remove => Core.ContentControlOnEnter -= value;
        }
    }

    #region Variables

    public class Variables : COMObject, IEnumerable<Variable>
    {
        private readonly DocumentCore _document;

        internal Variables(DocumentCore document)
        {
            _document = document;
        }

        internal override object Underlying => this;

        private List<DocumentVariable> Items => _document.Settings?.GetFirstChild<DocumentVariables>()?.Elements<DocumentVariable>().ToList()
                                                ?? new List<DocumentVariable>();

        public Variable Add(string name, object value)
        {
            if (Items.Any(v => string.Equals(v.Name?.Value, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException("This variable already exists.", unchecked((int)0x800A1066));
            }

            var settings = _document.RequireSettings();
            var variables = settings.GetFirstChild<DocumentVariables>();
            if (variables == null)
            {
                variables = new DocumentVariables();
                settings.AppendChild(variables);
            }

            var item = new DocumentVariable { Name = name, Val = Convert.ToString(value) ?? string.Empty };
            variables.AppendChild(item);
            _document.MarkChanged();
            return new Variable(_document, item);
        }

        public IEnumerator<Variable> GetEnumerator() => Items.Select(v => new Variable(_document, v)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Variable : COMObject
    {
        private readonly DocumentCore _document;
        private readonly DocumentVariable _item;

        internal Variable(DocumentCore document, DocumentVariable item)
        {
            _document = document;
            _item = item;
        }

        internal override object Underlying => _item;

        public string Name => _item.Name?.Value;

        public string Value
        {
            get => _item.Val?.Value ?? string.Empty;
            set
            {
                _item.Val = value ?? string.Empty;
                _document.MarkChanged();
            }
        }
    }

    #endregion

    #region Bookmarks

    public class Bookmarks : StorySpan, IEnumerable<Bookmark>
    {
        internal Bookmarks(Story story, int start, int end)
            : base(story, start, end)
        {
        }

        /// <summary>The bookmarks within the range; hidden ones (names starting with "_") are left out, as in Word.</summary>
        private List<BookmarkStart> Items => _story.Root.Descendants<BookmarkStart>()
            .Where(b => b.Name?.Value != null && !b.Name.Value.StartsWith("_"))
            .Where(b =>
            {
                var (s, e) = Bookmark.SpanOf(_story, b);
                return s >= _start && e <= _end;
            })
            .ToList();

        /// <summary>
        /// Word's Bookmarks has a ShowHidden switch that brings hidden bookmarks into the
        /// collection. This stub has none, so Count and enumeration always skip names starting with
        /// "_".
        /// </summary>
        public int Count => Items.Count;

        /// <summary>Marks a range (or the selection) with a bookmark; an existing one of that name moves.</summary>
        public Bookmark Add(string name, object range)
        {
            // Word rejects an invalid bookmark name with an error, for example one that does not
            // start with a letter, holds spaces or is too long. This stub checks no name and adds
            // a bookmark under whatever string it is given.
            var (story, start, end) = Range.SpanOfArgument(range);
            foreach (var old in story.Root.Descendants<BookmarkStart>().Where(b => b.Name?.Value == name).ToList())
            {
                new Bookmark(story, old).Delete();
            }

            int id = story.Root.Descendants<BookmarkStart>().Select(b => int.TryParse(b.Id?.Value, out int i) ? i : 0).DefaultIfEmpty(0).Max() + 1;
            var bookmarkStart = new BookmarkStart { Name = name, Id = id.ToString() };
            var bookmarkEnd = new BookmarkEnd { Id = id.ToString() };
            var endGap = story.Gap(end);
            var startGap = story.Gap(start);
            Place(startGap, bookmarkStart);
            Place(endGap, bookmarkEnd);
            story.Invalidate();
            story.Document?.MarkChanged();
            return new Bookmark(story, bookmarkStart);
        }

        private static void Place((OpenXmlElement Parent, OpenXmlElement Before) gap, OpenXmlElement element)
        {
            if (gap.Before != null)
            {
                gap.Before.InsertBeforeSelf(element);
            }
            else
            {
                gap.Parent.AppendChild(element);
            }
        }

        public IEnumerator<Bookmark> GetEnumerator() => Items.Select(b => new Bookmark(_story, b)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Bookmark : COMObject
    {
        private readonly Story _story;
        private readonly BookmarkStart _start;

        internal Bookmark(Story story, BookmarkStart start)
        {
            _story = story;
            _start = start;
        }

        internal override object Underlying => _start;

        internal static (int Start, int End) SpanOf(Story story, BookmarkStart start)
        {
            var end = story.Root.Descendants<BookmarkEnd>().FirstOrDefault(e => e.Id?.Value == start.Id?.Value);
            int s = story.SpanOf(start).Start;
            int e = end == null ? s : story.SpanOf(end).Start;
            return (s, Math.Max(s, e));
        }

        public string Name => _start.Name?.Value;

        public void Delete()
        {
            foreach (var end in _story.Root.Descendants<BookmarkEnd>().Where(e => e.Id?.Value == _start.Id?.Value).ToList())
            {
                end.Remove();
            }

            _start.Remove();
            _story.Invalidate();
            _story.Document?.MarkChanged();
        }
    }

    #endregion

    #region Hyperlinks

    public class Hyperlinks : Wrappers<W.Hyperlink, Hyperlink>
    {
        internal Hyperlinks(Story story, List<W.Hyperlink> items)
            : base(items, h => new Hyperlink(story, h))
        {
        }

        public int Count => _items.Count;

        public Hyperlink Add(object anchor, object address, object subAddress, object screenTip, object textToDisplay)
        {
            return Add(anchor, address, subAddress, screenTip, textToDisplay, null);
        }

        /// <summary>
        /// Turns the anchor into a hyperlink: its text becomes textToDisplay when given (the address
        /// when the anchor is empty), with Word's Hyperlink character style.
        /// </summary>
        public Hyperlink Add(object anchor, object address, object subAddress, object screenTip, object textToDisplay, object target)
        {
            var (story, start, end) = Range.SpanOfArgument(anchor);
            string text = textToDisplay as string;
            if (string.IsNullOrEmpty(text) && start == end)
            {
                text = (address as string) ?? (subAddress as string) ?? string.Empty;
            }

            var span = new Range(story, start, end);
            if (!string.IsNullOrEmpty(text))
            {
                span.Text = text;
            }

            story.Document?.EnsureStyle("Hyperlink", StyleValues.Character, () => new Style(
                new StyleName { Val = "Hyperlink" }, new UIPriority { Val = 99 }, new UnhideWhenUsed(),
                new StyleRunProperties(new W.Color { Val = "0563C1" }, new Underline { Val = UnderlineValues.Single })));
            foreach (var run in story.Runs(span.SpanStart, span.SpanEnd))
            {
                var properties = Markup.RunPropertiesOf(run);
                properties.RunStyle = new RunStyle { Val = "Hyperlink" };
            }

            var hyperlink = new W.Hyperlink { History = true };
            story.Wrap(span.SpanStart, span.SpanEnd, block => (hyperlink, hyperlink), false);
            var result = new Hyperlink(story, hyperlink);
            if (address is string link && link.Length > 0)
            {
                result.Address = link;
            }

            if (subAddress is string anchorName && anchorName.Length > 0)
            {
                hyperlink.Anchor = anchorName;
            }

            if (screenTip is string tip)
            {
                hyperlink.Tooltip = tip;
            }

            if (target is string frame && frame.Length > 0)
            {
                hyperlink.TargetFrame = frame;
            }

            story.Untrack(span);
            return result;
        }

    }

    public class Hyperlink : StoryElement<W.Hyperlink>
    {
        internal Hyperlink(Story story, W.Hyperlink element)
            : base(story, element)
        {
        }

        public string TextToDisplay
        {
            get
            {
                var (s, e) = _story.SpanOf(_element);
                return _story.Text(s, e);
            }
        }

        /// <summary>The link's target: a file path for file links, else the address as written.</summary>
        public string Address
        {
            get
            {
                var id = _element.Id?.Value;
                var relationship = id == null ? null : _story.Part.HyperlinkRelationships.FirstOrDefault(r => r.Id == id);
                if (relationship == null)
                {
                    return string.Empty;
                }

                var uri = relationship.Uri;
                return uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);
            }
            set
            {
                var id = _element.Id?.Value;
                var old = id == null ? null : _story.Part.HyperlinkRelationships.FirstOrDefault(r => r.Id == id);
                if (old != null)
                {
                    _story.Part.DeleteReferenceRelationship(old);
                }

                if (string.IsNullOrEmpty(value))
                {
                    _element.Id = null;
                }
                else
                {
                    _element.Id = _story.Part.AddHyperlinkRelationship(UriOf(value), true).Id;
                }

                _story.Document?.MarkChanged();
            }
        }

        internal static Uri UriOf(string address)
        {
            if (Uri.TryCreate(address, UriKind.Absolute, out var absolute) && (absolute.Scheme != Uri.UriSchemeFile || address.Contains(":")))
            {
                return absolute;
            }

            return new Uri(Uri.EscapeUriString(address.Replace('\\', '/')), UriKind.Relative);
        }

        public string ScreenTip => _element.Tooltip?.Value ?? string.Empty;
    }

    #endregion

    #region Paragraphs, tables

    public class Paragraphs : Wrappers<W.Paragraph, Paragraph>
    {
        private readonly Story _story;

        internal Paragraphs(Story story, List<W.Paragraph> items)
            : base(items, p => new Paragraph(story, p))
        {
            _story = story;
        }

        public int Count => _items.Count;

        /// <summary>
        /// Word answers an index out of range with a COM error ("The requested member of the
        /// collection does not exist."). This indexer has no check, so the list throws
        /// ArgumentOutOfRangeException instead, for 0 and for Count + 1 alike.
        /// </summary>
        public Paragraph this[int index] => new Paragraph(_story, _items[index - 1]);

    }

    public class Paragraph : StoryElement<W.Paragraph>
    {
        internal Paragraph(Story story, W.Paragraph element)
            : base(story, element)
        {
        }
    }

    public class Tables : Wrappers<W.Table, Table>
    {
        internal Tables(Story story, List<W.Table> items)
            : base(items, t => new Table(story, t))
        {
        }
    }

    public class Table : StoryElement<W.Table>
    {
        internal Table(Story story, W.Table element)
            : base(story, element)
        {
        }
    }

    #endregion

    #region Footnotes

    public class Footnotes : COMObject
    {
        private readonly DocumentCore _document;

        internal Footnotes(DocumentCore document)
        {
            _document = document;
        }

        internal override object Underlying => this;

        public Footnote Add(Range range)
        {
            return Add(range, null, null);
        }

        /// <summary>Puts a footnote mark at the end of the range and a footnote holding the text.</summary>
        public Footnote Add(Range range, object reference, object text)
        {
            // The reference argument is ignored, so every footnote gets an automatically numbered
            // mark. In Word, a Reference string becomes a custom reference mark in place of the
            // number.
            var main = _document.MainPart;
            var part = main.FootnotesPart ?? main.AddNewPart<FootnotesPart>();
            if (part.Footnotes == null)
            {
                part.Footnotes = new W.Footnotes(
                    new W.Footnote(new W.Paragraph(new Run(new SeparatorMark()))) { Type = FootnoteEndnoteValues.Separator, Id = -1 },
                    new W.Footnote(new W.Paragraph(new Run(new ContinuationSeparatorMark()))) { Type = FootnoteEndnoteValues.ContinuationSeparator, Id = 0 });
            }

            _document.EnsureStyle("FootnoteText", StyleValues.Paragraph, () => new Style(new StyleName { Val = "footnote text" }, new BasedOn { Val = "Normal" },
                new StyleRunProperties(new FontSize { Val = "20" })));
            _document.EnsureStyle("FootnoteReference", StyleValues.Character, () => new Style(new StyleName { Val = "footnote reference" },
                new StyleRunProperties(new VerticalTextAlignment { Val = VerticalPositionValues.Superscript })));

            long id = part.Footnotes.Elements<W.Footnote>().Select(f => f.Id?.Value ?? 0).DefaultIfEmpty(0).Max() + 1;
            var footnote = new W.Footnote(new W.Paragraph(
                new ParagraphProperties(new ParagraphStyleId { Val = "FootnoteText" }),
                new Run(new RunProperties(new RunStyle { Val = "FootnoteReference" }), new FootnoteReferenceMark()),
                new Run(new Text(" " + (text as string ?? string.Empty)) { Space = SpaceProcessingModeValues.Preserve }))) { Id = id };
            part.Footnotes.AppendChild(footnote);

            var referenceRun = new Run(new RunProperties(new RunStyle { Val = "FootnoteReference" }), new FootnoteReference { Id = id });
            range.Story.InsertRun(range.SpanEnd, referenceRun);
            return new Footnote(_document, (FootnoteReference)referenceRun.LastChild);
        }

    }

    public class Footnote : COMObject
    {
        private readonly DocumentCore _document;
        private readonly FootnoteReference _reference;

        internal Footnote(DocumentCore document, FootnoteReference reference)
        {
            _document = document;
            _reference = reference;
        }

        internal override object Underlying => _reference;

        private W.Footnote Element => _document.MainPart.FootnotesPart?.Footnotes?.Elements<W.Footnote>()
            .FirstOrDefault(f => f.Id?.Value == _reference.Id?.Value);

        /// <summary>The footnote's text, after its mark and the space that follows it.</summary>
        public Range Range
        {
            get
            {
                var element = Element ?? throw new COMException("The object has been deleted.", unchecked((int)0x800A16C1));
                var story = _document.StoryOf(_document.MainPart.FootnotesPart, element, WdStoryType.wdFootnotesStory);
                var atoms = story.Atoms;
                int start = atoms.FindIndex(a => a.Element is FootnoteReferenceMark) + 1;
                if (start < atoms.Count && atoms[start].Char == ' ')
                {
                    start++;
                }

                return new Range(story, start, Math.Max(start, story.Length - 1));
            }
        }
    }

    #endregion

    #region Sections, headers and footers

    public class Sections : COMObject, IEnumerable<Section>
    {
        private readonly DocumentCore _document;
        private readonly int? _count;

        internal Sections(DocumentCore document, int? count = null)
        {
            _document = document;
            _count = count;
        }

        internal override object Underlying => this;

        private List<SectionProperties> Items => _document.Main.Root.Elements<W.Paragraph>()
            .Select(p => p.ParagraphProperties?.GetFirstChild<SectionProperties>())
            .Where(s => s != null)
            .Concat(_document.Main.Root.Elements<SectionProperties>())
            .ToList();

        public int Count => _count ?? Math.Max(1, Items.Count);

        public IEnumerator<Section> GetEnumerator()
        {
            var items = Items;
            if (items.Count == 0)
            {
                items.Add(null);
            }

            return items.Select(s => new Section(_document, s)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Section : COMObject
    {
        private readonly DocumentCore _document;
        private readonly SectionProperties _properties;

        internal Section(DocumentCore document, SectionProperties properties)
        {
            _document = document;
            _properties = properties;
        }

        internal override object Underlying => (object)_properties ?? _document;

        /// <summary>
        /// Word's Headers and Footers always hold the three kinds (primary, first page, even
        /// pages), reachable by WdHeaderFooterIndex even when one does not exist. This stub lists
        /// only the parts the section's properties reference, so Count may be 0 to 3 and the order
        /// follows the markup. A section without properties gets an empty collection.
        /// </summary>
        public HeadersFooters Headers => new HeadersFooters(_document, _properties?.Elements<HeaderReference>()
            .Select(r => (OpenXmlPart)_document.MainPart.GetPartById(r.Id)).ToList() ?? new List<OpenXmlPart>());

        public HeadersFooters Footers => new HeadersFooters(_document, _properties?.Elements<FooterReference>()
            .Select(r => (OpenXmlPart)_document.MainPart.GetPartById(r.Id)).ToList() ?? new List<OpenXmlPart>());
    }

    /// <summary>The headers (or footers) a section has.</summary>
    public class HeadersFooters : Wrappers<OpenXmlPart, HeaderFooter>
    {
        internal HeadersFooters(DocumentCore document, List<OpenXmlPart> parts)
            : base(parts, p => new HeaderFooter(document, p))
        {
        }

        public int Count => _items.Count;
    }

    public class HeaderFooter : COMObject
    {
        private readonly DocumentCore _document;
        private readonly OpenXmlPart _part;

        internal HeaderFooter(DocumentCore document, OpenXmlPart part)
        {
            _document = document;
            _part = part;
        }

        internal override object Underlying => _part;

        public Range Range
        {
            get
            {
                // The story type is always the primary header or footer story, even for a
                // first-page or even-page part. Word reports wdFirstPageHeaderStory,
                // wdEvenPagesHeaderStory and the footer counterparts for those.
                var story = _part is HeaderPart header
                    ? _document.StoryOf(header, header.Header, WdStoryType.wdPrimaryHeaderStory)
                    : _document.StoryOf(_part, ((FooterPart)_part).Footer, WdStoryType.wdPrimaryFooterStory);
                return new Range(story, 0, story.Length);
            }
        }
    }

    #endregion

    /// <summary>A PDF of plain lines of text (the stand-in's export; no layout).</summary>
    internal static class PlainPdf
    {
        public static void Write(string path, IEnumerable<string> paragraphs)
        {
            var lines = new List<string>();
            foreach (var paragraph in paragraphs)
            {
                var text = paragraph.Replace('\v', ' ').Replace('\t', ' ');
                do
                {
                    lines.Add(text.Length > 90 ? text.Substring(0, 90) : text);
                    text = text.Length > 90 ? text.Substring(90) : string.Empty;
                }
                while (text.Length > 0);
            }

            var pages = new List<List<string>>();
            for (int i = 0; i < Math.Max(1, lines.Count); i += 50)
            {
                pages.Add(lines.Skip(i).Take(50).ToList());
            }

            var encoding = Encoding.GetEncoding(1252, new EncoderReplacementFallback("?"), new DecoderReplacementFallback("?"));
            var objects = new List<byte[]>();
            int fontObject = 3 + pages.Count * 2;
            objects.Add(encoding.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(encoding.GetBytes("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (3 + i * 2) + " 0 R")) + "] /Count " + pages.Count + " >>"));
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add(encoding.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents " + (4 + i * 2)
                                               + " 0 R /Resources << /Font << /F1 " + fontObject + " 0 R >> >> >>"));
                var content = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
                foreach (var line in pages[i])
                {
                    content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                }

                content.Append("ET");
                var stream = encoding.GetBytes(content.ToString());
                objects.Add(encoding.GetBytes("<< /Length " + stream.Length + " >>\nstream\n").Concat(stream).Concat(encoding.GetBytes("\nendstream")).ToArray());
            }

            objects.Add(encoding.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));

            using (var file = new FileStream(path, FileMode.Create))
            {
                var offsets = new List<long>();
                void Put(string s)
                {
                    var bytes = encoding.GetBytes(s);
                    file.Write(bytes, 0, bytes.Length);
                }

                Put("%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(file.Position);
                    Put((i + 1) + " 0 obj\n");
                    file.Write(objects[i], 0, objects[i].Length);
                    Put("\nendobj\n");
                }

                long xref = file.Position;
                Put("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (var offset in offsets)
                {
                    Put(offset.ToString("D10") + " 00000 n \n");
                }

                Put("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            }
        }
    }
}
