/*
 * Holds the ordered text runs of one parsed piece of text; the list starts empty and cannot be
 * replaced from outside.
 */
using System.Collections.Generic;
using RalreLin.Common.Logic.ContentFormatter.Document.BuildingBlocks;

namespace RalreLin.Common.Logic.ContentFormatter.Document
{
    public class Content
    {
        public List<TextRun> Runs { get; private set; }

        public Content()
        {
            Runs = new List<TextRun>();
        }
    }
}
