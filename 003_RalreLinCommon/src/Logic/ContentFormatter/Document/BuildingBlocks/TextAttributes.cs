/*
 * A mutable set of six formatting flags with preset combinations. Value equality and the hash code
 * both cover all six flags.
 */
namespace RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks
{
    public class TextAttributes
    {
        /// <summary>
        /// Every preset getter builds a new instance, so a caller can change the returned flags
        /// without affecting other users of the same preset.
        /// </summary>
        public static TextAttributes Default
        {
            get { return new TextAttributes(); }
        }

        public static TextAttributes CenteredText
        {
            get { return new TextAttributes { Center = true }; }
        }

        public static TextAttributes HeaderText
        {
            get { return new TextAttributes { Center = true, Bold = true }; }
        }

        public static TextAttributes BoldText
        {
            get { return new TextAttributes { Bold = true }; }
        }

        public static TextAttributes SuperscriptText
        {
            get { return new TextAttributes { Superscript = true }; }
        }

        public static TextAttributes FootnoteText
        {
            get { return new TextAttributes { SmallFont = true }; }
        }

        public static TextAttributes JustifiedText
        {
            get { return new TextAttributes { Justify = true }; }
        }

        public static TextAttributes PrivateAttributes
        {
            get { return new TextAttributes { Private = true }; }
        }

        public static TextAttributes PrivateBoldAttributes
        {
            get { return new TextAttributes { Private = true, Bold = true }; }
        }

        public bool Center { set; get; }

        public bool Justify { set; get; }

        public bool Bold { set; get; }

        public bool Superscript { set; get; }

        public bool SmallFont { set; get; }

        public bool Private { set; get; }

        public override string ToString()
        {
            return string.Format("Center: {0}, Justify: {1}, Bold: {2}, Superscript: {3}, SmallFont: {4}, Private: {5}", Center, Justify, Bold, Superscript, SmallFont, Private);
        }

        /// <summary>
        /// Two instances are equal only when all six flags match. A null or a different type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TextAttributes;
            if (other == null)
                return false;

            return this.Center == other.Center &&
                   this.Justify == other.Justify &&
                   this.Bold == other.Bold &&
                   this.Superscript == other.Superscript &&
                   this.SmallFont == other.SmallFont &&
                   this.Private == other.Private;
        }

        /// <summary>
        /// The hash comes from ToString, which includes every flag, so equal instances hash alike.
        /// Because the flags are mutable, the hash changes after a flag changes, so an instance
        /// must not be changed while used as a dictionary or set key.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
    }
}
