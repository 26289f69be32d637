/*
 * Marks a linguistic error as ignored. It splits Open XML runs so the error phrase sits in runs of
 * its own, wraps them in a bookmark whose name holds the ignored-error prefix and a GUID, and
 * records the name and phrase in the document's custom XML part for once-ignored errors. When the
 * phrase fits inside one Text, that run is cut into before, phrase and after runs. Otherwise the
 * runs holding the phrase's start and end are each split in two, and the bookmark spans from the
 * first split-off run to the end run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.Extensions;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.LinguisticErrors
{
    /// <summary>
    /// Creates ignored linguistic error in document.
    /// </summary>
    public class IgnoredBookmarks : IIgnoredBookmarks, IRalreLinSublogic
    {
        /// <summary>
        /// Bookmark names are this prefix followed by a GUID.
        /// </summary>
        private static readonly string LinguisticErrorBookmarkName =
            "_" + SharedKeys.Prefix + BookmarkType.IgnoredError.GetDescription() + "_";

        /// <summary>
        /// Reused on every rewritten Text so that leading and trailing spaces in split pieces are
        /// kept.
        /// </summary>
        private static readonly EnumValue<SpaceProcessingModeValues> XmlPreserveSpace =
            new EnumValue<SpaceProcessingModeValues>()
            {
                Value = SpaceProcessingModeValues.Preserve
            };

        private readonly IApplication _application;
        private readonly ITextHelper _textHelper;
        private readonly IXmlWrappers _xmlWrappers;

        public IgnoredBookmarks(IApplication application, ITextHelper textHelper, IXmlWrappers xmlWrappers)
        {
            _application = application;
            _textHelper = textHelper;
            _xmlWrappers = xmlWrappers;
        }

        /// <summary>
        /// Ignore linguistic error in the document.
        /// </summary>
        /// <param name="textElements">List of all texts.</param>
        /// <param name="errorStartPos">Error start position in texts.</param>
        /// <param name="errorPhrase">Error phrase.</param>
        public void CreateIgnoredBookmarks(List<Tuple<Text, int>> textElements, int errorStartPos, string errorPhrase)
        {
            // The TextHelper implementation returns the last text whose start offset is at or
            // before errorStartPos, and throws MissingMemberException when there is none.
            var textElementIndex = _textHelper.GetTextElementIndex(textElements, errorStartPos);

            // This is the error's offset inside that text. A text starting at 20 with the error at
            // 26 gives 6.
            var indexOfIncorrectValue = errorStartPos - textElements[textElementIndex].Item2;
            var textElement = textElements[textElementIndex].Item1;
            var textRest = textElement.Text.Substring(indexOfIncorrectValue);
            // Finds the first case-insensitive match at or after that offset. A hit means the
            // whole phrase lies inside this one Text.
            var currentIndexOfIncorrectValue =
                textElement.Text.IndexOf(errorPhrase, indexOfIncorrectValue, StringComparison.OrdinalIgnoreCase);
            if (currentIndexOfIncorrectValue > -1)
            {
                DivideRun(textElement, currentIndexOfIncorrectValue, errorPhrase);
                return;
            }
            
            // The original text keeps what comes before the phrase, and a new run placed right
            // after it holds the phrase's start. That new run then becomes markStart.
            DivideRunIntoTwoRun(textElement, textElement.Text.Substring(0, indexOfIncorrectValue), textRest, true);

            var markStart = textElement.Parent.NextSibling();
            
            // Looks for the first later text whose end offset reaches the phrase end. With an
            // error at 26 and length 10 (end 36), a text starting at 30 with 8 characters
            // qualifies and is cut at position 6. If no text reaches that far, no bookmark is
            // added.
            for (int i = textElementIndex + 1; i < textElements.Count; i++)
            {
                if (textElements[i].Item2 + textElements[i].Item1.Text.Length >= errorStartPos+errorPhrase.Length)
                {
                    textElementIndex = i;
                    textElement = textElements[textElementIndex].Item1;
                    var position = errorStartPos+errorPhrase.Length - textElements[textElementIndex].Item2;
                    var ignoredText = textElement.Text.Substring(0, position);
                    var improperText = textElement.Text.Substring(position);
                    DivideRunIntoTwoRun(textElement, ignoredText, improperText);
                    //Add ignoredError mark
                    AddIgnoredBookmarks(markStart, textElement.Parent, errorPhrase);
                    break;
                }
            }
        }

        /// <summary>
        /// The original Text keeps the first part. A new run holding the rest goes directly after
        /// the original run and is given the original run's properties.
        /// </summary>
        private void DivideRunIntoTwoRun(Text textElement, string textInOldTextElement, string textInNewTextElement, bool takeBeforeElements = false)
        {
            var newRun = new Run();
            var newText = new Text(textInNewTextElement) {Space = XmlPreserveSpace};
            newRun.AppendChild(newText);
            
            if (takeBeforeElements)
            {
                textElement.MoveAllPreviousElements(newRun);
            }
            
            textElement.Parent.InsertAfterSelf(newRun);
            
            //Text with error value
            textElement.Text = textInOldTextElement;
            textElement.Space = XmlPreserveSpace;
            
            newRun.GetFirstChild<Text>()
                .CopyRunProperties(new[] { textElement.Parent as Run });
        }

        /// <summary>
        /// Take "abc ERR def" with the phrase at index 4. The phrase run holds "ERR", the after-run
        /// holds " def", and the original keeps "abc ". At index 0 the original text, or its whole
        /// run, is removed.
        /// </summary>
        private void DivideRun(Text textElement, int indexOfIncorrectValue, string errorPhrase)
        {
            var ignoredRun = new Run();
            // ignoredRun receives the error phrase and runAfterIgnored the text after it; no
            // after-run is added when that text is empty and nothing follows it in the run.
            var runAfterIgnored = new Run();
            var parentRunCurrentTextElement = textElement.Parent;
            var errorText = new Text(textElement.Text.Substring(indexOfIncorrectValue, errorPhrase.Length));
            var correctText = new Text(textElement.Text.Substring(indexOfIncorrectValue + errorPhrase.Length))
                { Space = XmlPreserveSpace };
            
            CreateRunsHierarchy(ignoredRun, runAfterIgnored, parentRunCurrentTextElement, errorText, correctText);

            // What follows the text in its run moves into the after-run, so the order stays.
            foreach (var sibling in textElement.ElementsAfter().ToList())
            {
                sibling.Remove();
                runAfterIgnored.AppendChild(sibling);
            }

            // Covers the case where the after-text was empty but later siblings were moved, so the
            // after-run still has to be placed.
            if (runAfterIgnored.Parent == null && runAfterIgnored.HasChildren)
            {
                ignoredRun.InsertAfterSelf(runAfterIgnored);
            }

            AddIgnoredBookmarks(ignoredRun, ignoredRun, errorPhrase);

            textElement.CopyRunProperties(new[] { ignoredRun, runAfterIgnored });

            // Must run after the substrings above have read the full text, because it truncates or
            // removes that text.
            UpdatePreviousRun(textElement, indexOfIncorrectValue);
        }

        private void AddIgnoredBookmarks(OpenXmlElement runStart, OpenXmlElement runEnd, string errorPhrase)
        {
            // A 32-digit GUID serves as the name suffix. The id, which must be a decimal number,
            // is one past the highest in the body and pairs start with end.
            var id = Guid.NewGuid();
            // Non-numeric ids count as 0 and an empty body gives 0, so the first id is "1". Ids 3,
            // 7 and "x" give 8.
            var bookmarkId = (runStart.Ancestors<Body>().First().Descendants<BookmarkStart>()
                .Select(b => int.TryParse(b.Id?.Value, out var number) ? number : 0).DefaultIfEmpty(0).Max() + 1).ToString();
            
            var bookmarkStart = new BookmarkStart()
            {
                Id = bookmarkId,
                Name = $"{LinguisticErrorBookmarkName}{id.ToString("N")}"
            };
            
            var bookmarkEnd = new BookmarkEnd
            {
                Id = bookmarkId
            };

            // The start goes before the first run and the end after the last, so the bookmark
            // encloses them all.
            runStart.InsertBeforeSelf(bookmarkStart);
            runEnd.InsertAfterSelf(bookmarkEnd);
            
            AddIgnoredOnceLinguisticError(bookmarkStart.Name.Value, errorPhrase);
        }

        private void CreateRunsHierarchy(Run ignoredRun, Run runAfterIgnored, OpenXmlElement parentRunCurrentTextElement, Text ignoredText,
            Text textAfterIgnored)
        {
            ignoredRun.AppendChild(ignoredText);
            parentRunCurrentTextElement.InsertAfterSelf(ignoredRun);
            
            if (textAfterIgnored.Text != string.Empty)
            {
                runAfterIgnored.AppendChild(textAfterIgnored);
                ignoredRun.InsertAfterSelf(runAfterIgnored);
            }
        }

        private void UpdatePreviousRun(Text textElement, int indexOfIncorrectValue)
        {
            if (indexOfIncorrectValue > 0)
            {
                textElement.Space = XmlPreserveSpace;
                textElement.Text = textElement.Text.Substring(0, indexOfIncorrectValue);
            }
            else
            {
                // No text in this run.
                if (textElement.Parent.ChildElements.Count > 1)
                {
                    textElement.Remove();
                }
                else
                {
                    textElement.Parent.Remove();
                }
            }
        }

        /// <summary>
        /// Reads the stored list, keys it by bookmark name so that an existing name gets its phrase
        /// replaced, and then writes the whole list back over the part.
        /// </summary>
        private void AddIgnoredOnceLinguisticError(string name, string value)
        {
            using (var document = _application.Document)
            {
                var dbWrapper = _xmlWrappers.CreateOnceIgnoredErrorsXmlWrapper(document);
                var part = dbWrapper.GetPart(out var ignoredErrors);
                var dictIgnoredErrors = ignoredErrors.ToDictionary(e => e.BookmarkName, e => e.Phrase);

                if (dictIgnoredErrors.ContainsKey(name))
                {
                    dictIgnoredErrors[name] = value;
                }
                else
                {
                    dictIgnoredErrors.Add(name, value);
                }

                dbWrapper.OverridePart(
                    part,
                    dictIgnoredErrors.Select(kvp => new IgnoredLinguisticError()
                    {
                        BookmarkName = kvp.Key,
                        Phrase = kvp.Value
                    }).ToList()
                );
            }
        }
    }
}
