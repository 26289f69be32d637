/*
 * Plain mutable data holder that pairs a content control and its parsed tag data with level,
 * identifier, uid and index values; it has no behaviour of its own.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Utils;

namespace RalreLin.Word.Logic.Autonumbering
{
    public class AutonumberingElement
    {
        public int Level { get; set; }
        public string Id { get; set; }
        public string ChildrenId { get; set; }
        public int Uid { get; set; }
        public int NextElementUid { get; set; }
        public SdtElement SdtElement { get; set; }
        public TagData TagData { get; set; }
        public int Index { get; set; }
    }
}
