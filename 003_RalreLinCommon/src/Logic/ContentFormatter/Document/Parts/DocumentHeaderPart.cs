/*
 * Defines the tree node that all document parts share, and a header part that turns its own fields
 * into paragraphs. DocumentPartBase keeps an ordered child list, finds a node by Id depth first,
 * and by default flattens the tree into building blocks by concatenating each child's blocks in
 * order. Subclasses override GetBuildingBlocks to emit their own blocks and OnPartAdded to react
 * when a child is inserted. DocumentHeaderPart does not call the base flattening, so its output
 * comes only from Name, Authority, Day and Title and never from child parts.
 */
using System.Collections.Generic;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;

namespace RalreLin.Common.Logic.ContentFormatter.Document.Parts
{
    public class DocumentHeaderPart : DocumentPartBase
    {
        public Content Name { get; set; }
        public Content Authority { get; set; }
        public Content Day { get; set; }
        public Content Title { get; set; }

        public override IEnumerable<BuildingBlock> GetBuildingBlocks()
        {
            var result = new List<BuildingBlock>();

            // The same instance is added twice at the end, so both trailing blank entries refer to
            // one object.
            var emptyParagraph = new TextParagraph(false);

            if (Name != null)
            {
                var namePart = new TextParagraph(TextAttributes.HeaderText, Name);
                // Authority is shown only on the name paragraph, after a line break; with Name
                // null a set Authority is dropped.
                if (Authority != null)
                {
                    namePart.AddLineBreak();
                    namePart.AddContent(Authority);
                }

                result.Add(namePart);
            }

            if (Day != null)
            {
                var dayPart = new TextParagraph(TextAttributes.CenteredText, Day);
                result.Add(dayPart);
            }

            if (Title != null)
            {
                var titlePart = new TextParagraph(TextAttributes.HeaderText, Title);
                result.Add(titlePart);
            }

            // Two blank entries always close the header, so even with all four fields null the
            // result has two blocks.
            result.Add(emptyParagraph);
            result.Add(emptyParagraph);

            return result;
        }
    }

    public abstract class DocumentPartBase : IDocumentPart
    {
        private readonly List<IDocumentPart> _documentParts;
        public string Id { get; set; }

        protected DocumentPartBase()
        {
            _documentParts = new List<IDocumentPart>();
        }

        public void AddPart(IDocumentPart part)
        {
            // Appending then calling the hook lets subclasses adjust the part, such as setting its
            // indent, when it joins the tree.
            _documentParts.Add(part);
            OnPartAdded(part);
        }

        public void AddPartFirst(IDocumentPart part)
        {
            // Puts the part before all existing children, so it comes first in the flattened
            // output; the hook still runs as for AddPart.
            _documentParts.Insert(0, part);
            OnPartAdded(part);
        }

        public List<IDocumentPart> GetParts()
        {
            // Returns the live list, so changes made through it alter the children directly and do
            // not run OnPartAdded.
            return _documentParts;
        }

        public IDocumentPart GetElementById(string id)
        {
            // This node is checked before its children; a null id matches any part whose Id is
            // still null.
            if (Id == id) return this;

            // Searches child subtrees in insertion order and returns the first match, so with
            // duplicate ids the earliest in document order wins.
            foreach (var part in _documentParts)
            {
                var found = part.GetElementById(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public virtual IEnumerable<BuildingBlock> GetBuildingBlocks()
        {
            // Concatenates child blocks in insertion order, e.g. children yielding 2 and 3 blocks
            // give 5 blocks in that order.
            var foundBuildingBlocks = new List<BuildingBlock>();
            foreach (var part in _documentParts)
                foundBuildingBlocks.AddRange(part.GetBuildingBlocks());

            return foundBuildingBlocks;
        }

        /// <summary>
        /// Empty by default, so parts that do not override it accept any child unchanged.
        /// </summary>
        protected virtual void OnPartAdded(IDocumentPart part)
        {
        }
    }
}
