/*
 * Exposes the ribbon's icons as read-only properties, each returning a bitmap from the project
 * resources. The properties cover buttons, both large and normal, and the group images. The class
 * derives from RibbonGroup but never raises a change, so the bitmaps do not change at runtime. The
 * property names mostly match the resource names; LogOut is the exception.
 */
using System.Drawing;
using RalreLin.UI.Properties;

namespace RalreLin.UI.Ribbon
{
    public class RibbonIcons : RibbonGroup
    {
        /// <summary>
        /// Each getter reads the resource again on every access; this class keeps no copy of its
        /// own.
        /// </summary>
        public Bitmap InsertSectionSignLarge => Resources.InsertSectionSignLarge;
        public Bitmap AddAttachmentLarge => Resources.AddAttachmentLarge;
        public Bitmap CreateNewLarge => Resources.CreateNewLarge;
        public Bitmap UserNormal => Resources.UserNormal;
        public Bitmap OtherEditorialUnitLarge => Resources.OtherEditorialUnitLarge;

        public Bitmap CheckLinguisticErrorsLarge => Resources.CheckLinguisticErrorsLarge;
        public Bitmap BibliographyManagementLarge => Resources.BibliographyManagementLarge;

        public Bitmap FindInLexLarge => Resources.FindInLexLarge;
        public Bitmap RunLexLarge => Resources.RunLexLarge;

        /// <summary>
        /// The property name drops the Large suffix, but it returns the large resource.
        /// </summary>
        public Bitmap LogOut => Resources.LogOutLarge;

        public Bitmap SendCurrentDocumentLarge => Resources.SendCurrentDocumentLarge;

        public Bitmap DeleteLinksLarge => Resources.DeleteLinksLarge;
        public Bitmap CheckDocumentLarge => Resources.CheckDocumentLarge;
        public Bitmap CheckSelectionLarge => Resources.CheckSelectionLarge;
        public Bitmap RemoveLinksLarge => Resources.RemoveLinksLarge;
        public Bitmap LinkOptionsLarge => Resources.LinkOptionsLarge;
        public Bitmap ShowLinksLarge => Resources.ShowLinksLarge;
        /// <summary>
        /// The Normal entries from here on hold the images for groups rather than for buttons.
        /// </summary>
        public Bitmap CheckDocumentGroupNormal => Resources.CheckDocumentGroupNormal;
        public Bitmap DateGroupNormal => Resources.DateGroupNormal;
        public Bitmap LinksGroupNormal => Resources.LinksGroupNormal;
        public Bitmap RalreLinGroupNormal => Resources.RalreLinGroupNormal;
        public Bitmap OthersGroupNormal => Resources.OthersGroupNormal;
        public Bitmap SipLexGroupNormal => Resources.SipLexGroupNormal;
        public Bitmap OwnAddressDatabaseLarge => Resources.OwnAddressDatabaseLarge;
        public Bitmap About => Resources.About;
        public Bitmap Help => Resources.Help;
    }
}
