/*
 * Renumbers editorial units after a deletion by walking them in order against an expected Uid
 * counter that starts at 1. Elements whose stored Uid matches the counter take the shared
 * numbering path. The others are checked by five rules and either rejected or renumbered by
 * UpdateNumberIfNextUidIsNotCorrect. Each accepted element gets the counter as its new Uid, so
 * gaps left by deleted units close. Argument and InvalidOperation exceptions from the walk are
 * turned into ThrowException for the current element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Properties;

namespace RalreLin.Word.Logic.Autonumbering
{
    public class AutonumberingTreeDeletion : AutonumberingTreeBase
    {


        public override List<AutonumberingTreeNode> CreateEditorialUnitTree(List<SdtElement> sdtElements)
        {
            CreateAutonumberingElementsList(sdtElements);

            // An empty input returns before ResetDefaultValues, which needs a first element.
            if (AutonumberingElements.Count <= 0)
                return new List<AutonumberingTreeNode>();
            
            try
            {
                UpdateNumberAndCreateTree();
            }
            catch (ArgumentNullException)
            {
                // ThrowException always throws, so the return below is reached only after a walk
                // with no errors.
                ThrowException(CurrentAutonumberingElement.SdtElement, CurrentAutonumberingElement.Id);
            }
            catch (InvalidOperationException)
            {
                ThrowException(CurrentAutonumberingElement.SdtElement, CurrentAutonumberingElement.Id);
            }
            catch (ArgumentException)
            {
                ThrowException(CurrentAutonumberingElement.SdtElement, CurrentAutonumberingElement.Id);
            }

            return ResultTree;
        }

        private void UpdateNumberAndCreateTree()
        {

            ResetDefaultValues();

            // Expected Uid of the next accepted element; it advances only when an element is
            // accepted.
            var nextElementUid = 1;

            foreach (var element in AutonumberingElements)
            {
                SetCurrentValues(element);

                // For example, after unit 3 is deleted the stored Uids run 1, 2, 4; when the
                // counter is 3 the element with Uid 4 goes to the checks.
                if (CurrentAutonumberingElement.Uid == nextElementUid) //check if Uid is correct
                {
                    UpdateNumberIfNextUidIsCorrect();
                }
                else
                {
                    if (CurrentIdHasIncorrectLevel()
                        || CurrentElementHasDifferentIdButTheSameLevel()
                        || CurrentChildrenIdIsNotEqualCurrentId()
                        || CurrentLevelIsUsingWithOtherId()
                        || CurrentElementIsFirstButNotAtFirstLevel(nextElementUid))
                    {
                        IncorrectAutonumbering.Add(CurrentAutonumberingElement);
                        // A rejected element leaves the counter and PreviousAutonumberingElement
                        // unchanged, so the next element is still checked against them.
                        continue;
                    }
                    UpdateNumberIfNextUidIsNotCorrect();
                }

                ChangeCurrentBranch();

                AddNodeToCurrentBranch();
                SetValuesForCurrentNode();


                // The counter becomes the new Uid; this runs after SetValuesForCurrentNode because
                // the level is read from the node.
                SetContentControlTagData(nextElementUid);
                ClearChildrenIdFromTag();
                SetParameterInParentTag(TagDataKeys.ChildrenId);
                // Refreshes ChildrenId from the element's own TagData so the next element's
                // CurrentChildrenIdIsNotEqualCurrentId check sees it.
                CurrentAutonumberingElement.ChildrenId = CurrentAutonumberingElement.TagData[TagDataKeys.ChildrenId];

                PreviousAutonumberingElement = CurrentAutonumberingElement;

                nextElementUid++;
            }

            // The last accepted element has nothing after it, so its ChildrenId is cleared; when
            // nothing was accepted the synthetic element has no control and the call returns at
            // once.
            RemoveDataKeyFromTag(PreviousAutonumberingElement.SdtElement, TagDataKeys.ChildrenId);
            RemoveIncorrectContentControls();

        }

        /// <summary>
        /// Numbers an element whose Uid is off. At the previous element's level it is the next
        /// sibling. With a known Id it returns to that Id's level. Otherwise a deeper element
        /// starts at index 1 and a shallower one counts earlier nodes with the same Id in its
        /// level's list.
        /// </summary>
        private void UpdateNumberIfNextUidIsNotCorrect()
        {
            if (PreviousAutonumberingElement.Level == CurrentAutonumberingElement.Level)
            {
                if (EncounteredIdInCurrentBranch.Count == 0)
                {
                    EncounteredIdInCurrentBranch.Add(CurrentAutonumberingElement.Id, 1);
                }
                CurrentAutonumberingElement.Index = PreviousAutonumberingElement.Index + 1;
            }
            else if (EncounteredIdInCurrentBranch.ContainsKey(CurrentAutonumberingElement.Id))
            {
                CurrentAutonumberingElement.Level = EncounteredIdInCurrentBranch[CurrentAutonumberingElement.Id];
                CurrentAutonumberingElement.Index = CurrentBranch[CurrentAutonumberingElement.Level - 1]
                    .Count(x => x.CurrentLevel == CurrentAutonumberingElement.Level) + 1;

                // Stores the corrected level in TagData.
                CurrentAutonumberingElement.TagData[TagDataKeys.Level] = CurrentAutonumberingElement.Level.ToString();
            }
            else
            {
                if (PreviousAutonumberingElement.Level < CurrentAutonumberingElement.Level)
                {
                    CurrentAutonumberingElement.Index = 1;
                }
                else
                {
                    // For example, two nodes with this Id already in the level-1 list give index
                    // 3.
                    CurrentAutonumberingElement.Index = CurrentBranch[CurrentAutonumberingElement.Level - 1]
                        .Count(x => x.Id == CurrentAutonumberingElement.Id) + 1;
                }
            }
            CurrentBranch[CurrentAutonumberingElement.Level - 1].Add(CurrentNode);
        }
    }
}
