/*
 * Loads pairs of wrong and correct word forms from a JSON source on construction, then looks them
 * up in either direction. It can also return the pairs ordered for processing.
 */
using System.Collections.Generic;
using System.Linq;
using RalreLin.Common.Helpers;

namespace RalreLin.Common.LinguisticErrors
{
    public sealed class LinguisticErrorsDictionary : JsonElementsContainer<LinguisticErrorsDictionaryWord>
    {
        private const string DefaultPath = "RalreLin.Common.LinguisticErrors.LinguisticErrorsDictionaryWords.json";

        /// <summary>
        /// A null path selects the default resource name. Elements are loaded here, so lookups work
        /// as soon as construction returns.
        /// </summary>
        public LinguisticErrorsDictionary(string jsonPath = null)
        {
            JsonResourcePath = jsonPath ?? DefaultPath;
            
            LoadElements();
        }

        /// <summary>
        /// Returns the first pair whose IncorrectValue equals the argument exactly, using ordinal,
        /// case-sensitive string equality. Returns null when no pair matches.
        /// </summary>
        public string GetCorrectWord(string wrongWord)
        {
            LinguisticErrorsDictionaryWord word = ListElements.FirstOrDefault(w => w.IncorrectValue == wrongWord);

            if (word != null)
                return word.CorrectValue;

            return null;
        }

        /// <summary>
        /// This is the reverse lookup: it matches on CorrectValue and returns the paired
        /// IncorrectValue, or null when nothing matches.
        /// </summary>
        public string GetWrongWord(string correctWord)
        {
            LinguisticErrorsDictionaryWord word = ListElements.FirstOrDefault(w => w.CorrectValue == correctWord);

            if (word != null)
                return word.IncorrectValue;

            return null;
        }

        public List<LinguisticErrorsDictionaryWord> GetSortedDictionary()
        {
            return SortWordsDictionary();
        }

        /// <summary>
        /// Sorts ListElements in place with the word's CompareTo, which puts the longest
        /// IncorrectValue first, and returns that list.
        /// </summary>
        private List<LinguisticErrorsDictionaryWord> SortWordsDictionary()
        {
            var elements = ListElements;
            elements.Sort();

            return elements;
        }
    }
}
