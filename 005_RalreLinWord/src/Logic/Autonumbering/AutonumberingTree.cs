/*
 * Builds an editorial-unit list from content controls. It creates a new deletion or insertion
 * algorithm object for the requested type and hands it the controls as a list.
 */
using RalreLin.Word.Logic.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace RalreLin.Word.Logic.Autonumbering
{
    public class AutonumberingTree : IAutonumberingTree, IRalreLinSublogic
    {
        public List<AutonumberingTreeNode> CreateEditorialUnitsList(
            AutonumberingTreeAlgorithmType algorithm,
            IEnumerable<SdtElement> sdtElements)
        {
            var algoProvider = GetAlgorithm(algorithm);
            // The sequence is materialized once before the algorithm sees it.
            return algoProvider.CreateEditorialUnitTree(sdtElements.ToList());
        }

        private AutonumberingTreeBase GetAlgorithm(
            AutonumberingTreeAlgorithmType algorithm)
        {
            switch (algorithm)
            {
                case AutonumberingTreeAlgorithmType.Delete: return new AutonumberingTreeDeletion();
                case AutonumberingTreeAlgorithmType.Insert: return new AutonumberingTreeInsertion();
                // Any other algorithm value throws an ArgumentException without a message.
                default: throw new ArgumentException();
            }
        }
    }
}
