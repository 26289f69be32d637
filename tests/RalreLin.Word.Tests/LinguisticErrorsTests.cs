/*
 * Checks ILinguisticErrorsLogic against the add-in's dictionary of phrases and suggestions.
 * FindLinguisticErrors returns each occurrence with its phrase, suggestion, surrounding context
 * and dictionary word. UpdateDocument takes two lists, the occurrences to correct and the ones to
 * ignore once. IgnoreLinguisticError adds a dictionary word to the document's own list. Found
 * renders errors as "phrase -> suggestion", so an empty result shows nothing is left.
 */
using System.Collections.Generic;
using System.Linq;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Data;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// The linguistic errors of the add-in's dictionary: found, corrected, ignored once (a
    /// bookmark) or always (the document's list).
    /// </summary>
    public class LinguisticErrorsTests : WordTest
    {
        /// <summary>
        /// Searches the document again on each call, so it shows the state after earlier
        /// corrections and ignores.
        /// </summary>
        private string[] Found() => Resolve<ILinguisticErrorsLogic>().FindLinguisticErrors()
            .Select(e => e.ErrorPhrase + " -> " + e.Suggestion).ToArray();

        [Fact]
        public void ErrorsAreFoundThenCorrectedOrIgnoredOnce()
        {
            var document = NewDocument("Wniosek złożono w oparciu o ustawę.\rStrona winna zapłacić poprzez przelew.");
            var logic = Resolve<ILinguisticErrorsLogic>();
            var errors = logic.FindLinguisticErrors();
            var found = Found();

            // "w oparciu o" and "poprzez" are corrected; "winna" is ignored once.
            logic.UpdateDocument(errors.Where(e => e.ErrorPhrase != "winna").ToList(), errors.Where(e => e.ErrorPhrase == "winna").ToList());

            Assert.Equal(new[] { "w oparciu o -> na podstawie", "winna -> powinna", "poprzez -> przez" }, found);
            // Only the phrase is swapped: "ustawę" keeps its form after "na podstawie", and the
            // ignored "winna" stays.
            Assert.Equal("Wniosek złożono na podstawie ustawę.\rStrona winna zapłacić przez przelew.\r", Text(document));
            // Corrected phrases are gone, and the occurrence ignored once is no longer reported.
            Assert.Empty(Found());
        }

        [Fact]
        public void TheChosenOccurrenceIsIgnoredOnceAfterACorrectionInItsParagraph()
        {
            var document = NewDocument("Odnośnie zapłaty: poprzez przelew albo poprzez gotówkę.");
            var logic = Resolve<ILinguisticErrorsLogic>();
            var errors = logic.FindLinguisticErrors();

            // The first error, "Odnośnie", is corrected and the first "poprzez" is ignored once.
            // The correction lengthens the text before that occurrence.
            logic.UpdateDocument(errors.Take(1).ToList(), errors.Skip(1).Take(1).ToList());

            // The correction takes its capital from the start of the sentence: "Odnośnie" becomes
            // "W odniesieniu do".
            Assert.Equal("W odniesieniu do zapłaty: poprzez przelew albo poprzez gotówkę.\r", Text(document));
            // The one error left has all of the text up to the second "poprzez" as its context.
            // This shows the ignore stuck to the first occurrence even though the text before it
            // had shifted.
            Assert.Equal(new[] { "W odniesieniu do zapłaty: poprzez przelew albo " }, logic.FindLinguisticErrors().Select(e => e.ContextBefore));
        }

        [Fact]
        public void AWordIgnoredAlwaysStaysIgnoredInTheSavedDocument()
        {
            var document = NewDocument("Strona winna zapłacić poprzez przelew.");
            var logic = Resolve<ILinguisticErrorsLogic>();

            // The first error is "winna"; its dictionary word goes on the document's ignore list.
            logic.IgnoreLinguisticError(logic.FindLinguisticErrors().First().DictionaryWord);
            Reopen(document);

            // After reopening, "winna" is still ignored and only "poprzez" is reported.
            Assert.Equal(new[] { "poprzez -> przez" }, Found());
        }

        [Fact]
        public void AnIgnoredPhraseChangedSinceIsAnErrorAgain()
        {
            var document = NewDocument("Strona winna zapłacić.");
            var logic = Resolve<ILinguisticErrorsLogic>();
            // Every error found, the single "winna", is ignored once.
            logic.UpdateDocument(new List<LinguisticError>(), logic.FindLinguisticErrors());

            Find(document, "winna").Text = "winno";

            // Changing the ignored text makes it an error again, and the suggestion follows the
            // new form: "winno" becomes "powinno".
            Assert.Equal(new[] { "winno -> powinno" }, Found());
        }

        [Theory]
        [InlineData("Poprzez\tprzelew.", "Przez\tprzelew.\r")]
        [InlineData("Zapłata poprzez\vprzelew.", "Zapłata przez\vprzelew.\r")]
        [InlineData("Strona winna\tzapłacić.", "Strona powinna\tzapłacić.\r")]
        public void ACorrectionKeepsTheTabsAndBreaksAroundTheError(string text, string corrected)
        {
            var document = NewDocument(text);
            var logic = Resolve<ILinguisticErrorsLogic>();

            // Every error found is corrected.
            logic.UpdateDocument(logic.FindLinguisticErrors(), new List<LinguisticError>());

            // The tab or vertical break next to the phrase survives. A capital at the start, as in
            // "Poprzez", carries into "Przez".
            Assert.Equal(corrected, Text(document));
        }

        [Fact]
        public void AnErrorIgnoredOnceBeforeATabKeepsItsPlace()
        {
            var document = NewDocument("Strona winna\tzapłacić.");
            var logic = Resolve<ILinguisticErrorsLogic>();

            logic.UpdateDocument(new List<LinguisticError>(), logic.FindLinguisticErrors());

            // The text, tab included, is unchanged, and the error no longer appears.
            Assert.Equal("Strona winna\tzapłacić.\r", Text(document));
            Assert.Empty(Found());
        }

        [Theory]
        [InlineData("Poprzez przelew.", "Poprzez -> Przez")]
        [InlineData("Wymiana na dzień dzisiejszy trwa.", "na dzień dzisiejszy -> obecnie")]
        [InlineData("Zapłata poprzezprzelew.", null)]
        public void OnlyWholeWordsAreErrorsInTheCaseTheyAreWritten(string text, string expected)
        {
            NewDocument(text);

            // Case is kept in the reported phrase and suggestion. "poprzezprzelew" is not a
            // separate word, so nothing is found.
            Assert.Equal(expected == null ? new string[0] : new[] { expected }, Found());
        }
    }
}
