/*
 * Short key names used inside content control tags by TagData; the Data key holds a tag's whole
 * data text when it has no key=value pairs.
 */
namespace RalreLin.Word.Keys
{
    public static class TagDataKeys
    {
        public static readonly string Data = "D";
        public static readonly string Id = "I";
        public static readonly string Uid = "U";
        public static readonly string Level = "L";
        public static readonly string TextStyle = "S";
        public static readonly string ChildrenId = "CH";
        public static readonly string NextElementUid = "N";
        public static readonly string LinkPartType = "T";
    }
}
