/*
 * Turns a parsed editorial unit into paragraphs whose shape depends on Type: an article gives a
 * bold label, an optional content paragraph and a trailing blank; a higher-order unit emits
 * nothing of its own; a paragraph unit gives only its label; every other type joins label and
 * content into one indented paragraph. Child blocks follow, then an optional Ending paragraph.
 * Child TextParagraphs take Level as their indent when added, so Level has to be set before
 * children are attached.
 */
using System.Collections.Generic;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;

namespace RalreLin.Common.Logic.ContentFormatter.Document.Parts
{
    public class EditorialUnit : DocumentPartBase
    {
        public EditorialUnitType Type { get; set; }
        public Content Label { get; set; }

        public Content Ending { get; set; }
        public Content Content { get; set; }
        public int Level { get; set; }

        public override IEnumerable<BuildingBlock> GetBuildingBlocks()
        {
            var buildingBlocks = new List<BuildingBlock>();
            // Only articles get a closing blank, and it comes after the children and the ending.
            var addEmptyParagraph = false;
            switch (Type)
            {
                case EditorialUnitType.Article:
                    AddArticleUnitParagraph(buildingBlocks);
                    addEmptyParagraph = true;
                    break;
                case EditorialUnitType.HigherOrder:
                    // Do nothing: only contents are added
                    break;
                case EditorialUnitType.Paragraph:
                    AddParagraphUnitParagraph(buildingBlocks);
                    break;
                default:
                    AddLowerOrderUnitParagraph(buildingBlocks);
                    break;
            }

            // Child blocks follow the unit's own label so nested units appear under it.
            buildingBlocks.AddRange(base.GetBuildingBlocks());

            AddEditorialUnitEnding(buildingBlocks);
            if (addEmptyParagraph)
                buildingBlocks.Add(new TextParagraph(false));

            return buildingBlocks;
        }

        /// <summary>
        /// Gives the content paragraph and the child blocks without label or ending; HigherOrder
        /// units and units with null Content contribute only their children.
        /// </summary>
        public IEnumerable<BuildingBlock> GetContentBuildingBlocks()
        {
            var buildingBlocks = new List<BuildingBlock>();

            if (Type != EditorialUnitType.HigherOrder)
            {
                AddContentParagraph(buildingBlocks);
            }

            buildingBlocks.AddRange(base.GetBuildingBlocks());

            return buildingBlocks;
        }

        protected override void OnPartAdded(IDocumentPart part)
        {
            // Only direct TextParagraph children are indented; the indent is copied when the child
            // is added, so a later change to Level does not reach it.
            if (part is TextParagraph)
            {
                var textParagraph = part as TextParagraph;
                textParagraph.Indent = Level;
            }
        }

        private void AddArticleUnitParagraph(List<BuildingBlock> buildingBlocks)
        {
            var labelParagraph = new TextParagraph(TextAttributes.BoldText, Label);
            buildingBlocks.Add(labelParagraph);

            if (Content != null)
            {
                // Unlike lower-order units, an article puts its content in a separate paragraph
                // under the label.
                var contentParagraph = new TextParagraph(TextAttributes.Default, Content);
                buildingBlocks.Add(contentParagraph);
            }
        }

        private void AddParagraphUnitParagraph(List<BuildingBlock> buildingBlocks)
        {
            // Content is not emitted for this type; only the label paragraph appears before the
            // children.
            var labelParagraph = new TextParagraph(TextAttributes.PrivateAttributes, Label);
            buildingBlocks.Add(labelParagraph);
        }

        private void AddEditorialUnitEnding(List<BuildingBlock> buildingBlocks)
        {
            if (Ending != null)
            {
                var contentParagraph = new TextParagraph(TextAttributes.PrivateAttributes, Ending);
                buildingBlocks.Add(contentParagraph);
            }
        }

        private void AddLowerOrderUnitParagraph(List<BuildingBlock> buildingBlocks)
        {
            // Label and content share one paragraph: the content runs are appended after the label
            // runs, and without a label the paragraph starts empty.
            var labelParagraph = Label == null ? new TextParagraph(TextAttributes.Default) : new TextParagraph(TextAttributes.Default, Label);
            if (Content != null)
            {
                labelParagraph.AddContent(Content);
            }
            // Set here because this paragraph is built directly rather than added through
            // OnPartAdded; a unit nested at Level 2 gets indent 2.
            labelParagraph.Indent = Level;
            buildingBlocks.Add(labelParagraph);
        }

        private void AddContentParagraph(List<BuildingBlock> buildingBlocks)
        {
            if (Content != null)
            {
                var contentParagraph = new TextParagraph(TextAttributes.Default, Content);
                buildingBlocks.Add(contentParagraph);
            }
        }
    }
}
