/*
 * Creates ignored-error bookmarks from Open XML Text elements paired with ints, an error start
 * position and a phrase.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;

namespace RalreLin.Word.Logic.LinguisticErrors
{
    public interface IIgnoredBookmarks : IRalreLinSublogic
    {
        void CreateIgnoredBookmarks(List<Tuple<Text, int>> textElements, int errorStartPos, string errorPhrase);
    }
}
