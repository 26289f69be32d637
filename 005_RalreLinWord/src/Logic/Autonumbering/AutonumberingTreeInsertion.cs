/*
 * Renumbers editorial units after a new unit is inserted. CheckPositionOfNewElement first rejects
 * a new unit placed where it cannot go. The walk then sends new units through the shared numbering
 * path and checks the others by four rules. Uids are chained through NextElementUid, starting at 1
 * from the synthetic previous element. Exceptions from the walk are turned into ThrowException on
 * the previous element's control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
namespace RalreLin.Word.Logic.Autonumbering
{
    public class AutonumberingTreeInsertion : AutonumberingTreeBase
    {

        public override List<AutonumberingTreeNode> CreateEditorialUnitTree(List<SdtElement> sdtElements)
        {
            CreateAutonumberingElementsList(sdtElements);

            if (AutonumberingElements.Count <= 0)
                return new List<AutonumberingTreeNode>();
            
            try
            {
                // The position check runs before any tag is rewritten.
                CheckPositionOfNewElement();
                UpdateNumberAfterInsert();
            }
            catch (ArgumentNullException)
            {
                // ThrowException always throws, so ResultTree is returned only after a walk with
                // no errors.
                ThrowException(PreviousAutonumberingElement.SdtElement, CurrentAutonumberingElement.Id);
            }
            catch (InvalidOperationException)
            {
                ThrowException(PreviousAutonumberingElement.SdtElement, CurrentAutonumberingElement.Id);
            }
            catch (ArgumentException)
            {
                ThrowException(PreviousAutonumberingElement.SdtElement, CurrentAutonumberingElement.Id);
            }
            return ResultTree;
        }

        private void UpdateNumberAfterInsert()
        {

            ResetDefaultValues();

            foreach (var autonumberingElement in AutonumberingElements)
            {

                SetCurrentValues(autonumberingElement);
                // Units marked as new have no stored position yet, so they always take the
                // sibling-or-child numbering.
                if (autonumberingElement.Uid.ToString() == AutonumberingLogic.NewUnitUid)
                {
                    UpdateNumberIfNextUidIsCorrect();
                    // Checked after numbering: a new unit must match the ChildrenId the previous
                    // element names, if it names one.
                    if (CanNotBeChild(PreviousAutonumberingElement, autonumberingElement))
                    {
                        ThrowException(autonumberingElement.SdtElement, autonumberingElement.Id);
                    }
                }
                else
                {
                    if (CurrentIdHasIncorrectLevel() || CurrentElementHasDifferentIdButTheSameLevel() || CurrentChildrenIdIsNotEqualCurrentId() || CurrentLevelIsUsingWithOtherId())
                    {
                        IncorrectAutonumbering.Add(CurrentAutonumberingElement);
                        continue;
                    }
                    UpdateNumberIfNextUidIsNotCorrectAfterInsert();
                }

                ChangeCurrentBranch();
                AddNodeToCurrentBranch();
                SetValuesForCurrentNode();

                // The tag's Uid comes from the previous element's NextElementUid, which starts at
                // 1.
                SetContentControlTagData(PreviousAutonumberingElement.NextElementUid);
                ClearChildrenIdFromTag();
                SetParameterInParentTag(TagDataKeys.ChildrenId);
                CurrentAutonumberingElement.ChildrenId = CurrentAutonumberingElement.TagData[TagDataKeys.ChildrenId];

                // Extends the chain; for example, a previous NextElementUid of 3 gives Uid 3 and
                // NextElementUid 4, and a rejected element is skipped without consuming a number.
                CurrentAutonumberingElement.Uid = PreviousAutonumberingElement.NextElementUid;
                CurrentAutonumberingElement.NextElementUid = CurrentAutonumberingElement.Uid + 1;
                PreviousAutonumberingElement = CurrentAutonumberingElement;
            }
            RemoveIncorrectContentControls();

        }

        /// <summary>
        /// A matching level or Id makes the element the next sibling. A deeper element is pinned to
        /// one level below the previous element, starts at index 1 and is registered as its
        /// parent's child. A shallower element takes the size of its level's list plus one; for
        /// example, two nodes give index 3.
        /// </summary>
        private void UpdateNumberIfNextUidIsNotCorrectAfterInsert()
        {
            if (PreviousAutonumberingElement.Level == CurrentAutonumberingElement.Level || PreviousAutonumberingElement.Id == CurrentAutonumberingElement.Id)
            {
                CurrentAutonumberingElement.Index = PreviousAutonumberingElement.Index + 1;
            }
            else if (PreviousAutonumberingElement.Level < CurrentAutonumberingElement.Level)
            {
                CurrentAutonumberingElement.Index = 1;
                CurrentAutonumberingElement.Level = PreviousAutonumberingElement.Level + 1;
                SetParameterInParentTag(TagDataKeys.ChildrenId);
            }
            else
            {
                CurrentAutonumberingElement.Index = CurrentBranch[CurrentAutonumberingElement.Level - 1].Count + 1;
            }

            CurrentBranch[CurrentAutonumberingElement.Level - 1].Add(CurrentNode);
        }
    }
}
