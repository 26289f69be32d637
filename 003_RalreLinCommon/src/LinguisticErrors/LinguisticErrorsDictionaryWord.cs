/*
 * Holds one pair of a wrong word form and its correct form, serializable and comparable for
 * ordering.
 */
using System;

namespace RalreLin.Common.LinguisticErrors
{
    [Serializable]
    public class LinguisticErrorsDictionaryWord : IComparable<LinguisticErrorsDictionaryWord>
    {
        public string IncorrectValue { set; get; }

        public string CorrectValue { set; get; }

        public LinguisticErrorsDictionaryWord()
        {

        }

        public LinguisticErrorsDictionaryWord(string incorrectValue, string correctValue)
        {
            IncorrectValue = incorrectValue;
            CorrectValue = correctValue;
        }

        /// <summary>
        /// Orders words by descending IncorrectValue length, then ordinally. "abcd" against "ab"
        /// returns -1, so "abcd" sorts first. A null IncorrectValue on either side throws.
        /// </summary>
        public int CompareTo(LinguisticErrorsDictionaryWord other)
        {
            if (IncorrectValue.Length < other.IncorrectValue.Length)
                return 1;
            if (IncorrectValue.Length > other.IncorrectValue.Length)
                return -1;
            return string.CompareOrdinal(IncorrectValue, other.IncorrectValue);
        }
    }
}
