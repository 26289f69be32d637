// Stand-in for Word and the NetOffice wrappers (not served here): Word's text positions over
// the WordprocessingML of one story (the main text, a footnote, a header or a footer).
// Positions count characters as Word does: every character of the text, one for each paragraph
// mark ("\r"), tab, break, footnote mark or inline object, and one for each start and each end of
// a content control (those two count in positions but give no character in Text). Hyperlinks and
// bookmarks take no position. Ranges and selections follow the edits as Word's do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    internal enum AtomKind
    {
        Char,
        Mark,
        SdtStart,
        SdtEnd
    }

    internal struct Atom
    {
        public AtomKind Kind;
        public OpenXmlElement Element;
        public int Offset;
        public char Char;
    }

    /// <summary>A start and end that follow the edits of their story (ranges, selections).</summary>
    internal interface ISpan
    {
        int SpanStart { get; set; }
        int SpanEnd { get; set; }
    }

    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        public new bool Equals(object x, object y) => ReferenceEquals(x, y);

        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }

    internal sealed class Story
    {
        private readonly List<WeakReference> _spans = new List<WeakReference>();
        private List<Atom> _atoms;
        private Dictionary<object, (int Start, int End)> _elementSpans;

        public Story(DocumentCore document, OpenXmlPart part, OpenXmlElement root, WdStoryType type)
        {
            Document = document;
            Part = part;
            Root = root;
            Type = type;
        }

        public DocumentCore Document { get; }
        public OpenXmlPart Part { get; }
        public OpenXmlElement Root { get; }
        public WdStoryType Type { get; }

        public List<Atom> Atoms
        {
            get
            {
                if (_atoms == null)
                {
                    Build();
                }

                return _atoms;
            }
        }

        public int Length => Atoms.Count;

        public void Invalidate()
        {
            _atoms = null;
            _elementSpans = null;
        }

        public void Track(ISpan span)
        {
            _spans.RemoveAll(w => !w.IsAlive);
            _spans.Add(new WeakReference(span));
        }

        public List<ISpan> LiveSpans()
        {
            return _spans.Select(w => w.Target as ISpan).Where(x => x != null).ToList();
        }

        public void Untrack(ISpan span)
        {
            _spans.RemoveAll(w => !w.IsAlive || ReferenceEquals(w.Target, span));
        }

        public bool Contains(OpenXmlElement element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (ReferenceEquals(e, Root))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Positions of an element: from its first position to the one after its last.</summary>
        public (int Start, int End) SpanOf(OpenXmlElement element)
        {
            if (_elementSpans == null)
            {
                Build();
            }

            return _elementSpans.TryGetValue(element, out var span) ? span : (-1, -1);
        }

        public string Text(int start, int end)
        {
            var atoms = Atoms;
            var text = new StringBuilder();
            for (int i = Math.Max(0, start); i < Math.Min(end, atoms.Count); i++)
            {
                if (atoms[i].Kind == AtomKind.Char || atoms[i].Kind == AtomKind.Mark)
                {
                    text.Append(atoms[i].Char);
                }
            }

            return text.ToString();
        }

        public int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, Length));
        }

        #region Building the positions

        private void Build()
        {
            var atoms = new List<Atom>();
            var spans = new Dictionary<object, (int, int)>(ReferenceComparer.Instance);
            Walk(Root, atoms, spans);
            _atoms = atoms;
            _elementSpans = spans;
        }

        private static void Walk(OpenXmlElement element, List<Atom> atoms, Dictionary<object, (int, int)> spans)
        {
            int start = atoms.Count;
            switch (element)
            {
                case W.Paragraph paragraph:
                    foreach (var child in paragraph.ChildElements)
                    {
                        Walk(child, atoms, spans);
                    }

                    atoms.Add(new Atom { Kind = AtomKind.Mark, Element = paragraph, Char = '\r' });
                    break;
                case SdtElement sdt:
                    atoms.Add(new Atom { Kind = AtomKind.SdtStart, Element = sdt });
                    var content = Markup.ContentOf(sdt);
                    if (content != null)
                    {
                        Walk(content, atoms, spans);
                    }

                    atoms.Add(new Atom { Kind = AtomKind.SdtEnd, Element = sdt });
                    break;
                case Run run:
                    foreach (var child in run.ChildElements)
                    {
                        int childStart = atoms.Count;
                        if (child is Text text)
                        {
                            for (int i = 0; i < text.Text.Length; i++)
                            {
                                atoms.Add(new Atom { Kind = AtomKind.Char, Element = text, Offset = i, Char = text.Text[i] });
                            }
                        }
                        else
                        {
                            char? c = Markup.CharOf(child);
                            if (c.HasValue)
                            {
                                atoms.Add(new Atom { Kind = AtomKind.Char, Element = child, Char = c.Value });
                            }
                        }

                        spans[child] = (childStart, atoms.Count);
                    }

                    break;
                default:
                    if (!Markup.IsWithoutText(element))
                    {
                        foreach (var child in element.ChildElements)
                        {
                            Walk(child, atoms, spans);
                        }
                    }

                    break;
            }

            spans[element] = (start, atoms.Count);
        }

        #endregion

        #region Splitting

        /// <summary>
        /// The place of position p in the markup: before the element holding the p-th position
        /// (a run split there when needed), at the end of a paragraph for its mark, before a
        /// content control for its start and at the end of its content for its end.
        /// </summary>
        public (OpenXmlElement Parent, OpenXmlElement Before) Gap(int p)
        {
            var atoms = Atoms;
            if (p >= atoms.Count)
            {
                p = atoms.Count - 1;
            }

            if (p < 0)
            {
                return (Root, Root.ChildElements.FirstOrDefault(c => !Markup.IsProperties(c)));
            }

            var atom = atoms[p];
            switch (atom.Kind)
            {
                case AtomKind.Mark:
                    return (atom.Element, null);
                case AtomKind.SdtStart:
                    return (atom.Element.Parent, atom.Element);
                case AtomKind.SdtEnd:
                    return (Markup.ContentOf((SdtElement)atom.Element), null);
            }

            var element = atom.Element;
            if (element is Text text && atom.Offset > 0)
            {
                var rest = new Text(text.Text.Substring(atom.Offset)) { Space = SpaceProcessingModeValues.Preserve };
                text.Text = text.Text.Substring(0, atom.Offset);
                text.Space = SpaceProcessingModeValues.Preserve;
                text.InsertAfterSelf(rest);
                element = rest;
                Invalidate();
            }

            if (element.Parent is Run run)
            {
                if (element.ElementsBefore().Any(e => !Markup.IsProperties(e)))
                {
                    var right = Markup.ShallowClone(run);
                    foreach (var moved in element.ElementsAfter().ToList().Prepend(element))
                    {
                        moved.Remove();
                        right.AppendChild(moved);
                    }

                    run.InsertAfterSelf(right);
                    Invalidate();
                    return (right.Parent, right);
                }

                return (run.Parent, run);
            }

            return (element.Parent, element);
        }

        /// <summary>
        /// Splits the paragraph holding the gap: what precedes the gap goes into a new paragraph
        /// (with the same paragraph properties) placed before it; the gap is then at the start of
        /// the old paragraph, whose mark stays. Returns the new paragraph.
        /// </summary>
        public W.Paragraph SplitParagraph(OpenXmlElement parent, OpenXmlElement before)
        {
            var paragraph = parent as W.Paragraph ?? parent.Ancestors<W.Paragraph>().First();
            var (_, reference) = Lift((parent, before), paragraph);
            var left = (W.Paragraph)Markup.ShallowClone(paragraph);
            MoveBefore(paragraph, reference, left);
            paragraph.InsertBeforeSelf(left);
            Invalidate();
            return left;
        }

        private static void MoveBefore(OpenXmlElement from, OpenXmlElement reference, OpenXmlElement to)
        {
            foreach (var child in from.ChildElements.TakeWhile(c => !ReferenceEquals(c, reference)).Where(c => !Markup.IsProperties(c)).ToList())
            {
                child.Remove();
                to.AppendChild(child);
            }
        }

        /// <summary>
        /// Brings a gap up to the given ancestor container, splitting the inline containers
        /// (hyperlinks, content controls) between them.
        /// </summary>
        private (OpenXmlElement Parent, OpenXmlElement Before) Lift((OpenXmlElement Parent, OpenXmlElement Before) gap, OpenXmlElement ancestor)
        {
            var (container, reference) = gap;
            while (!ReferenceEquals(container, ancestor))
            {
                OpenXmlElement unit = Markup.IsSdtContent(container) ? container.Parent : container;
                var contentChildren = container.ChildElements.Where(c => !Markup.IsProperties(c)).ToList();
                int index = reference == null ? contentChildren.Count : contentChildren.IndexOf(reference);
                if (index <= 0)
                {
                    reference = unit;
                }
                else if (index >= contentChildren.Count)
                {
                    reference = unit.NextSibling();
                }
                else
                {
                    OpenXmlElement leftUnit = Markup.ShallowClone(unit);
                    if (unit != container)
                    {
                        Markup.NewSdtId(leftUnit as SdtElement);
                        var leftContent = Markup.ShallowClone(container);
                        MoveBefore(container, reference, leftContent);
                        leftUnit.AppendChild(leftContent);
                    }
                    else
                    {
                        MoveBefore(unit, reference, leftUnit);
                    }

                    unit.InsertBeforeSelf(leftUnit);
                    reference = unit;
                }

                container = unit.Parent;
            }

            Invalidate();
            return (container, reference);
        }

        /// <summary>Makes sure inline content can go at the gap (a paragraph is added in a block container).</summary>
        private static (OpenXmlElement Parent, OpenXmlElement Before) EnsureInline((OpenXmlElement Parent, OpenXmlElement Before) gap)
        {
            if (gap.Parent is W.Paragraph || gap.Parent.Ancestors<W.Paragraph>().Any())
            {
                return gap;
            }

            var paragraph = new W.Paragraph();
            Insert(gap, paragraph);
            return (paragraph, null);
        }

        private static void Insert((OpenXmlElement Parent, OpenXmlElement Before) gap, OpenXmlElement element)
        {
            if (gap.Before != null)
            {
                gap.Before.InsertBeforeSelf(element);
            }
            else
            {
                var sectionProperties = gap.Parent.ChildElements.LastOrDefault() as SectionProperties;
                if (sectionProperties != null)
                {
                    sectionProperties.InsertBeforeSelf(element);
                }
                else
                {
                    gap.Parent.AppendChild(element);
                }
            }
        }

        #endregion

        #region Editing

        /// <summary>
        /// Runs a change of the markup and moves the tracked ranges: a start stays before the
        /// position it stood before, an end after the position it stood after; deleted positions
        /// close up.
        /// </summary>
        public void Mutate(Action change)
        {
            var old = Atoms;
            change();
            Invalidate();
            var now = Atoms;
            var index = new Dictionary<AtomKey, int>();
            for (int i = 0; i < now.Count; i++)
            {
                index[new AtomKey(now[i])] = i;
            }

            var map = new int[old.Count];
            for (int i = 0; i < old.Count; i++)
            {
                map[i] = index.TryGetValue(new AtomKey(old[i]), out int j) ? j : -1;
            }

            int MapStart(int p)
            {
                for (int i = Math.Max(0, p); i < map.Length; i++)
                {
                    if (map[i] >= 0) return map[i];
                }

                return now.Count;
            }

            int MapEnd(int p)
            {
                for (int i = Math.Min(p, map.Length) - 1; i >= 0; i--)
                {
                    if (map[i] >= 0) return map[i] + 1;
                }

                return 0;
            }

            foreach (var weak in _spans.ToList())
            {
                if (!(weak.Target is ISpan span))
                {
                    continue;
                }

                int start = MapStart(span.SpanStart);
                int end = span.SpanEnd == span.SpanStart ? start : Math.Max(start, MapEnd(span.SpanEnd));
                span.SpanStart = start;
                span.SpanEnd = end;
            }

            Document?.MarkChanged();
        }

        /// <summary>Inserts text at a position; "\r" makes paragraphs. Returns the positions added.</summary>
        public int InsertText(int position, string text)
        {
            text = (text ?? string.Empty).Replace("\r\n", "\r").Replace('\n', '\r');
            if (text.Length == 0)
            {
                return 0;
            }

            int before = Length;
            var gap = Gap(position);
            var properties = Markup.NeighbourRunProperties(gap);
            Mutate(() =>
            {
                var place = EnsureInline(gap);
                var segments = text.Split('\r');
                for (int i = 0; i < segments.Length; i++)
                {
                    if (i > 0)
                    {
                        SplitParagraph(place.Parent, place.Before);
                    }

                    var run = Markup.MakeRun(segments[i], properties);
                    if (run != null)
                    {
                        Insert(place, run);
                    }
                }
            });
            return Length - before;
        }

        /// <summary>Inserts a run made elsewhere (a footnote mark) at a position.</summary>
        public void InsertRun(int position, Run run)
        {
            var gap = Gap(position);
            Mutate(() => Insert(EnsureInline(gap), run));
        }

        /// <summary>
        /// Deletes the positions [start, end): runs and whole elements go, paragraph marks join
        /// their paragraph to the next one. The last paragraph mark of the story and a lone start
        /// or end of a content control stay. Content controls removed whole raise
        /// ContentControlBeforeDelete first (not when InsertXML replaces them).
        /// </summary>
        public void Delete(int start, int end, bool raiseEvents = true)
        {
            int last = Length - 1;
            end = Math.Min(end, last);
            // An empty or reversed span deletes nothing here, whereas Word's Range.Delete on a
            // collapsed range removes the character after it.
            if (start >= end || start < 0)
            {
                return;
            }

            var deleted = Atoms.Skip(start).Take(end - start)
                .Where(a => a.Kind == AtomKind.SdtStart)
                .Select(a => (SdtElement)a.Element)
                .Where(sdt => SpanOf(sdt).End <= end)
                .ToList();
            if (deleted.Count > 0 && Document != null && raiseEvents)
            {
                var range = new Range(this, start, end);
                foreach (var sdt in deleted)
                {
                    Document.OnContentControlBeforeDelete(sdt, this);
                }

                start = range.SpanStart;
                end = Math.Min(range.SpanEnd, Length - 1);
                Untrack(range);
                if (start >= end)
                {
                    return;
                }
            }

            Gap(end);
            Gap(start);
            var removedFootnotes = new List<string>();
            var bookmarks = Root.Descendants<BookmarkStart>().Where(b =>
            {
                var end2 = Root.Descendants<BookmarkEnd>().FirstOrDefault(x => x.Id?.Value == b.Id?.Value);
                return end2 != null && SpanOf(b).Start >= start && SpanOf(end2).Start <= end;
            }).ToList();
            Mutate(() =>
            {
                foreach (var bookmark in bookmarks)
                {
                    foreach (var bookmarkEnd in Root.Descendants<BookmarkEnd>().Where(x => x.Id?.Value == bookmark.Id?.Value).ToList())
                    {
                        bookmarkEnd.Remove();
                    }

                    bookmark.Remove();
                }

                var marks = new List<W.Paragraph>();
                RemoveWithin(Root, start, end, marks, removedFootnotes);
                for (int i = marks.Count - 1; i >= 0; i--)
                {
                    var paragraph = marks[i];
                    if (paragraph.Parent == null)
                    {
                        continue;
                    }

                    var next = paragraph.NextSibling();
                    var between = new List<OpenXmlElement>();
                    while (next != null && !(next is W.Paragraph) && Markup.IsZeroWidth(next))
                    {
                        between.Add(next);
                        next = next.NextSibling();
                    }

                    if (next is W.Paragraph nextParagraph)
                    {
                        var first = nextParagraph.ChildElements.FirstOrDefault(c => !Markup.IsProperties(c));
                        foreach (var child in paragraph.ChildElements.Where(c => !Markup.IsProperties(c)).Concat(between).ToList())
                        {
                            child.Remove();
                            if (first != null)
                            {
                                first.InsertBeforeSelf(child);
                            }
                            else
                            {
                                nextParagraph.AppendChild(child);
                            }
                        }

                        paragraph.Remove();
                    }
                }

                Markup.RemoveOrphanBookmarks(Root);
            });

            if (removedFootnotes.Count > 0)
            {
                Document?.RemoveFootnotes(removedFootnotes);
            }
        }

        private void RemoveWithin(OpenXmlElement element, int start, int end, List<W.Paragraph> marks, List<string> footnotes)
        {
            foreach (var child in element.ChildElements.ToList())
            {
                var (s, e) = SpanOf(child);
                if (s < 0 || e <= start || s >= end || s == e)
                {
                    continue;
                }

                if (s >= start && e <= end && Deletable(child))
                {
                    footnotes.AddRange(child.Descendants<FootnoteReference>().Select(f => f.Id?.Value.ToString()));
                    child.Remove();
                    continue;
                }

                if (child is Run run)
                {
                    // A run reaching over a boundary is split there already; the parts of a run
                    // inside the range are its content elements.
                    foreach (var part in run.ChildElements.ToList())
                    {
                        var (ps, pe) = SpanOf(part);
                        if (ps >= start && pe <= end && ps < pe)
                        {
                            if (part is FootnoteReference reference)
                            {
                                footnotes.Add(reference.Id?.Value.ToString());
                            }

                            part.Remove();
                        }
                    }

                    continue;
                }

                RemoveWithin(child, start, end, marks, footnotes);
                if (child is W.Paragraph paragraph && child.Parent != null && e - 1 >= start && e - 1 < end)
                {
                    marks.Add(paragraph);
                }
            }
        }

        private bool Deletable(OpenXmlElement element)
        {
            switch (element)
            {
                case W.Paragraph paragraph:
                    var next = paragraph.ElementsAfter().FirstOrDefault(e => !Markup.IsZeroWidth(e) && !(e is SectionProperties));
                    return next is W.Paragraph || next is W.Table || next is SdtBlock;
                case TableRow _:
                case TableCell _:
                case SdtCell _:
                case SdtRow _:
                    return false;
                default:
                    return !Markup.IsProperties(element) && !Markup.IsSdtContent(element);
            }
        }

        /// <summary>
        /// Puts block elements at a position, as Word's InsertXML does: the first paragraph's
        /// content joins the text before the position, the last paragraph's content the text
        /// after it (its mark is the one already there); the blocks between come whole. A
        /// paragraph left empty takes the formatting of the one joining it. Returns the positions
        /// added.
        /// </summary>
        public int InsertBlocks(int position, IList<OpenXmlElement> blocks)
        {
            int before = Length;
            if (blocks.Count == 0)
            {
                return 0;
            }

            var gap = Gap(position);
            Mutate(() =>
            {
                var paragraph = gap.Parent as W.Paragraph ?? gap.Parent.Ancestors<W.Paragraph>().FirstOrDefault();
                if (paragraph == null)
                {
                    foreach (var block in blocks)
                    {
                        Insert(gap, block);
                    }

                    return;
                }

                if (blocks.Count == 1 && blocks[0] is W.Paragraph single)
                {
                    bool empty = !Markup.HasContent(paragraph);
                    foreach (var child in single.ChildElements.Where(c => !Markup.IsProperties(c)).ToList())
                    {
                        child.Remove();
                        Insert(gap, child);
                    }

                    if (empty)
                    {
                        Markup.SetParagraphProperties(paragraph, single.ParagraphProperties);
                    }

                    return;
                }

                var left = SplitParagraph(gap.Parent, gap.Before);
                int first = 0;
                int last = blocks.Count - 1;
                if (blocks[0] is W.Paragraph firstParagraph)
                {
                    bool leftEmpty = !Markup.HasContent(left);
                    foreach (var child in firstParagraph.ChildElements.Where(c => !Markup.IsProperties(c)).ToList())
                    {
                        child.Remove();
                        left.AppendChild(child);
                    }

                    if (leftEmpty)
                    {
                        Markup.SetParagraphProperties(left, firstParagraph.ParagraphProperties);
                    }

                    first = 1;
                }
                else if (!Markup.HasContent(left))
                {
                    left.Remove();
                }

                if (last >= first && blocks[last] is W.Paragraph lastParagraph)
                {
                    bool rightEmpty = !Markup.HasContent(paragraph);
                    var firstChild = paragraph.ChildElements.FirstOrDefault(c => !Markup.IsProperties(c));
                    foreach (var child in lastParagraph.ChildElements.Where(c => !Markup.IsProperties(c)).ToList())
                    {
                        child.Remove();
                        if (firstChild != null)
                        {
                            firstChild.InsertBeforeSelf(child);
                        }
                        else
                        {
                            paragraph.AppendChild(child);
                        }
                    }

                    if (rightEmpty)
                    {
                        Markup.SetParagraphProperties(paragraph, lastParagraph.ParagraphProperties);
                    }

                    last--;
                }

                for (int i = first; i <= last; i++)
                {
                    paragraph.InsertBeforeSelf(blocks[i]);
                }
            });
            return Length - before;
        }

        /// <summary>
        /// Puts [start, end) into a wrapper: an inline one (hyperlink, content control in a
        /// paragraph) or, for whole paragraphs, a block content control.
        /// </summary>
        public OpenXmlElement Wrap(int start, int end, Func<bool, (OpenXmlElement Wrapper, OpenXmlElement Holder)> make, bool blockAllowed)
        {
            var atoms = Atoms;
            W.Paragraph startParagraph = ParagraphAt(start);
            W.Paragraph endParagraph = ParagraphAt(Math.Max(start, end - 1));
            bool block = blockAllowed && end > start && (!ReferenceEquals(startParagraph, endParagraph) || atoms[end - 1].Kind == AtomKind.Mark)
                         && startParagraph != null && endParagraph != null && ReferenceEquals(startParagraph.Parent, endParagraph.Parent);
            var (wrapper, holder) = make(block);
            if (holder != wrapper)
            {
                wrapper.AppendChild(holder);
            }

            if (block)
            {
                Mutate(() =>
                {
                    var blocks = new List<OpenXmlElement>();
                    for (OpenXmlElement e = startParagraph; e != null; e = e.NextSibling())
                    {
                        blocks.Add(e);
                        if (ReferenceEquals(e, endParagraph)) break;
                    }

                    startParagraph.InsertBeforeSelf(wrapper);
                    foreach (var e in blocks)
                    {
                        e.Remove();
                        holder.AppendChild(e);
                    }
                });
                return wrapper;
            }

            var endGap = Gap(end);
            var startGap = Gap(start);
            Mutate(() =>
            {
                var place = EnsureInline(startGap);
                if (end == start || place.Parent != startGap.Parent)
                {
                    Insert(place, wrapper);
                    return;
                }

                var common = CommonAncestor(startGap.Parent, endGap.Parent);
                var s = Lift(startGap, common);
                var e = Lift((endGap.Parent, endGap.Before), common);
                var moved = new List<OpenXmlElement>();
                for (var c = s.Before; c != null && !ReferenceEquals(c, e.Before); c = c.NextSibling())
                {
                    moved.Add(c);
                }

                if (e.Before != null)
                {
                    e.Before.InsertBeforeSelf(wrapper);
                }
                else
                {
                    common.AppendChild(wrapper);
                }

                foreach (var c in moved)
                {
                    c.Remove();
                    holder.AppendChild(c);
                }
            });
            return wrapper;
        }

        private static OpenXmlElement CommonAncestor(OpenXmlElement a, OpenXmlElement b)
        {
            var chain = new HashSet<object>(ReferenceComparer.Instance);
            for (var e = a; e != null; e = e.Parent)
            {
                chain.Add(e);
                if (e is W.Paragraph) break;
            }

            for (var e = b; e != null; e = e.Parent)
            {
                if (chain.Contains(e)) return e;
            }

            return a.Ancestors<W.Paragraph>().FirstOrDefault() ?? a;
        }

        /// <summary>Takes the content out of a wrapper and removes it.</summary>
        public void Unwrap(OpenXmlElement wrapper, OpenXmlElement holder)
        {
            Mutate(() =>
            {
                foreach (var child in holder.ChildElements.Where(c => holder is W.Hyperlink || !(c is SdtProperties || c is SdtEndCharProperties)).ToList())
                {
                    child.Remove();
                    wrapper.InsertBeforeSelf(child);
                }

                wrapper.Remove();
            });
        }

        public W.Paragraph ParagraphAt(int position)
        {
            var atoms = Atoms;
            for (int i = Math.Max(0, Math.Min(position, atoms.Count - 1)); i < atoms.Count; i++)
            {
                if (atoms[i].Kind == AtomKind.Mark)
                {
                    return (W.Paragraph)atoms[i].Element;
                }
            }

            return null;
        }

        /// <summary>The runs of [start, end), split at both ends.</summary>
        public List<Run> Runs(int start, int end)
        {
            if (end > start)
            {
                Gap(end);
                Gap(start);
            }

            var atoms = Atoms;
            var runs = new List<Run>();
            for (int i = start; i < Math.Min(end, atoms.Count); i++)
            {
                if (atoms[i].Kind == AtomKind.Char && atoms[i].Element.Parent is Run run && (runs.Count == 0 || !ReferenceEquals(runs[runs.Count - 1], run)))
                {
                    runs.Add(run);
                }
            }

            return runs;
        }

        /// <summary>Elements of a kind that lie within [start, end].</summary>
        public List<T> Within<T>(int start, int end) where T : OpenXmlElement
        {
            return Root.Descendants<T>().Where(e =>
            {
                var (s, t) = SpanOf(e);
                return s >= start && t <= end && s >= 0;
            }).ToList();
        }

        /// <summary>Elements of a kind that share a position with [start, end) (or hold a collapsed one).</summary>
        public List<T> Touching<T>(int start, int end) where T : OpenXmlElement
        {
            if (start == end && start >= Length)
            {
                start = end = Length - 1;
            }

            return Root.Descendants<T>().Where(e =>
            {
                var (s, t) = SpanOf(e);
                return s >= 0 && (start == end ? s <= start && start < t : s < end && t > start);
            }).ToList();
        }

        #endregion

        #region A range as a package

        /// <summary>Keeps only [start, end) of the story (for a copy of it).</summary>
        public void Trim(int start, int end)
        {
            Gap(end);
            Gap(start);
            TrimWithin(Root, start, end);
            Invalidate();
            if (!Root.Elements<W.Paragraph>().Any() || !(Root.ChildElements.LastOrDefault(c => !(c is SectionProperties)) is W.Paragraph))
            {
                Insert((Root, null), new W.Paragraph());
            }

            Markup.RemoveOrphanBookmarks(Root);
            Invalidate();
        }

        private void TrimWithin(OpenXmlElement element, int start, int end)
        {
            foreach (var child in element.ChildElements.ToList())
            {
                if (Markup.IsProperties(child))
                {
                    continue;
                }

                var (s, e) = SpanOf(child);
                if (s < 0)
                {
                    continue;
                }

                bool keep;
                if (s == e)
                {
                    keep = s >= start && s <= end;
                }
                else if (start == end)
                {
                    keep = child is W.Paragraph || child is W.Table || child is TableRow || child is TableCell || child is SdtElement || Markup.IsSdtContent(child)
                        ? s <= start && start < e
                        : false;
                }
                else
                {
                    keep = e > start && s < end;
                }

                if (!keep)
                {
                    child.Remove();
                }
                else if (!(child is Run) || start == end)
                {
                    TrimWithin(child, start, end);
                }
                else
                {
                    foreach (var part in child.ChildElements.Where(c => !Markup.IsProperties(c)).ToList())
                    {
                        var (ps, pe) = SpanOf(part);
                        if (ps >= 0 && ps < pe && (pe <= start || ps >= end))
                        {
                            part.Remove();
                        }
                    }
                }
            }
        }

        #endregion

        private readonly struct AtomKey : IEquatable<AtomKey>
        {
            private readonly object _element;
            private readonly int _offset;
            private readonly AtomKind _kind;

            public AtomKey(Atom atom)
            {
                _element = atom.Element;
                _offset = atom.Offset;
                _kind = atom.Kind;
            }

            public bool Equals(AtomKey other) => ReferenceEquals(_element, other._element) && _offset == other._offset && _kind == other._kind;

            public override bool Equals(object obj) => obj is AtomKey other && Equals(other);

            public override int GetHashCode() => (RuntimeHelpers.GetHashCode(_element) * 31 + _offset) * 4 + (int)_kind;
        }
    }
}
