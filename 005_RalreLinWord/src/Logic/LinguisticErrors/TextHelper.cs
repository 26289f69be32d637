using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.LinguisticErrors
{
    public class TextHelper : ITextHelper, IRalreLinSublogic
    {
        /// <summary>
        /// Gets index of text with index error start position.
        /// </summary>
        /// <param name="startPositions">Texts and thier start positions list.</param>
        /// <param name="errorStartPos">Error start position.</param>
        /// <returns>Index of text with index error start position.</returns>
        /// <exception cref="MissingMemberException">Thrown when cannot find error start position in any of the texts.</exception>
        public int GetTextElementIndex(List<Tuple<Text, int>> startPositions, int errorStartPos)
        {
            // Scans backwards for the last text starting at or before the position; with ascending
            // starts that is the text containing it. Starts 0, 5, 12 and position 7 give index 1.
            for (int i = startPositions.Count - 1; i >= 0; i--)
            {
                if (startPositions[i].Item2 <= errorStartPos)
                {
                    return i;
                }
            }

            throw new MissingMemberException("I haven't been found error.");
        }

        /// <summary>
        /// Replaces letter in given text at set postion.
        /// </summary>
        /// <param name="text">Text to replace</param>
        /// <param name="indexToCorrect">Current incorrect value index</param>
        /// <param name="newValue">New, corrected value</param>
        /// <param name="removeCount">Count of characters to remove.</param>
        public void ReplaceLetter(Text text, int indexToCorrect, string newValue, int removeCount = 1)
        {
            // Remove then insert at the same index: "kot", 1, "a" gives "kat"; removeCount 0 only
            // inserts. Throws ArgumentOutOfRangeException if the removed range passes the end.
            text.Text = text.Text.Remove(indexToCorrect, removeCount);
            text.Text = text.Text.Insert(indexToCorrect, newValue);
        }
    }
}
