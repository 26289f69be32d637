/*
 * Helpers over Open XML Text: find which entry in a list of Text-and-int pairs holds a position,
 * and replace characters in one Text, by default one.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;

namespace RalreLin.Word.Logic.LinguisticErrors
{
    public interface ITextHelper : IRalreLinSublogic
    {
        int GetTextElementIndex(List<Tuple<Text, int>> startPositions, int errorStartPos);
        void ReplaceLetter(Text text, int indexToCorrect, string newValue, int removeCount = 1);
    }
}
