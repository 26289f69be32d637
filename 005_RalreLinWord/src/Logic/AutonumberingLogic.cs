/*
 * Keeps automatic numbering of editorial units held in autonumbering content controls of the
 * active Word document. Inserting a unit adds a text control tagged with the unit id and a
 * placeholder uid, then renumbers the document. Renumbering reads the controls from an Open XML
 * wrapper, and the autonumbering tree arranges them with the Insert or Delete algorithm. Each node
 * is then visited depth-first, its text regenerated and a sequential uid assigned. Deletions
 * arrive one control per call; shared counters group them into a batch, and a batch's renumbering
 * waits for the next Word selection change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.EditorialUnits;
using RalreLin.Word.Enums;
using RalreLin.Word.Exceptions;
using RalreLin.Word.Extensions;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Autonumbering;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Utils;
using Common = RalreLin.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Document = NetOffice.WordApi.Document;
using Selection = NetOffice.WordApi.Selection;
using SdtElement = DocumentFormat.OpenXml.Wordprocessing.SdtElement;
using ContentControl = NetOffice.WordApi.ContentControl;
using ContentControls = RalreLin.Word.Utils.ContentControls;

namespace RalreLin.Word.Logic
{
    [UndoClear]
    public class AutonumberingLogic : IAutonumberingLogic, IRalreLinLogic
    {
        #region Fields

        private readonly IApplication _wordApplication;
        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;
        private readonly IAutonumberingTree _autonumberingTree;
        private readonly IEditorialUnitFormatter _editorialUnitFormatter;
        private readonly ContentControls _contentControls;
        private readonly Common.EditorialUnits.EditorialUnits _editorialUnits;

        /// <summary>
        /// Tags of autonumbering controls removed in the current deletion batch; only whether any
        /// exist is checked.
        /// </summary>
        private readonly List<string> _deletedAutonumberingControlTags;
        /// <summary>
        /// Set once a batch has scheduled renumbering; while it is set, further deletion
        /// notifications are ignored until the selection-change handler resets it.
        /// </summary>
        private bool _updateAutonumberingInProgress;
        /// <summary>
        /// Number of content controls the selection held when the batch started; 0 means no batch
        /// is open.
        /// </summary>
        private int _deletingControlsCount;
        /// <summary>
        /// Deletion notifications received so far in the current batch.
        /// </summary>
        private int _controlsDeleted;

        #endregion

        #region Constants

        /// <summary>
        /// Uid written into a newly inserted unit's tag until renumbering assigns its real one.
        /// </summary>
        public const string NewUnitUid = "-1";

        #endregion

        #region Constructors

        public AutonumberingLogic(IApplication wordApplication, IWordProcessingDocumentFactory wordProcessingDocumentFactory, IAutonumberingTree autonumberingTree, IEditorialUnitFormatter editorialUnitFormatter)
        {
            _wordApplication = wordApplication;
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;

            _deletedAutonumberingControlTags = new List<string>();

            _autonumberingTree = autonumberingTree;
            _editorialUnitFormatter = editorialUnitFormatter;
            _contentControls = new ContentControls();
            _editorialUnits = new Common.EditorialUnits.EditorialUnits();
        }

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Renumbers every autonumbering control. For a control that was just inserted, its unit's
        /// style is first applied to the matching element in the wrapper. The selection start is
        /// saved first and restored afterwards as a collapsed range, so any selection extent is
        /// lost.
        /// </summary>
        public void UpdateAutonumbering(bool afterInsert = false, NetOffice.WordApi.ContentControl insertedContentControl = null)
        {
            using (var selection = _wordApplication.Selection)
            {
                int startCursorPositionInCharacters = selection.Range.Start;
                using (var document = _wordApplication.Document)
                using (var wordProcessingDocumentWrapper = this._wordProcessingDocumentFactory.CreateDocument(document, false))
                {
                    if (insertedContentControl != null)
                    {
                        var contentStyle = GetStyle(insertedContentControl);
                        if (contentStyle != null)
                        {
                            var sdtElement = _contentControls.GetContentControl(wordProcessingDocumentWrapper,
                                insertedContentControl.Tag);
                            _editorialUnitFormatter.SetStyle(sdtElement, contentStyle);
                        }
                    }
                    var numberingStructure = this.CreateNumberingStructure(wordProcessingDocumentWrapper, afterInsert);
                    UpdateAutonumberedControls(numberingStructure);
                }
                selection.SetRange(startCursorPositionInCharacters, startCursorPositionInCharacters);
            }
        }

        /// <summary>
        /// Reads the body's autonumbering controls and has the tree build the list of top-level
        /// nodes; the flag picks the Insert algorithm, otherwise Delete.
        /// </summary>
        public List<AutonumberingTreeNode> CreateNumberingStructure(WordProcessingDocumentWrapper document, bool updateAfterInsert = false)
        {
            var autonumberingControls =
                _contentControls.GetContentControlsFromBody(document, ContentControlType.Autonumbering).ToList();
            List<AutonumberingTreeNode> numberingStructure;
            if (updateAfterInsert)
            {
                numberingStructure = _autonumberingTree.CreateEditorialUnitsList(AutonumberingTreeAlgorithmType.Insert, autonumberingControls);
            }
            else
            {
                numberingStructure = _autonumberingTree.CreateEditorialUnitsList(AutonumberingTreeAlgorithmType.Delete, autonumberingControls);
            }

            return numberingStructure;
        }

        /// <summary>
        /// One counter is shared across all top-level nodes, so uids continue from one tree into
        /// the next: a root with two children followed by another root gets 1, 2, 3, 4.
        /// </summary>
        public void UpdateAutonumberedControls(List<AutonumberingTreeNode> items)
        {
            var counter = 1;

            foreach (var item in items)
            {
                UpdateAutonumberedControl(item, ref counter);
            }
        }

        /// <summary>
        /// Called once per deleted control. The first call of a batch records how many controls the
        /// selection holds. When that many calls have arrived and at least one autonumbering
        /// control was among them, renumbering is deferred to the next selection change; otherwise
        /// the batch ends with nothing to do.
        /// </summary>
        public void RefreshAutonumberingAfterControlsDeleted(NetOffice.WordApi.ContentControl contentControl)
        {
            if (_updateAutonumberingInProgress) return;

            if (_deletingControlsCount == 0)
            {
                ResetDeletingVariables();
                using (Selection selection = _wordApplication.Selection)
                {
                    // The batch size comes from the selection at the first notification. For
                    // example, with three selected controls of which one is autonumbering, the
                    // third call subscribes the handler.
                    _deletingControlsCount = selection.ContentControls.Count;
                }
            }

            if (_contentControls.IsOfType(contentControl, ContentControlType.Autonumbering))
            {
                _deletedAutonumberingControlTags.Add(contentControl.Tag);
            }

            _controlsDeleted++;
            if (_controlsDeleted == _deletingControlsCount && _deletedAutonumberingControlTags.Any())
            {
                _updateAutonumberingInProgress = true;
                // Renumbering is not done here; the handler runs it on the next selection change,
                // then unsubscribes.
                _wordApplication.Word.WindowSelectionChangeEvent += UpdateAutonumberingSelectionChangeEvent;
            }
            else if (_controlsDeleted == _deletingControlsCount)
            {
                // A batch without autonumbering controls is over; the next deletion starts a new one.
                ResetDeletingVariables();
            }
        }

        /// <summary>
        /// Inserts a unit at the cursor. The cursor must be in the body with no content controls
        /// selected; the selection is then cleared, a tagged control is created and the document is
        /// renumbered with the Insert algorithm. If no control comes back, nothing is renumbered.
        /// </summary>
        public void InsertEditorialUnit(EditorialUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException(nameof(unit));
            }

            using (var selection = _wordApplication.Selection)
            using (var document = _wordApplication.Document)
            {
                CheckCursorPosition(selection);
                RemoveSelectionContent(selection);
                // Records whether the cursor's paragraph already has text, which later decides an
                // extra cursor move on Word 2007.
                var moveCursor = ChangeCursorPosition(selection);

                var newContentControl = CreateContentControl(unit, document);

                if (newContentControl == null)
                {
                    return;
                }

                UpdateAutonumbering(true, newContentControl);
                RestoreCursorPosition(newContentControl, unit, moveCursor);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The handler unsubscribes only after renumbering succeeds, while the finally block resets
        /// batch state either way, so after a failure it stays subscribed and runs again on the
        /// next selection change.
        /// </summary>
        private void UpdateAutonumberingSelectionChangeEvent(Selection sel)
        {
            try
            {
                UpdateAutonumbering();
                _wordApplication.Word.WindowSelectionChangeEvent -= UpdateAutonumberingSelectionChangeEvent;
            }
            finally
            {
                ResetDeletingVariables();
            }
        }

        /// <summary>
        /// Pre-order traversal: the node's control text is regenerated from its unit definition and
        /// the node takes the next uid before its children are numbered.
        /// </summary>
        private void UpdateAutonumberedControl(AutonumberingTreeNode treeNode, ref int counter)
        {
            var unit = _editorialUnits.GetUnit(treeNode.Id);
            treeNode.UpdateContentControlText(unit);
            treeNode.SetUid(counter++);

            if (treeNode.Children.Count <= 0)
                return;

            foreach (var node in treeNode.Children)
            {
                UpdateAutonumberedControl(node, ref counter);
            }
        }

        private void ResetDeletingVariables()
        {
            _updateAutonumberingInProgress = false;
            _deletingControlsCount = 0;
            _controlsDeleted = 0;
            _deletedAutonumberingControlTags.Clear();
        }



        /// <summary>
        /// Adds a plain text control over the range and fills it with the unit's text for number 1;
        /// the renumbering that follows sets the real number. From Word 2013 on, the control's
        /// appearance is set to hidden.
        /// </summary>
        private ContentControl InsertAutonumberingContentControl(string tag, EditorialUnit unit, Range range)
        {
            ContentControl contentControl;
            try
            {
                contentControl = range.ContentControls.Add(WdContentControlType.wdContentControlText, range);
            }
            catch (COMException ex)
            {
                if (ex.IsComExceptionIrrelevant())
                {
                    throw new InvalidWordOperationException();
                }

                throw;
            }

            contentControl.Tag = tag;
            contentControl.Range.Text = unit.GenerateUnit(1);
            contentControl.LockContents = false;
            if (_wordApplication.Version >= (float)WordVersion.Word2013)
            {
                contentControl.Appearance = WdContentControlAppearance.wdContentControlHidden;
            }

            return contentControl;
        }

        /// <summary>
        /// Returns the style of the unit named in the control's tag, or null when the tag does not
        /// parse.
        /// </summary>
        private Common.EditorialUnits.Style GetStyle(NetOffice.WordApi.ContentControl contentControl)
        {
            var tagValue = _contentControls.GetTag(contentControl);
            if (!TagData.TryParse(tagValue, out TagData tagData))
                return null;
            var editorialUnit = _editorialUnits.GetUnit(tagData[TagDataKeys.Id]);

            return editorialUnit.Style;
        }

        /// <summary>
        /// Places the cursor just past the new control. It moves one more character on Word 2007
        /// when the paragraph already had text, and once more when the unit has a paragraph style.
        /// </summary>
        private void RestoreCursorPosition(NetOffice.WordApi.ContentControl newContentControl, EditorialUnit unit, bool moveCursor)
        {

            using (var selection = _wordApplication.Selection)
            using (var document = _wordApplication.Document)
            {
                var newCursorPosition = newContentControl.Range.End + 1; //Word add 1 character after control.
                document.Range(newCursorPosition, newCursorPosition).Select();

                if (moveCursor && (int)_wordApplication.Version == (int)WordVersion.Word2007)
                {
                    selection.Move();
                }

                if (unit.Style != null && unit.Style.ParagraphStyle != null)
                {
                    selection.Move();
                }
            }
        }



        /// <summary>
        /// Tags the control with the unit id, the placeholder uid and the Autonumbering type, and
        /// inserts it with screen updating off. An empty string is then written at the position
        /// after the control and the document start is selected; RestoreCursorPosition sets the
        /// final cursor position.
        /// </summary>
        private ContentControl CreateContentControl(EditorialUnit unit, Document document)
        {
            var tagData = new TagData();

            tagData[TagDataKeys.Id] = unit.Id;
            tagData[TagDataKeys.Uid] = NewUnitUid;
            tagData.Type = ContentControlType.Autonumbering;


            using (new DisabledScreenUpdatingScope(_wordApplication))
            {
                var contentControl = InsertAutonumberingContentControl(tagData.ToString(), unit, document.Application.Selection.Range);

                Range range = document.Range(contentControl.Range.End + 1, contentControl.Range.End + 1);
                range.Text = string.Empty;
                document.Range(0, 0).Select();

                return contentControl;
            }
        }

        private void RemoveSelectionContent(Selection selection)
        {
            selection.Clear();
        }

        private void CheckCursorPosition(Selection selection)
        {
            if (!selection.IsInBody() || selection.ContainsContentControls())
            {
                throw new InvalidOperationException("Could not insert editorial unit here.");
            }
        }

        /// <summary>
        /// Returns true when the selection's first paragraph holds more than its paragraph mark,
        /// meaning it already has text.
        /// </summary>
        private bool ChangeCursorPosition(Selection selection)
        {
            var firstParagraph = selection.Paragraphs.FirstOrDefault();
            if (firstParagraph == null)
            {
                return false;
            }

            var selectedParagraph = selection.Paragraphs.FirstOrDefault();
            return selectedParagraph != null && selectedParagraph.Range.Text.Length > 1;
        }

        #endregion

        #endregion
    }
}
