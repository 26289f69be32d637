/*
 * Builds a list of AutonumberingTreeNode from Open XML SdtElement content controls, with
 * AutonumberingTreeAlgorithmType choosing between the Insert and Delete variants.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Logic.Data;

namespace RalreLin.Word.Logic.Autonumbering
{
    public enum AutonumberingTreeAlgorithmType
    {
        Insert, Delete
    }

    public interface IAutonumberingTree : IRalreLinSublogic
    {
        List<AutonumberingTreeNode> CreateEditorialUnitsList(AutonumberingTreeAlgorithmType algorithm, IEnumerable<SdtElement> sdtElements);
    }
}
