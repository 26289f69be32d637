/*
 * Builds a tree of numbered editorial units from Word content controls and rewrites each control's
 * tag so the stored numbering matches the tree. A subclass first calls
 * CreateAutonumberingElementsList to parse every SdtElement's tag into an AutonumberingElement,
 * then ResetDefaultValues. For each element in document order it then calls SetCurrentValues, a
 * numbering step, ChangeCurrentBranch, AddNodeToCurrentBranch, SetValuesForCurrentNode and the tag
 * writers. The shared walk state is CurrentBranch, which holds one child list per level along the
 * current path, and EncounteredIdInCurrentBranch, which maps the Ids on that path to their levels.
 * Elements that fail the checks are turned into plain text, and misplaced new units are removed
 * before an InvalidDataException is thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Properties;
using RalreLin.Word.Utils;
namespace RalreLin.Word.Logic.Autonumbering
{
    /// <summary>
    /// Holds the walk cursor shared by the insertion and deletion walks; levels are 1-based, and a
    /// node at level L always goes into CurrentBranch[L - 1].
    /// </summary>
    public abstract class AutonumberingTreeBase
    {

        /// <summary>
        /// Used to read and write content control tags and to read their inner text.
        /// </summary>
        protected ContentControls ContentControls;
        /// <summary>
        /// One parsed element per content control, in the order of the input sequence; it is
        /// rebuilt on each CreateAutonumberingElementsList call.
        /// </summary>
        protected List<AutonumberingElement> AutonumberingElements;
        /// <summary>
        /// Root list of the tree; it is also CurrentBranch[0], so every level-1 node lands here.
        /// </summary>
        protected List<AutonumberingTreeNode> ResultTree;
        /// <summary>
        /// Elements rejected during the walk; RemoveIncorrectContentControls replaces their
        /// controls with text after the loop.
        /// </summary>
        protected List<AutonumberingElement> IncorrectAutonumbering;
        /// <summary>
        /// Last accepted element; it starts as a synthetic level-1 element so the first real
        /// element has something to compare against.
        /// </summary>
        protected AutonumberingElement PreviousAutonumberingElement;
        protected AutonumberingElement CurrentAutonumberingElement;
        /// <summary>
        /// Node for the current element; it is created empty by SetCurrentValues, added to a branch
        /// list by a numbering step, then filled by SetValuesForCurrentNode.
        /// </summary>
        protected AutonumberingTreeNode CurrentNode;
        /// <summary>
        /// Index k holds the children list of the level-k node on the current path, with index 0
        /// being ResultTree; after an element at level L is accepted, the list has L + 1 entries.
        /// </summary>
        protected List<List<AutonumberingTreeNode>> CurrentBranch;
        /// <summary>
        /// Id to level for the units on the current path; ChangeCurrentBranch drops the entries at
        /// the current level and deeper before the current Id is added.
        /// </summary>
        protected Dictionary<string, int> EncounteredIdInCurrentBranch;

        protected AutonumberingTreeBase()
        {
            ContentControls = new ContentControls();
            AutonumberingElements = new List<AutonumberingElement>();
        }

        /// <summary>
        /// Returns the root list of the rebuilt tree; each subclass parses, numbers and rewrites
        /// tags in its own order.
        /// </summary>
        public abstract List<AutonumberingTreeNode> CreateEditorialUnitTree(List<SdtElement> sdtElements);

        /// <summary>
        /// Numbers the current node when its Uid is the expected one and adds it to the list for
        /// its level; the caller must have called SetCurrentValues so that CurrentNode is fresh.
        /// </summary>
        protected void UpdateNumberIfNextUidIsCorrect()
        {

            if (PreviousAutonumberingElement.Id == CurrentAutonumberingElement.Id)
            {
                // The same Id means a sibling of the previous node, whose list sits second from
                // the end; with previous at level 2 and Count 3 the index is 1. At the start only
                // ResultTree exists (Count 1), so the index is clamped to 0.
                var branchIndex = CurrentBranch.Count - 2 == -1 ? 0 : CurrentBranch.Count - 2;
                CurrentAutonumberingElement.Index = PreviousAutonumberingElement.Index + 1;
                CurrentAutonumberingElement.Level = PreviousAutonumberingElement.Level;
                CurrentBranch[branchIndex].Add(CurrentNode);
            }
            else
            {
                // A different Id already on the path goes back to that Id's recorded level; its
                // index counts the nodes of that level already in the list, plus one.
                if (EncounteredIdInCurrentBranch.ContainsKey(CurrentAutonumberingElement.Id))
                {
                    CurrentAutonumberingElement.Level = EncounteredIdInCurrentBranch[CurrentAutonumberingElement.Id];
                    CurrentAutonumberingElement.Index = CurrentBranch[CurrentAutonumberingElement.Level - 1].Count(x => x.CurrentLevel == CurrentAutonumberingElement.Level) + 1;
                }
                else
                {
                    // An Id not yet on the path is a new child one level below the previous
                    // element; for example, previous level 1 gives level 2 and index 1 in the
                    // previous node's children list.
                    CurrentAutonumberingElement.Level = PreviousAutonumberingElement.Level + 1;
                    CurrentAutonumberingElement.Index = 1;
                }
                CurrentBranch[CurrentAutonumberingElement.Level - 1].Add(CurrentNode);
            }
        }

        /// <summary>
        /// Writes the current Id under tagDataKey into the tag of its parent, which is the last
        /// node in CurrentBranch[Level - 2]; for example, a level-3 element updates the last
        /// level-2 node. Level-1 elements, an empty list and unparsable tags leave every tag
        /// unchanged.
        /// </summary>
        protected void SetParameterInParentTag(string tagDataKey)
        {
            if (CurrentAutonumberingElement.Level - 2 < 0)
                return;

            var parent = CurrentBranch[CurrentAutonumberingElement.Level - 2].LastOrDefault();

            if (parent == null)
                return;

            if (!TagData.TryParse(ContentControls.GetTag(parent.ContentControlElement), out var tagData))
                return;

            tagData[tagDataKey] = CurrentAutonumberingElement.Id;
            ContentControls.SetContentControlTag(parent.ContentControlElement, tagData.ToString());
        }

        /// <summary>
        /// Must follow ChangeCurrentBranch, which cleared the current level's entries;
        /// Dictionary.Add throws ArgumentException if the Id is still present. The new empty list
        /// appended here becomes the current node's children.
        /// </summary>
        protected void AddNodeToCurrentBranch()
        {
            EncounteredIdInCurrentBranch.Add(CurrentAutonumberingElement.Id, CurrentAutonumberingElement.Level);
            CurrentBranch.Add(new List<AutonumberingTreeNode>());
        }

        /// <summary>
        /// Relies on AddNodeToCurrentBranch having just appended the empty list that Last()
        /// returns.
        /// </summary>
        protected void SetValuesForCurrentNode()
        {
            CurrentNode.CurrentLevel = CurrentAutonumberingElement.Level;
            CurrentNode.Index = CurrentAutonumberingElement.Index;
            CurrentNode.Children = CurrentBranch.Last();
            CurrentNode.Id = CurrentAutonumberingElement.Id;
            CurrentNode.ContentControlElement = CurrentAutonumberingElement.SdtElement;
        }

        /// <summary>
        /// Cuts the path back to the current level so that indexes 0..Level-1 remain; for example,
        /// Count 4 and Level 2 removes two lists and leaves 2.
        /// </summary>
        protected void ChangeCurrentBranch()
        {
            // The matching entries are copied first because removing from the dictionary while
            // enumerating its lazy Where query would throw InvalidOperationException.
            var idToDelete = EncounteredIdInCurrentBranch.Where(x => x.Value >= CurrentAutonumberingElement.Level).ToDictionary(k => k.Key, v => v.Value);

            foreach (var id in idToDelete)
            {
                EncounteredIdInCurrentBranch.Remove(id.Key);
            }

            // A level beyond the path length leaves the list as it is, and Level equal to Count
            // removes nothing.
            if (CurrentAutonumberingElement.Level > CurrentBranch.Count)
                return;

            CurrentBranch.RemoveRange(CurrentAutonumberingElement.Level, CurrentBranch.Count - CurrentAutonumberingElement.Level);
        }

        /// <summary>
        /// True when the current Id is on the path but at a different level than the one stored for
        /// it.
        /// </summary>
        protected bool CurrentIdHasIncorrectLevel()
        {
            return EncounteredIdInCurrentBranch.ContainsKey(CurrentAutonumberingElement.Id) &&
                   (EncounteredIdInCurrentBranch[CurrentAutonumberingElement.Id] != CurrentAutonumberingElement.Level);
        }

        /// <summary>
        /// True once the path holds any Id and the current element keeps the previous element's
        /// level under a different Id.
        /// </summary>
        protected bool CurrentElementHasDifferentIdButTheSameLevel()
        {
            return EncounteredIdInCurrentBranch.Count != 0 && PreviousAutonumberingElement.Level == CurrentAutonumberingElement.Level &&
                   PreviousAutonumberingElement.Id != CurrentAutonumberingElement.Id;
        }

        /// <summary>
        /// True when the previous element names a ChildrenId and a deeper current element has a
        /// different Id.
        /// </summary>
        protected bool CurrentChildrenIdIsNotEqualCurrentId()
        {
            return PreviousAutonumberingElement.ChildrenId != null && PreviousAutonumberingElement.ChildrenId != CurrentAutonumberingElement.Id && PreviousAutonumberingElement.Level < CurrentAutonumberingElement.Level;
        }

        /// <summary>
        /// On an empty map FirstOrDefault returns a pair with a null Key, so the check only fires
        /// when another Id already owns the current level and the current Id is not on the path.
        /// </summary>
        protected bool CurrentLevelIsUsingWithOtherId()
        {
            var keyValue = EncounteredIdInCurrentBranch.FirstOrDefault(x => x.Value == CurrentAutonumberingElement.Level);
            return !EncounteredIdInCurrentBranch.ContainsKey(CurrentAutonumberingElement.Id) && keyValue.Key != null && keyValue.Key != CurrentAutonumberingElement.Id;
        }

        /// <summary>
        /// Rejects a walk whose first expected element (nextElementUid 1, empty path) sits deeper
        /// than level 1.
        /// </summary>
        protected bool CurrentElementIsFirstButNotAtFirstLevel(int nextElementUid)
        {
            return EncounteredIdInCurrentBranch.Count == 0 && nextElementUid == 1 && CurrentAutonumberingElement.Level > 1;
        }

        /// <summary>
        /// Each rejected control is swapped for a Run holding its inner text plus the resource
        /// suffix; inserting before removing keeps the text at the control's position.
        /// </summary>
        protected void RemoveIncorrectContentControls()
        {
            foreach (var element in IncorrectAutonumbering)
            {
                var incorrectText = ContentControls.GetInnerText(element.SdtElement) + Resources.AutonumbegingProcessLogic_IncorrectEditorialUnit;
                var text = new Text(incorrectText);

                var run = new Run();
                run.AppendChild(text);

                element.SdtElement.InsertAfterSelf(run);
                element.SdtElement.Remove();
            }
        }

        /// <summary>
        /// Sets the key to null and writes the tag back; a null element or an unparsable tag leaves
        /// things unchanged.
        /// </summary>
        protected void RemoveDataKeyFromTag(SdtElement sdtElement, string tagDataKey)
        {
            if (sdtElement == null)
                return;

            if (!TagData.TryParse(ContentControls.GetTag(sdtElement), out var tagData))
                return;
            tagData[tagDataKey] = null;

            ContentControls.SetContentControlTag(sdtElement, tagData.ToString());
        }

        /// <summary>
        /// Clears a ChildrenId that no longer points at a following child. When the Id changes and
        /// Uid differs from the element count, the previous element's key is cleared only when its
        /// stored level is deeper than the current level, meaning the walk moved back up. Otherwise
        /// the key is cleared on the previous sibling.
        /// </summary>
        protected void ClearChildrenIdFromTag()
        {
            if (PreviousAutonumberingElement.Id != CurrentAutonumberingElement.Id && CurrentAutonumberingElement.Uid != AutonumberingElements.Count)
            {
                if (PreviousAutonumberingElement.SdtElement == null)
                    return;

                if (!TagData.TryParse(ContentControls.GetTag(PreviousAutonumberingElement.SdtElement), out var tagData))
                    return;

                // int.Parse on a missing Level throws ArgumentNullException, which the subclasses
                // catch.
                if (int.Parse(tagData[TagDataKeys.Level]) <= CurrentAutonumberingElement.Level)
                    return;

                RemoveDataKeyFromTag(PreviousAutonumberingElement.SdtElement, TagDataKeys.ChildrenId);
            }
            else
            {
                // The current node was already added to this list, so the sibling is second from
                // the end; for example, in [A, B, C] with C current, B is cleared.
                var children = CurrentBranch[CurrentAutonumberingElement.Level - 1];
                if (children.Count - 2 < 0) return;
                var previousSibling = children[children.Count - 2];

                RemoveDataKeyFromTag(previousSibling?.ContentControlElement, TagDataKeys.ChildrenId);
            }
        }

        /// <summary>
        /// If the tag does not parse, the element's fields stay unset, including SdtElement;
        /// missing Level, Uid or NextElementUid values become 0.
        /// </summary>
        protected void ReadTagDataFromContentControl(SdtElement sdtElement, AutonumberingElement autonumberingElement)
        {
            if(!TagData.TryParse(ContentControls.GetTag(sdtElement), out var tagData))
                return;

            autonumberingElement.TagData = tagData;
            autonumberingElement.Id = tagData[TagDataKeys.Id];
            autonumberingElement.ChildrenId = tagData[TagDataKeys.ChildrenId];
            autonumberingElement.SdtElement = sdtElement;
            autonumberingElement.Level = tagData[TagDataKeys.Level] == null ? 0 : int.Parse(tagData[TagDataKeys.Level]);
            autonumberingElement.Uid = tagData[TagDataKeys.Uid] == null ? 0 : int.Parse(tagData[TagDataKeys.Uid]);
            autonumberingElement.NextElementUid = tagData[TagDataKeys.NextElementUid] == null ? 0 : int.Parse(tagData[TagDataKeys.NextElementUid]);
        }

        /// <summary>
        /// Both checks throw through ThrowException, so the walk runs only if no new unit is
        /// misplaced.
        /// </summary>
        protected void CheckPositionOfNewElement()
        {
            CanAddNewAutonumberingElementAtFirstPosition();
            CanAddNewAutonumberingElementAtOtherThanFirstPosition();
        }

        /// <summary>
        /// Pairs each element with the one before it, and pairs the first element with itself so
        /// its equal Id cannot throw. A new unit is rejected when its Id differs from the previous
        /// element's and is not the ChildrenId that the previous element names.
        /// </summary>
        protected void CanAddNewAutonumberingElementAtOtherThanFirstPosition()
        {
            var previousElement = AutonumberingElements[0];

            foreach (var currentEditorialElement in AutonumberingElements)
            {
                if (IsNewAutonumberingElement(currentEditorialElement) && CanNotBeChild(previousElement, currentEditorialElement) && previousElement.Id != currentEditorialElement.Id)
                {
                    ThrowException(currentEditorialElement.SdtElement, currentEditorialElement.Id);
                }
                previousElement = currentEditorialElement;
            }
        }

        protected AutonumberingElement CreateAutonumberingElement(SdtElement sdtElement)
        {
            var autonumberingElement = new AutonumberingElement();
            ReadTagDataFromContentControl(sdtElement, autonumberingElement);
            return autonumberingElement;
        }

        /// <summary>
        /// Removes the control and then always throws InvalidDataException. If the control is the
        /// only child of its parent besides ParagraphProperties, the whole parent is removed so it
        /// is not left holding only properties.
        /// </summary>
        protected void ThrowException(SdtElement sdtElement, string id)
        {
            if (sdtElement.Parent
                    .Elements()
                    .Count(element => !(element is ParagraphProperties)) == 1)
            {
                sdtElement.Parent.Remove();
            }
            else
            {
                sdtElement.Remove();
            }
            throw new InvalidDataException(string.Format("You can't insert {0} here", id));
        }

        /// <summary>
        /// A new unit in first place must share its Id with the second element; a one-element list
        /// is not checked.
        /// </summary>
        protected void CanAddNewAutonumberingElementAtFirstPosition()
        {
            var element = AutonumberingElements[0];
            if (AutonumberingElements.Count > 1 && IsNewAutonumberingElement(element) && element.Id != AutonumberingElements[1].Id)
            {
                ThrowException(element.SdtElement, element.Id);
            }
        }

        protected bool CanNotBeChild(AutonumberingElement previousElement, AutonumberingElement autonumberingElement)
        {
            return previousElement.ChildrenId != null && previousElement.ChildrenId != autonumberingElement.Id;
        }

        /// <summary>
        /// The comparison is done on the string form of Uid.
        /// </summary>
        protected bool IsNewAutonumberingElement(AutonumberingElement autonumberingElement)
        {
            return autonumberingElement.Uid.ToString() == AutonumberingLogic.NewUnitUid;
        }

        /// <summary>
        /// Needs a non-empty AutonumberingElements, because First() throws
        /// InvalidOperationException on an empty list; the subclasses return earlier in that case.
        /// </summary>
        protected void ResetDefaultValues()
        {
            ResultTree = new List<AutonumberingTreeNode>();
            IncorrectAutonumbering = new List<AutonumberingElement>();
            CurrentAutonumberingElement = new AutonumberingElement();
            // The synthetic previous element has level 1, NextElementUid 1 and the first element's
            // Id. A first element treated as correct therefore takes the same-Id path and is added
            // to ResultTree.
            PreviousAutonumberingElement = new AutonumberingElement()
            {
                Level = 1,
                Uid = 0,
                NextElementUid = 1,
                Id = AutonumberingElements.First().Id
            };

            CurrentBranch = new List<List<AutonumberingTreeNode>> { ResultTree };
            EncounteredIdInCurrentBranch = new Dictionary<string, int>();
            CurrentAutonumberingElement.Index = 0;
        }

        /// <summary>
        /// Writes the node's final level, uid and uid + 1 into the TagData object and saves it to
        /// the control.
        /// </summary>
        protected void SetContentControlTagData(int uid)
        {
            CurrentAutonumberingElement.TagData[TagDataKeys.Level] = CurrentNode.CurrentLevel.ToString();
            CurrentAutonumberingElement.TagData[TagDataKeys.Uid] = uid.ToString();
            CurrentAutonumberingElement.TagData[TagDataKeys.NextElementUid] = (uid + 1).ToString();
            ContentControls.SetContentControlTag(CurrentAutonumberingElement.SdtElement, CurrentAutonumberingElement.TagData.ToString());
        }

        /// <summary>
        /// Works on the same object, so every later change to CurrentAutonumberingElement also
        /// changes the entry in AutonumberingElements.
        /// </summary>
        protected void SetCurrentValues(AutonumberingElement autonumberingElement)
        {
            CurrentAutonumberingElement = autonumberingElement;
            CurrentAutonumberingElement.Level = autonumberingElement.Level;
            CurrentAutonumberingElement.Uid = autonumberingElement.Uid;
            CurrentAutonumberingElement.Id = autonumberingElement.Id;
            CurrentAutonumberingElement.SdtElement = autonumberingElement.SdtElement;
            CurrentNode = new AutonumberingTreeNode();
        }

        /// <summary>
        /// Creates one element for every control, including controls whose tag does not parse, in
        /// input order.
        /// </summary>
        protected void CreateAutonumberingElementsList(IEnumerable<SdtElement> sdtElements)
        {
            var sdtElementArray = sdtElements as SdtElement[] ?? sdtElements.ToArray();

            AutonumberingElements = new List<AutonumberingElement>();

            for (var i = 0; i < sdtElementArray.Length; i++)
            {
                var sdtElement = sdtElementArray[i];

                var autonumberingElement = CreateAutonumberingElement(sdtElement);

                AutonumberingElements.Add(autonumberingElement);
            }
        }
    }
}
