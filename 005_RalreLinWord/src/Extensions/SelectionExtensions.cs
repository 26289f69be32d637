/*
 * Extension methods on a Word Selection, through NetOffice, that query comments, story type and
 * content controls, and that move the selection out of or next to ranges. GetContentControls is
 * the shared core: it gathers the content controls of each paragraph in the selection that overlap
 * the selection's span, optionally filtered by tag prefix. SkipIntersectedContentControls uses
 * those controls to push each edge of the selection outside any control it falls in.
 */
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

using ContentControl = NetOffice.WordApi.ContentControl;
using Selection = NetOffice.WordApi.Selection;

namespace RalreLin.Word.Extensions
{
    public static class SelectionExtensions
    {
        public static void Clear(this Selection selection)
        {
            // checking the selection doesn't seem to work
            // adding an additional check for start and end values
            if (selection.Range.Start != selection.Range.End)
            {
                selection.Delete();
            }
        }

        public static bool ContainsComments(this Selection selection)
        {
            return selection.Comments.Count > 0;
        }

        public static bool IsInBody(this Selection selection)
        {
            // Only the main text story counts, so a selection in a header, footer, footnote or
            // comment gives false.
            return selection.StoryType == WdStoryType.wdMainTextStory;
        }

        public static bool ContainsContentControls(this Selection selection)
        {
            return GetContentControls(selection).Any();
        }

        /// <summary>
        /// Exactly one overlapping control is required, so a selection touching two controls gives
        /// false.
        /// </summary>
        public static bool InContentControl(this Selection selection)
        {
            return GetContentControls(selection).Count() == 1;
        }

        public static void LeaveContentControl(this Selection selection)
        {
            var contentControls = GetContentControls(selection).ToList();

            if (contentControls.Count == 0)
                return;

            // No tag prefix is passed, so overlapping controls are skipped whatever their tag.
            selection.SkipIntersectedContentControls();
        }

        public static void PlaceBefore(this Selection selection, NetOffice.WordApi.Range range)
        {
            // The document proxy is disposed after use, releasing its COM reference.
            using (var document = selection.Document)
            {
                // The caret goes one position before the range; for example, a range starting at
                // 10 leaves an empty selection at 9.
                var selectionEnd = range.Start - 1;
                var newRange = document.Range(selectionEnd, selectionEnd);
                newRange.Select();
            }
        }

        public static void PlaceAfter(this Selection selection, NetOffice.WordApi.Range range)
        {
            using (var document = selection.Document)
            {
                // Mirrors PlaceBefore: a range ending at 20 leaves an empty selection at 21.
                var selectionStart = range.End + 1;
                var newRange = document.Range(selectionStart, selectionStart);
                newRange.Select();
            }
        }

        /// <summary>
        /// Ensure that selection is is outside of content control
        /// </summary>
        public static void SkipIntersectedContentControls(this Selection selection, string tagPrefix = null)
        {
            var contentControls = GetContentControls(selection, tagPrefix).ToList();

            // A control holds a selection edge when Start <= edge <= End, with both boundaries
            // included.
            var startContentControl = contentControls
                .FirstOrDefault(contentControl => contentControl.Range.Start <= selection.Range.Start && !(contentControl.Range.End < selection.Range.Start));

            var endContentControl = contentControls
                .FirstOrDefault(contentControl => contentControl.Range.Start <= selection.Range.End && !(contentControl.Range.End < selection.Range.End));

            int? start = null;
            int? end = null;

            if (startContentControl != null)
            {
                // A selection start inside a control moves to just past that control's end. For
                // example, selection 5..30 with controls 3..10 and 25..40 becomes 11..24, while a
                // single control 3..40 holding both edges gives 41..41.
                start = startContentControl.Range.End + 1;

                if (startContentControl == endContentControl)
                {
                    // both new selection ends in the same content control
                    // just move the entire selection outside that content control
                    end = start;
                }
            }

            if (endContentControl != null && startContentControl != endContentControl)
            {
                end = endContentControl.Range.Start - 1;
            }

            // Edges not inside any control keep their current positions.
            selection.SetRange(start ?? selection.Range.Start, end ?? selection.Range.End);
        }

        private static IEnumerable<ContentControl> GetContentControls(Selection selection, string tagPrefix = null)
        {
            // Overlap is inclusive at both ends: a control is kept when selectionStart <= its End
            // and its Start <= selectionEnd, so a control that merely touches an edge counts.
            var selectionStart = selection.Start;
            var selectionEnd = selection.End;

            var intersectingContentControls = new List<ContentControl>();
            foreach (Paragraph paragraph in selection.Paragraphs)
            {
                intersectingContentControls.AddRange(paragraph.Range.ContentControls
                    .Where(contentControl => selectionStart <= contentControl.Range.End && !(selectionEnd < contentControl.Range.Start)));
            }

            return string.IsNullOrWhiteSpace(tagPrefix)
                ? intersectingContentControls
                : intersectingContentControls.Where(control => control.Tag.StartsWith(tagPrefix));
        }
    }
}
