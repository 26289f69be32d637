/*
 * Builds the lines to write from the link's metadata and signature, then types them at the cursor.
 * It first leaves any content control, so the text lands outside the link's own control. Each line
 * is followed by a paragraph mark.
 */
using System;
using System.Collections.Generic;
using RalreLin.Common.Links;
using RalreLin.Word.Extensions;
using RalreLin.Word.Properties;

namespace RalreLin.Word.Logic.Links
{
    /// <summary>
    /// Writes what the Lex API reported about a linked act at the cursor: title and validity, its
    /// signature and its entry into force, one paragraph each.
    /// </summary>
    public class MetadataBuilder : IMetadataBuilder, IRalreLinSublogic
    {
        private readonly IApplication _application;

        public MetadataBuilder(IApplication application)
        {
            _application = application;
        }

        /// <exception cref="InvalidOperationException">Thrown when the link has no metadata yet.</exception>
        public void InsertLinkMetadata(Link link)
        {
            // Checked first, because the first two lines both read the metadata.
            if (link.Metadata == null)
            {
                throw new InvalidOperationException("The link has no metadata.");
            }

            var lines = new List<string>
            {
                string.Format(Resources.LinksLogic_MetadataActValidityFormat, link.Metadata.Title, GetValidityText(link.Metadata.Validity)),
                string.Format(Resources.LinksLogic_MetadataSignatureWithDateFormat, link.Signature)
            };

            // Without an entry-into-force date only two lines are written; with one, three.
            if (link.Metadata.EntryIntoForceDate.HasValue)
            {
                lines.Add(string.Format(Resources.LinksLogic_MetadataEffectiveDateFormat,
                    link.Metadata.EntryIntoForceDate.Value.ToString(DateLogic.DateFormat)));
            }

            using (var selection = _application.Selection)
            {
                selection.LeaveContentControl();
                foreach (var line in lines)
                {
                    selection.TypeText(line);
                    // A paragraph mark also follows the last line, so the cursor ends on a new
                    // empty paragraph.
                    selection.TypeParagraph();
                }
            }
        }

        private static string GetValidityText(ObjectValidityType validity)
        {
            switch (validity)
            {
                case ObjectValidityType.Valid: return Resources.LinksLogic_ActValidityType_Actual;
                case ObjectValidityType.Pending: return Resources.LinksLogic_ActValidityType_Waiting;
                case ObjectValidityType.Repealed: return Resources.LinksLogic_ActValidityType_Archive;
                // Any other value, including a number that names no member, gets the not-evaluated
                // text.
                default: return Resources.LinksLogic_ActValidityType_NotEvaluated;
            }
        }
    }
}
