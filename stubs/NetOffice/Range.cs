// Stand-in for Word and the NetOffice wrappers (not served here): Word's Range and Selection,
// with their font, shading, find/replace and the collections a range offers. A Range follows the
// edits of its document as Word's does. Changing the selection (SetRange, Range.Select,
// Collapse, Move, TypeText, Delete) is what the user does: it raises ContentControlOnEnter when
// the selection enters a content control, and WindowSelectionChange.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    public class Range : COMObject, ISpan
    {
        internal readonly Story Story;
        private Find _find;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            SpanStart = story.Clamp(start);
            SpanEnd = Math.Max(SpanStart, story.Clamp(end));
            story.Track(this);
        }

        internal int SpanStart { get; set; }

        internal int SpanEnd { get; set; }

        int ISpan.SpanStart
        {
            get => SpanStart;
            set => SpanStart = value;
        }

        int ISpan.SpanEnd
        {
            get => SpanEnd;
            set => SpanEnd = value;
        }

        internal override object Underlying => this;

        /// <summary>The story and span of an argument that is a Range or a Selection.</summary>
        internal static (Story Story, int Start, int End) SpanOfArgument(object range)
        {
            switch (range)
            {
                case Range r:
                    return (r.Story, r.SpanStart, r.SpanEnd);
                case Selection s:
                    return (s.Core.Story, s.Core.SpanStart, s.Core.SpanEnd);
                default:
                    throw new ArgumentException("A Range or a Selection is expected.", nameof(range));
            }
        }

        public int Start => SpanStart;

        public int End => SpanEnd;

        /// <summary>The text; setting it replaces the range's content, and the range then holds the new text.</summary>
        public string Text
        {
            get => Story.Text(SpanStart, SpanEnd);
            set
            {
                Story.Delete(SpanStart, SpanEnd);
                int start = SpanStart;
                int added = Story.InsertText(start, value);
                SpanStart = start;
                SpanEnd = start + added;
            }
        }

        public int StoryLength => Story.Length;

        public Document Document => new Document(Story.Document);

        public Font Font => new Font(Story, SpanStart, SpanEnd);

        public Shading Shading => new Shading(Story, SpanStart, SpanEnd);

        public Find Find => _find ?? (_find = new Find(this));

        public ContentControls ContentControls => new ContentControls(Story, Story.Within<SdtElement>(SpanStart, SpanEnd));

        public Paragraphs Paragraphs => new Paragraphs(Story, Story.Touching<W.Paragraph>(SpanStart, SpanEnd));

        public Hyperlinks Hyperlinks => new Hyperlinks(Story, Story.Touching<W.Hyperlink>(SpanStart, SpanEnd));

        public Bookmarks Bookmarks => new Bookmarks(Story, SpanStart, SpanEnd);

        public Characters Characters => new Characters(Text.Length);

        public Words Words => new Words(Regex.Matches(Text, @"\w+\s*|[^\w\s]\s*|\r").Count);

        public Sentences Sentences => new Sentences(Regex.Matches(Text, @"[^.!?\r]+[.!?]*\s*|\r").Count);

        public Sections Sections => new Sections(Story.Document, Story.Within<SectionProperties>(SpanStart, SpanEnd).Count + 1);

        public InlineShapes InlineShapes => new InlineShapes(Story.Within<Drawing>(SpanStart, SpanEnd)
            .Where(d => d.Inline != null).Select(d => new InlineShape(d)).ToList());

        public ShapeRange ShapeRange => new ShapeRange(Story.Within<OpenXmlElement>(SpanStart, SpanEnd)
            .Where(e => (e is Drawing d && d.Anchor != null) || e is Picture || e is AlternateContent).Select(e => new Shape(e)).ToList());

        /// <summary>The range as flat OPC XML (pkg:package) of a document holding only it.</summary>
        public string WordOpenXML => Packages.RangeFlatOpc(Story, SpanStart, SpanEnd);

        /// <summary>
        /// Replaces the range with the body of a flat OPC package (or a w:document): the first
        /// paragraph joins the text before the range, the last one the text after it (so
        /// range.InsertXML(range.WordOpenXML) changes nothing). The range then holds what was
        /// inserted.
        /// </summary>
        public void InsertXML(string XML)
        {
            Packages.InsertXml(this, XML);
        }

        /// <summary>Adds text after the range; the range grows to hold it.</summary>
        public void InsertAfter(string Text)
        {
            int start = SpanStart;
            bool toEnd = SpanEnd >= Story.Length;
            int at = Math.Min(SpanEnd, Story.Length - 1);
            int added = Story.InsertText(at, Text);
            SpanStart = start;
            SpanEnd = toEnd ? Story.Length : at + added;
        }

        /// <summary>Replaces the range with a paragraph mark.</summary>
        public void InsertParagraph()
        {
            Text = "\r";
        }

        /// <summary>Deletes the range (a collapsed one: the character after it).</summary>
        public int Delete()
        {
            return DeleteSpan(Story, SpanStart, SpanEnd);
        }

        internal static int DeleteSpan(Story story, int start, int end)
        {
            if (start == end)
            {
                if (start >= story.Length - 1 || story.Atoms[start].Kind != AtomKind.Char)
                {
                    return 0;
                }

                end = start + 1;
            }

            int before = story.Length;
            story.Delete(start, end);
            return before == story.Length ? 0 : 1;
        }

        /// <summary>Selects the range (the user selecting it).</summary>
        public void Select()
        {
            Story.Document.Window.Select(Story, SpanStart, SpanEnd);
        }
    }

    public class Selection : COMObject
    {
        internal readonly WindowCore Window;

        internal Selection(WindowCore window)
        {
            Window = window;
        }

        internal SelectionCore Core => Window.Selection;

        internal override object Underlying => Window.Selection;

        public Application Application => new Application(Window.Application);

        public Document Document => new Document(Window.Document);

        public Range Range => new Range(Core.Story, Core.SpanStart, Core.SpanEnd);

        public int Start => Core.SpanStart;

        public int End => Core.SpanEnd;

        public WdStoryType StoryType => Core.Story.Type;

        /// <summary>
        /// Word can also report other selection types, such as wdNoSelection, wdSelectionColumn,
        /// wdSelectionShape or wdSelectionInlineShape; this stub gives only wdSelectionIP for a
        /// collapsed selection and wdSelectionNormal for any other, even when a shape or a table
        /// column is selected.
        /// </summary>
        public WdSelectionType Type => Core.SpanStart == Core.SpanEnd ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;

        public string Text => Core.Story.Text(Core.SpanStart, Core.SpanEnd);

        public Paragraphs Paragraphs => Range.Paragraphs;

        public ContentControls ContentControls => Range.ContentControls;

        public Tables Tables => new Tables(Core.Story, Core.Story.Touching<W.Table>(Core.SpanStart, Core.SpanEnd)
            .Where(t => !t.Ancestors<W.Table>().Any()).ToList());

        public Comments Comments => new Comments(Core.Story.Atoms.Skip(Core.SpanStart).Take(Core.SpanEnd - Core.SpanStart).Count(a => a.Element is CommentReference));

        /// <summary>Selects [start, end) (the user moving the selection).</summary>
        public void SetRange(int start, int end)
        {
            Window.Select(Core.Story, start, end);
        }

        /// <summary>Deletes the selection (a collapsed one: the next character), as the Delete key does.</summary>
        public int Delete()
        {
            int deleted = Range.DeleteSpan(Core.Story, Core.SpanStart, Core.SpanEnd);
            Window.Select(Core.Story, Core.SpanStart, Core.SpanStart);
            return deleted;
        }

        /// <summary>Types text over the selection, as the user does; the caret ends after it.</summary>
        public void TypeText(string Text)
        {
            var story = Core.Story;
            story.Delete(Core.SpanStart, Core.SpanEnd);
            int start = Core.SpanStart;
            int added = story.InsertText(start, Text);
            Window.Select(story, start + added, start + added);
        }

        public void TypeParagraph()
        {
            TypeText("\r");
        }

        /// <summary>Adds text after the selection, which grows to hold it.</summary>
        public void InsertAfter(string Text)
        {
            int start = Core.SpanStart;
            int at = Math.Min(Core.SpanEnd, Core.Story.Length - 1);
            int added = Core.Story.InsertText(at, Text);
            Core.SpanStart = start;
            Core.SpanEnd = at + added;
        }

        /// <summary>Adds text before the selection, which grows to hold it.</summary>
        public void InsertBefore(string Text)
        {
            int start = Core.SpanStart;
            Core.Story.InsertText(start, Text);
            Core.SpanStart = start;
        }

        public void Collapse(object Direction)
        {
            bool toEnd = Direction != null && Direction != System.Type.Missing && Convert.ToInt32(Direction) == (int)WdCollapseDirection.wdCollapseEnd;
            int position = toEnd ? Core.SpanEnd : Core.SpanStart;
            Window.Select(Core.Story, position, position);
        }

        public int Move()
        {
            return Move(WdUnits.wdCharacter, 1);
        }

        /// <summary>Collapses the selection and moves the caret by characters (a collapse counts as one).</summary>
        public int Move(object Unit, object Count)
        {
            // Unit is ignored here: the caret always moves by characters, while Word's
            // Selection.Move moves by the unit given, such as wdWord or wdParagraph.
            int count = Count == null || Count == System.Type.Missing ? 1 : Convert.ToInt32(Count);
            int position;
            if (Core.SpanStart != Core.SpanEnd)
            {
                position = count >= 0 ? Core.SpanEnd : Core.SpanStart;
                count -= Math.Sign(count);
            }
            else
            {
                position = Core.SpanStart;
            }

            int target = Math.Max(0, Math.Min(position + count, Core.Story.Length - 1));
            Window.Select(Core.Story, target, target);
            return target - position;
        }
    }

    /// <summary>A wrapper of a span of a story (its bookmarks, the formatting of its runs).</summary>
    public abstract class StorySpan : COMObject
    {
        private protected readonly Story _story;
        private protected readonly int _start;
        private protected readonly int _end;

        private protected StorySpan(Story story, int start, int end)
        {
            _story = story;
            _start = start;
            _end = end;
        }

        internal override object Underlying => this;

        /// <summary>The value of the range's runs, or 9999999 (wdUndefined) when they differ.</summary>
        private protected T Read<T>(Func<RunProperties, T> read, T none)
        {
            var runs = _story.Runs(_start, _end);
            if (runs.Count == 0)
            {
                return none;
            }

            var values = runs.Select(r => read(r.RunProperties)).Distinct().ToList();
            return values.Count == 1 ? values[0] : (T)Enum.ToObject(typeof(T), 9999999);
        }

        private protected void Write(Action<RunProperties> write)
        {
            foreach (var run in _story.Runs(_start, _end))
            {
                write(Markup.RunPropertiesOf(run));
            }

            _story.Invalidate();
            _story.Document?.MarkChanged();
        }
    }

    public class Font : StorySpan
    {
        internal Font(Story story, int start, int end)
            : base(story, start, end)
        {
        }

        public WdColor Color
        {
            get => Read(p => Markup.ColorFromHex(p?.Color?.Val?.Value), WdColor.wdColorAutomatic);
            set => Write(p => p.Color = value == WdColor.wdColorAutomatic ? null : new W.Color { Val = Markup.HexFromColor(value) });
        }

        public WdUnderline Underline
        {
            get => Read(p => p?.Underline?.Val == null ? WdUnderline.wdUnderlineNone : Markup.FromOpenXml(p.Underline.Val.Value), WdUnderline.wdUnderlineNone);
            set => Write(p =>
            {
                if (p.Underline == null)
                {
                    p.Underline = new Underline();
                }

                p.Underline.Val = Markup.ToOpenXml(value);
            });
        }

        public WdColor UnderlineColor
        {
            get => Read(p => Markup.ColorFromHex(p?.Underline?.Color?.Value), WdColor.wdColorAutomatic);
            set => Write(p =>
            {
                if (p.Underline == null)
                {
                    p.Underline = new Underline { Val = UnderlineValues.None };
                }

                p.Underline.Color = value == WdColor.wdColorAutomatic ? null : (StringValue)Markup.HexFromColor(value);
            });
        }
    }

    public class Shading : StorySpan
    {
        internal Shading(Story story, int start, int end)
            : base(story, start, end)
        {
        }

        public WdColor BackgroundPatternColor
        {
            get => Read(p => Markup.ColorFromHex(p?.Shading?.Fill?.Value), WdColor.wdColorAutomatic);
            set => Write(p => p.Shading = value == WdColor.wdColorAutomatic
                ? null
                : new W.Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = Markup.HexFromColor(value) });
        }
    }

    public class Find : COMObject
    {
        private readonly Range _range;

        internal Find(Range range)
        {
            _range = range;
        }

        internal override object Underlying => this;

        /// <summary>
        /// Finds plain text in the range. Without replacing, the range becomes the first match;
        /// with wdReplaceOne / wdReplaceAll the matches are replaced.
        /// </summary>
        public bool Execute(object FindText, object MatchCase, object MatchWholeWord, object MatchWildcards, object MatchSoundsLike,
            object MatchAllWordForms, object Forward, object Wrap, object Format, object ReplaceWith, object Replace)
        {
            // Only FindText, MatchCase, MatchWholeWord, ReplaceWith and Replace are read.
            // MatchWildcards, MatchSoundsLike, MatchAllWordForms, Forward, Wrap and Format are
            // ignored, while Word honours them, for example with wildcard patterns or by wrapping
            // past the range. Special codes such as ^p in FindText or ReplaceWith are taken
            // literally here, while Word reads them as a paragraph mark.
            string what = FindText as string;
            if (string.IsNullOrEmpty(what))
            {
                return false;
            }

            var comparison = MatchCase is bool matchCase && matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            bool wholeWord = MatchWholeWord is bool whole && whole;
            var mode = Replace == null || Replace == Type.Missing ? WdReplace.wdReplaceNone : (WdReplace)Convert.ToInt32(Replace);

            var story = _range.Story;
            var positions = new List<int>();
            var text = new System.Text.StringBuilder();
            var atoms = story.Atoms;
            for (int i = _range.SpanStart; i < Math.Min(_range.SpanEnd, atoms.Count); i++)
            {
                if (atoms[i].Kind == AtomKind.Char || atoms[i].Kind == AtomKind.Mark)
                {
                    positions.Add(i);
                    text.Append(atoms[i].Char);
                }
            }

            var content = text.ToString();
            var matches = new List<(int Start, int End)>();
            for (int at = content.IndexOf(what, comparison); at >= 0; at = content.IndexOf(what, at + what.Length, comparison))
            {
                bool boundary = !wholeWord || ((at == 0 || !char.IsLetterOrDigit(content[at - 1]))
                                               && (at + what.Length >= content.Length || !char.IsLetterOrDigit(content[at + what.Length])));
                if (boundary)
                {
                    matches.Add((positions[at], positions[at + what.Length - 1] + 1));
                }
            }

            if (matches.Count == 0)
            {
                return false;
            }

            if (mode == WdReplace.wdReplaceNone)
            {
                _range.SpanStart = matches[0].Start;
                _range.SpanEnd = matches[0].End;
                return true;
            }

            if (mode == WdReplace.wdReplaceOne)
            {
                matches.RemoveRange(1, matches.Count - 1);
            }

            string with = ReplaceWith as string ?? string.Empty;
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                var found = new Range(story, matches[i].Start, matches[i].End);
                found.Text = with;
                story.Untrack(found);
            }

            return true;
        }
    }

    /// <summary>A collection of the range that the stand-in only counts.</summary>
    public abstract class Counted : COMObject
    {
        private protected Counted(int count)
        {
            Count = count;
        }

        internal override object Underlying => this;

        public int Count { get; }
    }

    public class Characters : Counted
    {
        internal Characters(int count)
            : base(count)
        {
        }
    }

    public class Words : Counted
    {
        internal Words(int count)
            : base(count)
        {
        }
    }

    public class Sentences : Counted
    {
        internal Sentences(int count)
            : base(count)
        {
        }
    }

    public class Comments : Counted
    {
        internal Comments(int count)
            : base(count)
        {
        }
    }

    public class InlineShapes : Wrappers<InlineShape, InlineShape>
    {
        internal InlineShapes(List<InlineShape> items)
            : base(items, s => s)
        {
        }
    }

    /// <summary>
    /// Word's InlineShape has members such as Width, Height and Range; this stub only keeps the
    /// element and exposes none of them.
    /// </summary>
    public class InlineShape : COMObject
    {
        private readonly OpenXmlElement _element;

        internal InlineShape(OpenXmlElement element)
        {
            _element = element;
        }

        internal override object Underlying => _element;
    }

    public class ShapeRange : Wrappers<Shape, Shape>
    {
        internal ShapeRange(List<Shape> items)
            : base(items, s => s)
        {
        }
    }

    /// <summary>
    /// Word's Shape has members such as Name, Left, Top, Width and Height; this stub only keeps the
    /// element and exposes none of them.
    /// </summary>
    public class Shape : COMObject
    {
        private readonly OpenXmlElement _element;

        internal Shape(OpenXmlElement element)
        {
            _element = element;
        }

        internal override object Underlying => _element;
    }
}
