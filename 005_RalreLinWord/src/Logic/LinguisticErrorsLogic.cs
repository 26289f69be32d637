/*
 * Finds phrases from a linguistic error dictionary in the active Word document and then either
 * replaces them with case-adjusted suggestions or marks them as ignored. FindLinguisticErrors
 * first reconciles once-ignored bookmarks with their stored list and drops permanently ignored
 * words from the dictionary. It then searches the lowered formatted text and maps each hit back to
 * plain-text positions and to the OpenXML Text elements the hit covers. UpdateDocument takes those
 * errors back and handles them from last to first. Ignored ones get bookmarks, and the rest are
 * rewritten by splitting the covering Text elements at the error bounds and writing the suggestion
 * into the first one. IgnoreLinguisticError stores a word that later searches filter out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.Extensions;
using RalreLin.Common.LinguisticErrors;
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Logic.LinguisticErrors;
using NetOffice.WordApi;
using BookmarkType = RalreLin.Word.Enums.BookmarkType;
using Break = DocumentFormat.OpenXml.Wordprocessing.Break;
using Document = NetOffice.WordApi.Document;
using Range = NetOffice.WordApi.Range;
using TabChar = DocumentFormat.OpenXml.Wordprocessing.TabChar;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class LinguisticErrorsLogic : ILinguisticErrorsLogic, IRalreLinLogic
    {
        /// <summary>
        /// Maximum number of characters of surrounding text kept on each side of an error as
        /// ContextBefore and ContextAfter.
        /// </summary>
        private const int ContextLength = 100;

        /// <summary>
        /// Name prefix of bookmarks that mark once-ignored errors; CheckIgnoredOnceErrors selects
        /// bookmarks by StartsWith on this value.
        /// </summary>
        public static readonly string LinguisticErrorBookmarkName =
            "_" + SharedKeys.Prefix + BookmarkType.IgnoredError.GetDescription() + "_";

        private readonly IApplication _application;
        /// <summary>
        /// Creates the bookmarks that mark an error as ignored once.
        /// </summary>
        private readonly IIgnoredBookmarks _ignoredBookmarks;
        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;
        /// <summary>
        /// Supplies wrappers for two stored lists: permanently ignored dictionary words and
        /// once-ignored bookmarks with their phrases.
        /// </summary>
        private readonly IXmlWrappers _xmlWrappers;


        public LinguisticErrorsLogic(IApplication application, IWordProcessingDocumentFactory wordProcessingDocumentFactory,
            IIgnoredBookmarks ignoredBookmarks, IXmlWrappers xmlWrappers)
        {
            _application = application;
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;
            _ignoredBookmarks = ignoredBookmarks;
            _xmlWrappers = xmlWrappers;
        }

        /// <summary>
        /// Returns every dictionary hit that is not ignored, sorted by LinguisticError's own
        /// ordering. The Text elements recorded in each error are what UpdateDocument later edits.
        /// </summary>
        public List<LinguisticError> FindLinguisticErrors()
        {
            var linguisticErrors = new List<LinguisticError>();
            // Runs before the document text is read, so bookmarks whose text changed or that lost
            // their stored entry are already removed.
            CheckIgnoredOnceErrors();

            var dictionary = GetFilteredErrorsDictionary();

            var documentContentBuilder = new DocumentContentBuilder();
            using (var wordDocument = _application.Document)
            {
                using (var document = _wordProcessingDocumentFactory.CreateDocument(wordDocument, false))
                {
                    var textElements = new List<DocumentText>();
                    documentContentBuilder.GetDocumentContent(document, out var documentContent,
                        out var formattedDocumentContent, textElements);
                    FindLinguisticErrorsInDocument(linguisticErrors, dictionary, formattedDocumentContent,
                        documentContent, textElements);
                }
            }

            // UpdateDocument walks the same ordering in descending order, so later errors are
            // handled first.
            linguisticErrors.Sort();

            return linguisticErrors;
        }

        /// <summary>
        /// Errors are handled one at a time, each wrapped in a one-element list, so the descending
        /// order holds across both lists together.
        /// </summary>
        public void UpdateDocument(List<LinguisticError> linguisticErrors, List<LinguisticError> ignoredLinguisticErrors)
        {
            using (var wordDocument = _application.Document)
            {
                using (_wordProcessingDocumentFactory.CreateDocument(wordDocument, false))
                {
                    // Corrections and ignores go together from the last error to the first, so
                    // neither moves the text of an error still to come in the same paragraph.
                    foreach (var error in linguisticErrors.Concat(ignoredLinguisticErrors).OrderByDescending(e => e))
                    {
                        var one = new List<LinguisticError> { error };
                        // An error found in the ignored list gets a bookmark; every other error is
                        // replaced by its suggestion.
                        if (ignoredLinguisticErrors.Contains(error))
                        {
                            IgnoredErrors(one);
                        }
                        else
                        {
                            ReplaceErrors(one);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the word to the document's stored list of permanently ignored words, which
        /// GetFilteredErrorsDictionary excludes from later searches.
        /// </summary>
        public void IgnoreLinguisticError(LinguisticErrorsDictionaryWord wordToIgnore)
        {
            using (var wordDocument = _application.Document)
            {
                var wrapper = _xmlWrappers.CreateErrorsXmlWrapper(wordDocument);
                var part = wrapper.GetPart(out var errors);

                // The duplicate check compares IncorrectValue exactly, so entries that differ only
                // in case are both kept.
                if (errors.All(e => e.IncorrectValue != wordToIgnore.IncorrectValue))
                {
                    errors.Add(wordToIgnore);
                }

                wrapper.OverridePart(part, errors);
            }
        }

        /// <summary>
        /// For each dictionary word, searches the lowered formatted text repeatedly. Each hit is
        /// mapped from formatted-text coordinates to plain-text coordinates through the
        /// DocumentText elements that cover it, then filtered and recorded.
        /// </summary>
        private void FindLinguisticErrorsInDocument(List<LinguisticError> linguisticErrors,
            IEnumerable<LinguisticErrorsDictionaryWord> dictionary,
            string formattedDocumentContent, string documentContent, List<DocumentText> textInstances)
        {
            // Lowering both the content and the searched value makes the ordinal search
            // case-insensitive.
            var formattedDocumentContentLoweredCase = formattedDocumentContent.ToLower();

            foreach (var error in dictionary)
            {
                var incorrectValueLower = error.IncorrectValue.ToLower();
                var position = 0;
                while (position < formattedDocumentContentLoweredCase.Length)
                {
                    var errorPosition =
                        formattedDocumentContentLoweredCase.IndexOf(incorrectValueLower, position,
                            StringComparison.Ordinal);
                    if (errorPosition == -1)
                    {
                        break;
                    }

                    // Collects every text element overlapping the half-open range from the hit
                    // start to the hit end.
                    var textInstancesInRange = GetTextsInRange(textInstances, errorPosition,
                        errorPosition + incorrectValueLower.Length);
                    var firstText = textInstancesInRange.First();
                    // Offset of the hit inside the first covering text. For example, a text
                    // starting at formatted position 10 with a hit at 13 gives 3.
                    var startPositionInText = errorPosition - firstText.StartPositionInFormattedDocumentText;

                    var lastText = textInstancesInRange.Last();
                    // How far the hit end lies past the last text's end, negative when the hit
                    // ends inside it. With the hit at 13, length 5 and the last text ending at 20,
                    // this is -2.
                    var lastTextLengthLookingForward = errorPosition - lastText.EndPositionInFormattedDocumentText +
                                                       incorrectValueLower.Length;

                    // Length of the hit in plain-text coordinates. Continuing the example, with
                    // the first text starting at 12 and the last ending at 22 in the plain text:
                    // 22 - 2 - (12 + 3) = 5.
                    var errorLength = lastText.EndPositionInDocumentText +
                                      lastTextLengthLookingForward - (
                                          firstText.StartPositionInDocumentText +
                                          startPositionInText);

                    // Search resumes one character past the end of this hit. It is set before the
                    // skip checks, so skipped hits also advance the search.
                    position = errorPosition + incorrectValueLower.Length + 1;
                    // A hit is skipped if any covering text is ignored, if it spans paragraphs, if
                    // it is not a whole word, if it lies inside an occurrence of the correct
                    // value, or if it is contained in an error already recorded.
                    if (textInstancesInRange.Any(x => x.Ignored) ||
                        textInstancesInRange.Any(x => x.ParagraphNumber != firstText.ParagraphNumber) ||
                        LinguisticErrorIsInCorrectWord(formattedDocumentContentLoweredCase,
                            error.IncorrectValue,
                            errorPosition)
                        || LinguisticErrorIsInCorrectWord(formattedDocumentContentLoweredCase, error.IncorrectValue,
                            error.CorrectValue, errorPosition)
                        || LinguisticErrorAlreadyOnTheList(linguisticErrors, error.IncorrectValue,
                            errorPosition, firstText.ParagraphNumber))
                    {
                        continue;
                    }

                    // Taken from the formatted text in its original case so BuildSuggestion can
                    // copy the capitalisation.
                    var foundPhrase = formattedDocumentContent.Substring(errorPosition, incorrectValueLower.Length);
                    var suggestion = BuildSuggestion(foundPhrase, error.CorrectValue);

                    // ErrorStartPosition stays in formatted-text coordinates, matching the
                    // positions stored with the texts, which GetOnlyErrorTexts uses for splitting.
                    linguisticErrors.Add(new LinguisticError
                    {
                        ErrorPhrase = documentContent.Substring(firstText.StartPositionInDocumentText + startPositionInText,
                            errorLength),
                        ContextBefore = GetContextBefore(documentContent,
                            firstText.StartPositionInDocumentText + startPositionInText),
                        ContextAfter =
                            GetContextAfter(documentContent, lastText.EndPositionInDocumentText + lastTextLengthLookingForward),
                        DictionaryWord = error,
                        ParagraphTextsWithPositions = textInstancesInRange
                            .Select(x => new Tuple<Text, int>(x.OpenXmlText,
                                x.StartPositionInFormattedDocumentText)).ToList(),
                        ErrorStartPosition = errorPosition,
                        ParagraphNumber = firstText.ParagraphNumber,
                        Suggestion = suggestion
                    });
                }
            }
        }

        /// <summary>
        /// Copies the case of each found word's first letter onto the matching correct word. For
        /// example, "Teh cat" with "the cat" gives "The cat". Trailing whitespace is dropped from
        /// both values before splitting on single spaces.
        /// </summary>
        private string BuildSuggestion(string incorrectValue, string correctValue)
        {
            var incorrectValueWords = incorrectValue.TrimEnd().Split(' ');
            var correctValueWords = correctValue.TrimEnd().Split(' ');
            var j = 0;
            for (var i = 0; i < incorrectValueWords.Length; i++)
            {
                // An empty found word counts as lowercase.
                var isUpper = incorrectValueWords[i].Length > 0 && char.IsUpper(incorrectValueWords[i][0]);
                var charArray = correctValueWords[j].ToCharArray();
                charArray[0] = isUpper ? char.ToUpper(charArray[0]) : char.ToLower(charArray[0]);
                correctValueWords[j] = new string(charArray);
                // When the found phrase has more words than the correct value, the extra words
                // keep setting the last correct word's case, so the last of them wins.
                if (j < correctValueWords.GetUpperBound(0))
                    j++;
            }

            return string.Join(" ", correctValueWords);
        }

        /// <summary>
        /// Returns up to ContextLength characters ending at the given position, or everything
        /// before it when fewer exist.
        /// </summary>
        private string GetContextBefore(string documentContent, int contextEndPosition)
        {
            return contextEndPosition >= ContextLength
                ? documentContent.Substring(contextEndPosition - ContextLength, ContextLength)
                : documentContent.Substring(0, contextEndPosition);
        }

        /// <summary>
        /// Returns up to ContextLength characters starting at the given position. For example, with
        /// content length 150 and a start of 80, this returns the remaining 70 characters.
        /// </summary>
        private string GetContextAfter(string documentContent, int contextStartPosition)
        {
            return documentContent.Length > contextStartPosition + ContextLength
                ? documentContent.Substring(contextStartPosition, ContextLength)
                : documentContent.Substring(contextStartPosition);
        }

        /// <summary>
        /// Overlap test on half-open ranges: a text that ends exactly where the range starts is
        /// excluded.
        /// </summary>
        private List<DocumentText> GetTextsInRange(IEnumerable<DocumentText> texts, int start, int end)
        {
            return texts.Where(x => x.EndPositionInFormattedDocumentText > start
                                    && x.StartPositionInFormattedDocumentText < end).ToList();
        }

        /// <summary>
        /// True when the new hit lies entirely inside an error already recorded in the same
        /// paragraph. Errors recorded earlier therefore take precedence over shorter hits within
        /// them.
        /// </summary>
        private bool LinguisticErrorAlreadyOnTheList(IEnumerable<LinguisticError> linguisticErrors, string incorrectWord,
            int errorPosition, int paragraphNumber)
        {
            foreach (var error in linguisticErrors)
            {
                if (error.ParagraphNumber != paragraphNumber)
                {
                    continue;
                }

                // The existing error's span uses its dictionary IncorrectValue length, measured
                // from its formatted start position.
                if (errorPosition >= error.ErrorStartPosition
                    && errorPosition + incorrectWord.Length <=
                    error.ErrorStartPosition + error.DictionaryWord.IncorrectValue.Length)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only applies when the correct value contains the incorrect one. A hit inside an
        /// occurrence of the correct value, its start included, is part of correct text.
        /// </summary>
        private bool LinguisticErrorIsInCorrectWord(string text, string incorrectValue, string correctValue, int pos)
        {
            // Only applies when the correct value contains the incorrect one, compared ordinally
            // and case-sensitively.
            if (!correctValue.Contains(incorrectValue)) return false;
            // Occurrences of the correct value are looked up, as it stands, in the text passed in,
            // which the caller has lowered.
            var positionsInParent = text.AllIndexesOf(correctValue);
            foreach (var index in positionsInParent)
            {
                // For example, with the incorrect value "abc" and the correct value "abcd", a hit
                // at 7 inside "abcd" found at 7 counts as correct text.
                if (pos >= index && pos < index + correctValue.Length)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whole-word test: returns true when a character directly before or after the hit is not
        /// in the separator set, so the hit belongs to a longer word.
        /// </summary>
        private bool LinguisticErrorIsInCorrectWord(string paragraphText, string incorrectWord, int errorPosition)
        {
            // Characters treated as word boundaries: punctuation, space and newline.
            var specialChars = "~`!@#$%^&*()_+{}[]|\\:;\"'<,>./? \n".ToCharArray();

            var positionAfter = errorPosition + incorrectWord.Length;
            // A hit at the very start of the text has no preceding character and passes the
            // before-check.
            if (errorPosition > 0)
            {
                if (!specialChars.Any(x => x == paragraphText[errorPosition - 1]))
                {
                    return true;
                }
            }

            // A hit reaching the end of the text has no following character and passes the
            // after-check.
            if (paragraphText.Length > positionAfter && !specialChars.Any(x => x == paragraphText[positionAfter]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the sorted dictionary without words stored as permanently ignored, matched on
        /// exact IncorrectValue.
        /// </summary>
        private List<LinguisticErrorsDictionaryWord> GetFilteredErrorsDictionary()
        {
            using (var wordDocument = _application.Document)
            {
                var dictionary = new LinguisticErrorsDictionary().GetSortedDictionary();

                var wrapper = _xmlWrappers.CreateErrorsXmlWrapper(wordDocument);
                wrapper.GetPart(out var ignoredErrors);
                return dictionary.Where(error => ignoredErrors.All(e => e.IncorrectValue != error.IncorrectValue))
                    .ToList();
            }
        }

        /// <summary>
        /// Reconciles once-ignored bookmarks with their stored entries. A bookmark is kept only
        /// when an entry with its name exists and the stored phrase still equals the text between
        /// the bookmark's start and end. The stored list is then rewritten to hold just the kept
        /// bookmarks.
        /// </summary>
        private void CheckIgnoredOnceErrors()
        {
            using (var wordDocument = _application.Document)
            {
                using (var document = _wordProcessingDocumentFactory.CreateDocument(wordDocument, false))
                {
                    var mainPart = document.WordProcessingDocument.MainDocumentPart;
                    var body = mainPart.Document.Body;
                    var bookmarks = body
                        .Descendants<BookmarkStart>()
                        .Where(b => b.Name.Value.StartsWith(LinguisticErrorBookmarkName))
                        .ToList();
                    var wrapper = _xmlWrappers.CreateOnceIgnoredErrorsXmlWrapper(wordDocument);
                    var bookmarksToRemove = new List<BookmarkStart>();
                    var bookmarksToLeave = new List<BookmarkStart>();
                    var part = wrapper.GetPart(out var ignoredErrors);
                    // A single entry without a bookmark name is treated as an empty list.
                    if (ignoredErrors.Count == 1 && ignoredErrors.First().BookmarkName == null)
                    {
                        ignoredErrors.Clear();
                    }

                    // Bookmark names must be unique in the stored list, otherwise ToDictionary
                    // throws.
                    var ignoredErrorsDict = ignoredErrors.ToDictionary(e => e.BookmarkName, e => e.Phrase);
                    var pos = 0;
                    while (pos < bookmarks.Count)
                    {
                        var bookmarkText = bookmarks[pos]
                            .GetTextBetween(bookmarks[pos].GetBookmarkEnd());
                        // Bookmarks with no stored entry are removed.
                        if (!ignoredErrorsDict.ContainsKey(bookmarks[pos].Name.Value))
                        {
                            bookmarksToRemove.Add(bookmarks[pos]);
                        }
                        else
                        {
                            var phrase = ignoredErrorsDict[bookmarks[pos].Name.Value];
                            // The text under the bookmark changed, so both the entry and the
                            // bookmark are dropped.
                            if (!phrase.Equals(bookmarkText))
                            {
                                ignoredErrorsDict.Remove(bookmarks[pos].Name.Value);
                                bookmarksToRemove.Add(bookmarks[pos]);
                            }
                            else
                            {
                                bookmarksToLeave.Add(bookmarks[pos]);
                            }
                        }

                        pos++;
                    }

                    // Removal happens only after every bookmark has been checked, with each
                    // bookmark's end removed together with its start.
                    foreach (var bookmark in bookmarksToRemove)
                    {
                        bookmark.GetBookmarkEnd().Remove();
                        bookmark.Remove();
                    }

                    // Entries whose bookmark no longer exists in the body are dropped here, since
                    // only kept bookmarks are written back.
                    ignoredErrors.Clear();
                    foreach (var bookmark in bookmarksToLeave)
                    {
                        ignoredErrors.Add(new IgnoredLinguisticError
                        {
                            BookmarkName = bookmark.Name.Value,
                            Phrase = ignoredErrorsDict[bookmark.Name.Value]
                        });
                    }

                    wrapper.OverridePart(part, ignoredErrors);
                }
            }
        }

        /// <summary>
        /// Creates ignore bookmarks over each error's texts, from the last error to the first.
        /// </summary>
        private void IgnoredErrors(List<LinguisticError> linguisticErrors)
        {
            if (linguisticErrors.Count > 0)
            {
                for (var i = linguisticErrors.Count - 1; i >= 0; i--)
                {
                    var paragraphTextsWithPositions = linguisticErrors[i].ParagraphTextsWithPositions;
                    var errorStartPosition = linguisticErrors[i].ErrorStartPosition;
                    var textToBookmark = linguisticErrors[i].ErrorPhrase;

                    _ignoredBookmarks.CreateIgnoredBookmarks(paragraphTextsWithPositions, errorStartPosition, textToBookmark);
                }
            }
        }

        /// <summary>
        /// Replaces each error with its suggestion, from the last error to the first.
        /// </summary>
        private void ReplaceErrors(List<LinguisticError> linguisticErrors)
        {
            if (linguisticErrors.Count > 0)
            {
                for (var i = linguisticErrors.Count - 1; i >= 0; i--)
                {
                    var paragraphTextsWithPositions = linguisticErrors[i].ParagraphTextsWithPositions;
                    var errorStartPosition = linguisticErrors[i].ErrorStartPosition;

                    CorrectLinguisticError(paragraphTextsWithPositions, errorStartPosition, linguisticErrors[i]);
                }
            }
        }

        /// <summary>
        /// Creates an empty Text in a new run. When the text's parent is a Run, the new run is
        /// placed directly after it with a deep copy of its run properties.
        /// </summary>
        private Text CreateTextSibling(Text text)
        {
            var textParent = text.Parent as Run;
            var newRun = new Run();

            if (textParent != null)
            {
                textParent.InsertAfterSelf(newRun);
            }

            if (textParent != null && textParent.RunProperties != null)
            {
                newRun.RunProperties = textParent.RunProperties.CloneNode(true) as RunProperties;
            }

            return newRun.AppendChild(new Text());
        }

        /// <summary>
        /// Splits a text at an offset inside it and returns the tail with its document position.
        /// For example, "hello world" at 40 split at 6 leaves "hello " and returns "world" at 46.
        /// </summary>
        private Tuple<Text, int> SplitText(Tuple<Text, int> text, int splitPosition)
        {
            // An offset at either end or outside the text means no split, and the same tuple is
            // returned.
            if (splitPosition <= 0 || splitPosition >= text.Item1.Text.Length)
            {
                return text;
            }

            // The tail goes into a new run after the original, copying its run properties so
            // formatting is kept. What follows the text in its run moves after the tail, so the
            // order stays.
            var newTextEntry = CreateTextSibling(text.Item1);
            foreach (var sibling in text.Item1.ElementsAfter().ToList())
            {
                sibling.Remove();
                newTextEntry.Parent.AppendChild(sibling);
            }

            var textContent = text.Item1.Text;
            text.Item1.Text = textContent.Substring(0, splitPosition);
            newTextEntry.Text = textContent.Substring(splitPosition);

            // Preserve keeps spaces at the cut edges, which would otherwise be dropped from the
            // element text.
            text.Item1.Space = new EnumValue<SpaceProcessingModeValues>(SpaceProcessingModeValues.Preserve);
            newTextEntry.Space = new EnumValue<SpaceProcessingModeValues>(SpaceProcessingModeValues.Preserve);

            return new Tuple<Text, int>(newTextEntry, text.Item2 + splitPosition);
        }

        private List<Tuple<Text, int>> GetOnlyErrorTexts(List<Tuple<Text, int>> textElements, int errorStartPos,
            int errorEndPos)
        {
            var firstText = textElements.First();

            // Splits the first text at the error start; the returned tail begins at the error.
            var errorStartText = SplitText(firstText, errorStartPos - firstText.Item2);

            // When no split happened, index 0 and index 1 hold the same entry, so Skip(1) still
            // includes it.
            textElements.Insert(1, errorStartText);

            var lastText = textElements.Last();

            // Taken after the insert, so with a single covering text the end split applies to the
            // part starting at the error.
            var tailText = SplitText(lastText, errorEndPos - lastText.Item2);

            var texts = new List<Tuple<Text, int>>();

            // The list is copied before the part after the error is appended, so that part is left
            // out of the result.
            texts.AddRange(textElements.Skip(1));
            textElements.Add(tailText);
            return texts;
        }

        /// <summary>
        /// Keeps only the first error text, removes the other error texts and any other runs
        /// holding them, then writes the suggestion into the first text.
        /// </summary>
        private void CorrectLinguisticError(List<Tuple<Text, int>> textElements, int errorStartPos,
            LinguisticError linguisticError)
        {
            var textElementsToChange =
                GetOnlyErrorTexts(textElements, errorStartPos, errorStartPos + linguisticError.ErrorPhrase.Length);

            var firstText = textElementsToChange.First().Item1;
            var lastText = textElementsToChange.Last().Item1;
            // Tabs and breaks following the first text in its run count only up to the error's
            // last text; those after the error stay.
            var followingSiblings = firstText.ElementsAfter().Where(e => e.IsBefore(lastText)).ToList();

            var firstTextParent = firstText.Parent;
            foreach (var textEntry in textElementsToChange)
            {
                var currentText = textEntry.Item1;
                var currentParent = currentText.Parent;
                // Entries already detached are skipped.
                if (textEntry.Item1 == firstText || currentText.Parent == null)
                {
                    continue;
                }

                currentText.Remove();
                // The whole other run is removed, but only if it is not the first text's run and
                // is still attached.
                if (currentParent != firstTextParent && currentParent.Parent != null)
                {
                    currentParent.Remove();
                }
            }

            // Tabs and breaks within the error are removed before the suggestion is written.
            foreach (var el in followingSiblings.Where(e => e is TabChar || e is Break))
            {
                el.Remove();
            }

            // The suggestion replaces the first text's entire content, which after the splits
            // holds only the error's start.
            firstText.Text = linguisticError.Suggestion;
        }
    }
}
