/*
 * Decides whether two Word documents, reached through NetOffice, look identical. It compares their
 * whole-document ranges first and then each paragraph in turn. CompareDocuments chains three
 * checks with short-circuit &&: element counts over the full range, then start, end and text of
 * the full range, then range and counts per paragraph. Counting uses reflection, so one generic
 * helper serves every Word collection type.
 */
using NetOffice.WordApi;


namespace RalreLin.Word.Extensions
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// Order matters here: paragraph counts are confirmed equal first, so the paragraph loop
        /// later never indexes past the last paragraph of document2.
        /// </summary>
        public static bool CompareDocuments(this Document document1, Document document2)
        {
            return CompareCountAllElements(document1.Range(), document2.Range())
                && CompareRange(document1.Range(), document2.Range())
                && CompareParagraphContains(document1, document2);
        }

        private static bool CompareRange(Range range1, Range range2)
        {
            // Positions are checked before text, and text is compared with ordinal, case-sensitive
            // string equality.
            if (range1.Start != range2.Start || range1.End != range2.End)
                return false;  // comparision of positions needed for checking of modifications ( e.g. adding a space at the end of text )
            else if (!range1.Text.Equals(range2.Text))
                return false;
            else
                return true;
        }

        private static bool CompareParagraphContains(Document document1, Document document2)
        {
            // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int paragraphIdx = 1; paragraphIdx <= document1.Paragraphs.Count; paragraphIdx++)
            {
                Paragraph paragraph1 = document1.Paragraphs[paragraphIdx];
                Paragraph paragraph2 = document2.Paragraphs[paragraphIdx];

                if (!CompareRange(paragraph1.Range, paragraph2.Range))
                {
                    return false;
                }

                if (!CompareCountAllElements(paragraph1.Range, paragraph2.Range))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// T must be a collection type whose name matches a Range property; for example, Paragraphs
        /// reads range.Paragraphs. Its Count is then also read by reflection and unboxed as an int.
        /// </summary>
        private static bool CompareCounts<T>(Range range1, Range range2)
        {
            T collection1 = (T)range1.GetType().GetProperty(typeof(T).Name).GetValue(range1, null);
            T collection2 = (T)range2.GetType().GetProperty(typeof(T).Name).GetValue(range2, null);

            int count1 = (int)(collection1.GetType().GetProperty("Count").GetValue(collection1, null));
            int count2 = (int)(collection2.GetType().GetProperty("Count").GetValue(collection2, null));

            return count1 == count2;
        }

        private static bool CompareCountAllElements(Range range1, Range range2)
        {
            return CompareCounts<Paragraphs>(range1, range2)
                && CompareCounts<Bookmarks>(range1, range2)
                && CompareCounts<Characters>(range1, range2)
                && CompareCounts<Hyperlinks>(range1, range2)
                && CompareCounts<Words>(range1, range2)
                && CompareCounts<Sections>(range1, range2)
                && CompareCounts<Sentences>(range1, range2)
                && CompareCounts<ContentControls>(range1, range2);
        }
    }
}
