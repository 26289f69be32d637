/*
 * Backs a Word task pane that lists the current document's links in two collections, correct and
 * incorrect, rebuilt by ReloadData and shown on two tabs. A selection goes through
 * ChangeSelectedLink, which moves the highlight from the old link to the new one and picks the
 * matching tab. Most commands then act on _selectedLink inside the base Execute wrapper: they
 * record a statistics action and call the logic or API services to insert text, theses, signatures
 * or metadata, open the link, or remove it. Document edits run inside a SuspendedEventsScope.
 * Email sends run on a separate STA thread and disable both send commands until that thread
 * finishes. The context menu commands push and exit a nested dispatcher frame.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Authentication;
using RalreLin.Common.Links;
using RalreLin.Common.Logic.SendDocumentByEmail;
using RalreLin.Common.Services;
using RalreLin.Common.Services.LexApi;
using RalreLin.UI.LinkOpenError;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace RalreLin.UI.TaskPanes.Links
{
    /// <summary>
    /// The pane stays shown only while at least one of the two link lists has entries; every path
    /// that empties both lists calls HideAll for this view model type.
    /// </summary>
    public class LinksTaskPaneViewModel : TaskPaneViewModelBase, ILinksTaskPaneViewModel
    {
        /// <summary>
        /// Created only inside the callback that OnContextMenuGotFocusEvent queues;
        /// OnContextMenuLostFocusEvent ends this frame by clearing its Continue flag.
        /// </summary>
        private DispatcherFrame _frame;
        private readonly IRalreLinDocument _ralreLinDocument;
        private readonly ILinksLogic _linksLogic;
        private readonly ILinksStyleLogic _linksStyleLogic;
        private readonly ILinksRemovalLogic _linksRemovalLogic;
        private readonly ISendDocumentByEmailLogic _sendDocumentByEmailLogic;
        private readonly IDateLogic _dateLogic;
        private readonly ITaskPanesManager _taskPanes;

        private readonly ILexApiService _lexApiService;
        private readonly IBasicLogic _basicLogic;
        private readonly IUiHelpers _uiHelpers;
        private readonly ILongActionFactory _longActionFactory;

        /// <summary>
        /// Assigned only in ChangeSelectedLink, so the highlight shown in Word and this field
        /// change together.
        /// </summary>
        private DocumentLink _selectedLink;

        public DocumentLink SelectedLink
        {
            get => _selectedLink;
            // A selection made from the bound list passes moveCursor as false, so the link is
            // highlighted without asking the style logic to move the cursor; the same value
            // returns at once.
            set => ChangeSelectedLink(value, false);
        }



        /// <summary>
        /// Index 0 is the correct-links tab and 1 the incorrect-links tab, matching how
        /// ChangeSelectedLink maps link.Incorrect; the auto property raises nothing, so each setter
        /// in this class raises SelectedTabIndex itself.
        /// </summary>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// The count is formatted into the resource text; the header is not refreshed on its own
        /// when Links changes, so ReloadData and RemoveSelectedLink raise it explicitly.
        /// </summary>
        public string LinksTabHeader => string.Format(Resources.LinksTaskPaneView_LinksTabHeader, Links.Count());

        public string IncorrectLinksTabHeader => string.Format(Resources.LinksTaskPaneView_IncorrectLinksTabHeader, IncorrectLinks.Count());


        /// <summary>
        /// Either a correct or an incorrect link is enough for the view to be shown.
        /// </summary>
        public override bool CanShowView => Links.Count != 0 || IncorrectLinks.Count != 0;

        public ObservableCollection<DocumentLink> Links { get; private set; }
        
        public ObservableCollection<DocumentLink> IncorrectLinks { get; private set; }

        public RelayCommand MoveCursorToSelectionCommand { get; private set; }
        public RelayCommand AcknowledgeAllChangesCommand { get; private set; }
        public RelayCommand ShowMoreChangesCommand { get; private set; }
        public RelayCommand CollapseChangesCommand { get; private set; }
        public RelayCommand<Change> AcknowledgeChangeCommand { get; private set; }
        public RelayCommand CreateHyperlinkToDocumentCommand { get; private set; }
        public RelayCommand InsertTextAsNewDocumentCommand { get; private set; }
        public RelayCommand InsertTextOfEditorialUnitIntoFootnoteCommand { get; private set; }
        public RelayCommand InsertTextOfEditorialUnitIntoDocumentCommand { get; private set; }
        public RelayCommand InsertTextOfEditorialUnitAsNewDocumentCommand { get; private set; }
        public RelayCommand<Thesis> InsertThesisIntoDocumentCommand { get; private set; }
        public RelayCommand<Thesis> InsertThesisIntoFootnoteCommand { get; private set; }
        public RelayCommand<Thesis> InsertThesisAsNewDocumentCommand { get; private set; }
        public RelayCommand InsertSignatureIntoContentWithChangesCommand { get; private set; }
        public RelayCommand InsertSignatureIntoContentWithPostscriptCommand { get; private set; }
        public RelayCommand InsertSignatureIntoFootnoteWithChangesCommand { get; private set; }
        public RelayCommand InsertSignatureIntoFootnoteWithPostscriptCommand { get; private set; }
        public RelayCommand InsertMetadataIntoContentCommand { get; private set; }


        public RelayCommand ShowDocumentInLexCommand { get; private set; }
        public RelayCommand GotoSelectedLinkCommand { get; private set; }
        public RelayCommand RemoveLinkCommand { get; private set; }
        public RelayCommand SendPdfDocumentByEmailCommand { get; private set; }
        public RelayCommand SendDocxDocumentByEmailCommand { get; private set; }
        public RelayCommand ContextMenuGotFocusCommand { get; private set; }
        public RelayCommand ContextMenuLostFocusCommand { get; private set; }
        public RelayCommand ContextMenuClickCommand { get; private set; }



        /// <summary>
        /// Serves as the CanExecute predicate for both send commands; it is false while a send
        /// thread runs and is set back in that thread's finally block.
        /// </summary>
        private bool _enabledSendEmail = true;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly IStatisticsService _statisticsService;

        public LinksTaskPaneViewModel(
            IRalreLinDocument document,
            ILinksLogic linksLogic,
            ILinksStyleLogic linksStyleLogic,
            ILinksRemovalLogic linksRemovalLogic,
            ISendDocumentByEmailLogic sendDocumentByEmailLogic,
            IDateLogic dateLogic,
            ITaskPanesManager taskPanes,
            IAuthenticatedInvoker authenticatedInvoker,
            ILexApiService lexApiService,
            IBasicLogic basicLogic,
            IUiHelpers uiHelpers,
            ILongActionFactory longActionFactory,
            IAuthenticationContext authenticationContext,
            IStatisticsService statisticsService
        ) : base(authenticatedInvoker)
        {
            // Commands are bound before any field is assigned, but the delegates read the fields
            // only when invoked, so the order does not matter.
            MoveCursorToSelectionCommand = new RelayCommand(MoveCursorToSelection);
            AcknowledgeAllChangesCommand = new RelayCommand(AcknowledgeAllChanges);
            ShowMoreChangesCommand = new RelayCommand(ShowMoreChanges);
            CollapseChangesCommand = new RelayCommand(CollapseChanges);
            AcknowledgeChangeCommand = new RelayCommand<Change>(AcknowledgeChange);
            CreateHyperlinkToDocumentCommand = new RelayCommand(CreateHyperlinkToDocument);
            InsertTextAsNewDocumentCommand = new RelayCommand(InsertTextAsNewDocument);
            InsertTextOfEditorialUnitIntoFootnoteCommand = new RelayCommand(InsertTextOfEditorialUnitIntoFootnote);
            InsertTextOfEditorialUnitIntoDocumentCommand = new RelayCommand(InsertTextOfEditorialUnitIntoDocument);
            InsertTextOfEditorialUnitAsNewDocumentCommand = new RelayCommand(InsertTextOfEditorialUnitAsNewDocument);
            InsertThesisIntoDocumentCommand = new RelayCommand<Thesis>(InsertThesisIntoDocument);
            InsertThesisIntoFootnoteCommand = new RelayCommand<Thesis>(InsertThesisIntoFootnote);
            InsertThesisAsNewDocumentCommand = new RelayCommand<Thesis>(InsertThesisAsNewDocument);
            InsertSignatureIntoContentWithChangesCommand = new RelayCommand(InsertSignatureIntoContentWithChanges);
            InsertSignatureIntoContentWithPostscriptCommand = new RelayCommand(InsertSignatureIntoContentWithPostscript);
            InsertSignatureIntoFootnoteWithChangesCommand = new RelayCommand(InsertSignatureIntoFootnoteWithChanges);
            InsertSignatureIntoFootnoteWithPostscriptCommand = new RelayCommand(InsertSignatureIntoFootnoteWithPostscript);
            InsertMetadataIntoContentCommand = new RelayCommand(InsertMetadataIntoContent);
            ShowDocumentInLexCommand = new RelayCommand(ShowDocumentInLex);
            GotoSelectedLinkCommand = new RelayCommand(GotoSelectedLink);
            RemoveLinkCommand = new RelayCommand(RemoveSelectedLink);
            // Both send commands share one flag, so a running PDF send also blocks a DOCX send and
            // the reverse.
            SendPdfDocumentByEmailCommand = new RelayCommand(SendPdfDocumentByEmail, () => _enabledSendEmail);
            SendDocxDocumentByEmailCommand = new RelayCommand(SendDocxDocumentByEmail, () => _enabledSendEmail);
            ContextMenuGotFocusCommand = new RelayCommand(OnContextMenuGotFocusEvent);
            ContextMenuLostFocusCommand = new RelayCommand(OnContextMenuLostFocusEvent);
            ContextMenuClickCommand = new RelayCommand(OnContextMenuClickEvent);

            // The two collections are created once here and later only cleared and refilled, so
            // views bound to them keep the same instances.
            Links = new ObservableCollection<DocumentLink>();
            IncorrectLinks = new ObservableCollection<DocumentLink>();
            _ralreLinDocument = document;
            _linksLogic = linksLogic;
            _linksStyleLogic = linksStyleLogic;
            _linksRemovalLogic = linksRemovalLogic;
            _sendDocumentByEmailLogic = sendDocumentByEmailLogic;
            _dateLogic = dateLogic;
            _taskPanes = taskPanes;
            _lexApiService = lexApiService;
            _basicLogic = basicLogic;
            _uiHelpers = uiHelpers;
            _longActionFactory = longActionFactory;
            _authenticationContext = authenticationContext;
            _statisticsService = statisticsService;
        }

        /// <summary>
        /// When a link is already selected its tab is left alone; otherwise the correct-links tab
        /// is chosen if it has entries, else the incorrect-links tab.
        /// </summary>
        public override void IsVisibleChanged()
        {
            if (SelectedLink != null)
                return;

            SelectedTabIndex = Links.Count != 0 ? 0 : 1;

            RaisePropertyChanged(() => SelectedTabIndex);
        }

        /// <summary>
        /// Rebuilds both lists from the links of the current document, split by the Incorrect flag.
        /// A link whose Changes is null is treated as having none. For example, a correct link with
        /// 12 changes of which 3 are acknowledged gets 9 entries in UnacknowledgedChanges and the
        /// first 5 of those in UnacknowledgedChangesToShow.
        /// </summary>
        public void ReloadData()
        {
            try
            {
                Links.Clear();
                IncorrectLinks.Clear();
                var correctLinks = _ralreLinDocument.CurrentDocument.Links.Where(l => !l.Incorrect);

                foreach (var link in correctLinks)
                {
                    // The initial window of 5 is the same size CollapseChanges trims back to, and
                    // ShowMoreChanges grows it from this count.
                    link.UnacknowledgedChangesToShow = new ObservableCollection<Change>((link.Changes ?? new List<Change>()).Where(c => !c.Acknowledged).Take(5));
                    link.UnacknowledgedChanges = new ObservableCollection<Change>((link.Changes ?? new List<Change>()).Where(c => !c.Acknowledged));
                    Links.Add(link);
                }

                // Links of the current document are enumerated a second time here; each link lands
                // in exactly one of the two lists.
                var incorrectDocumentLinks = _ralreLinDocument.CurrentDocument.Links.Where(l => l.Incorrect);
                foreach (var link in incorrectDocumentLinks)
                    IncorrectLinks.Add(link);

                // With nothing to show the pane is hidden and the method returns early, skipping
                // the notifications at the end; with only incorrect links the second tab is
                // selected.
                if (Links.Count == 0 && IncorrectLinks.Count == 0)
                {
                    _taskPanes.HideAll<LinksTaskPaneViewModel>();
                    return;
                }
                else if (Links.Count == 0)
                {
                    SelectedTabIndex = 1;
                    RaisePropertyChanged(() => SelectedTabIndex);
                }
            }
            catch (Exception ex)
            {
                // After a failure the notifications below are still raised, so the view matches
                // whatever the lists hold at that point.
                HandleException(ex);
            }

            RaisePropertyChanged(() => Links);
            RaisePropertyChanged(() => IncorrectLinks);
            RaisePropertyChanged(() => LinksTabHeader);
            RaisePropertyChanged(() => IncorrectLinksTabHeader);
        }

        /// <summary>
        /// Removes a link from the document through the removal logic, which can keep the content
        /// control when removeContentControl is false, then drops it from the pane and refreshes
        /// the ribbon. Headers are not raised here; RemoveSelectedLink raises them afterwards.
        /// </summary>
        public void RemoveLink(DocumentLink link, bool removeContentControl = true)
        {
            Execute(() =>
            {
                // The scope is disposed when the block ends, including on the early return after
                // HideAll.
                using (new SuspendedEventsScope(_ralreLinDocument))
                {
                    _linksRemovalLogic.RemoveLink(link, removeContentControl);

                    // The link sits in only one list; Remove on the other returns false and
                    // changes nothing.
                    Links.Remove(link);
                    IncorrectLinks.Remove(link);

                    Messenger.Default.Send(new RefreshRibbonMessage());

                    // At most one tab assignment below can happen: an empty Links with an empty
                    // IncorrectLinks has already returned. For example, removing the last
                    // incorrect link while 3 correct links remain selects tab 0.
                    if (Links.Count == 0 && IncorrectLinks.Count == 0)
                    {
                        _taskPanes.HideAll<LinksTaskPaneViewModel>();
                        return;
                    }
                    else if (Links.Count == 0)
                    {
                        SelectedTabIndex = 1;
                        RaisePropertyChanged(() => SelectedTabIndex);
                    }
                    if (IncorrectLinks.Count == 0)
                    {
                        SelectedTabIndex = 0;
                        RaisePropertyChanged(() => SelectedTabIndex);
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing when the same reference is passed again. Otherwise it takes the highlight
        /// off the previous link, highlights the new one (moving the cursor when asked) and selects
        /// its tab. Passing null clears the selection and leaves the tab unchanged. Notifications
        /// are raised even after a handled exception.
        /// </summary>
        public void ChangeSelectedLink(DocumentLink link, bool moveCursor = true)
        {
            if (link == _selectedLink)
                return;

            try
            {
                using (new SuspendedEventsScope(_ralreLinDocument))
                {
                    // A document without links cannot still hold the previous selection, so it is
                    // forgotten without calling RemoveHighlight on it.
                    if (!_ralreLinDocument.CurrentDocument.Links.Any())
                    {
                        _selectedLink = null;
                    }
                    if (_selectedLink != null)
                    {
                        _linksStyleLogic.RemoveHighlight(_selectedLink);
                    }
                    if (link != null)
                    {
                        _linksStyleLogic.HighlightLink(link, moveCursor);
                        SelectedTabIndex = link.Incorrect ? 1 : 0;
                    }

                    // Assigned last, so if the highlight calls above throw, the previous selection
                    // is kept.
                    _selectedLink = link;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            RaisePropertyChanged(() => SelectedLink);
            RaisePropertyChanged(() => SelectedTabIndex);
        }

        /// <summary>
        /// Highlights the selected link again with cursor movement on. GotoSelectedLink calls this
        /// too, so both commands log the same statistics label, and the action is logged even when
        /// nothing is selected.
        /// </summary>
        private void MoveCursorToSelection()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_GotoSelectedLink);
                if (SelectedLink != null)
                {
                    using (new SuspendedEventsScope(_ralreLinDocument))
                    {
                        _linksStyleLogic.HighlightLink(SelectedLink, true);
                    }
                }
            });
        }

        /// <summary>
        /// Appends up to 10 more unacknowledged changes after the ones already shown, assuming the
        /// shown ones are the leading part of the same filtered order. For example, with 23
        /// unacknowledged and 5 shown, indices 5 to 14 are added for 15 shown; the next call adds
        /// the remaining 8.
        /// </summary>
        private void ShowMoreChanges()
        {
            Execute(() =>
            {
                var changes = _selectedLink.Changes.Where(c => !c.Acknowledged);
                var shownCount = _selectedLink.UnacknowledgedChangesToShow.Count;

                // The filter is a deferred query, so Count() and ElementAt re-enumerate Changes on
                // each step.
                for (var i = shownCount; i < changes.Count() && i < (shownCount + 10); i++)
                {
                    _selectedLink.UnacknowledgedChangesToShow.Add(changes.ElementAt(i));
                }
            });
        }

        /// <summary>
        /// Removes items from the end until 5 remain; a list with 5 or fewer is left as it is.
        /// </summary>
        private void CollapseChanges()
        {
            Execute(() =>
            {
                while (_selectedLink.UnacknowledgedChangesToShow.Count > 5)
                {
                    _selectedLink.UnacknowledgedChangesToShow.RemoveAt(_selectedLink.UnacknowledgedChangesToShow.Count - 1);
                }
            });
        }

        /// <summary>
        /// Marks every change of the selected link as acknowledged, including ones already
        /// acknowledged, and drops each from both displayed lists; a change absent from a list is
        /// skipped by Remove. The link is then highlighted again without moving the cursor.
        /// </summary>
        private void AcknowledgeAllChanges()
        {
            Execute(() =>
            {
                foreach (var change in _selectedLink.Changes)
                {
                    change.Acknowledged = true;
                    _selectedLink.UnacknowledgedChangesToShow.Remove(change);
                    _selectedLink.UnacknowledgedChanges.Remove(change);
                }

                using (new SuspendedEventsScope(_ralreLinDocument))
                {
                    _linksStyleLogic.HighlightLink(_selectedLink, false);
                }
            });
        }

        /// <summary>
        /// Same steps as AcknowledgeAllChanges, but for the single change passed in by the command
        /// parameter.
        /// </summary>
        private void AcknowledgeChange(Change change)
        {
            Execute(() =>
            {
                change.Acknowledged = true;
                _selectedLink.UnacknowledgedChangesToShow.Remove(change);
                _selectedLink.UnacknowledgedChanges.Remove(change);

                using (new SuspendedEventsScope(_ralreLinDocument))
                {
                    _linksStyleLogic.HighlightLink(_selectedLink, false);
                }
            });
        }

        /// <summary>
        /// Logs the action, then lets the links logic insert a hyperlink after the selected link.
        /// </summary>
        private void CreateHyperlinkToDocument()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_CreateHyperlinkToDocument);
                _linksLogic.InsertHyperlinkAfterLink(_selectedLink);
            });
        }

        /// <summary>
        /// The content is fetched at the date the date logic reports for the document, in its own
        /// long action. A second long action creates and focuses the new document and inserts the
        /// HTML. Because the fetch comes first, a fetch failure leaves no empty new document
        /// behind. Judgments also pass their header and theses.
        /// </summary>
        private void InsertTextAsNewDocument()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertTextAsNewDocument);
                var linkedText = string.Empty;

                using (_longActionFactory.Create())
                    linkedText = _lexApiService.GetContent(_selectedLink, _dateLogic.GetDocumentDate());

                using (_longActionFactory.Create())
                {
                    CreateNewDocumentAndFocus();
                    if (_selectedLink.Signature.IsJudgment)
                    {
                        _basicLogic.InsertFullHtml(linkedText, _selectedLink.JudgmentHeader, _selectedLink.Thesises);
                    }
                    else
                    {
                        _basicLogic.InsertFullHtml(linkedText);
                    }
                }
            });
        }

        /// <summary>
        /// Unlike the other inserts, the fetch and insert go through AuthenticatedInvoker.Invoke
        /// with null as the second argument, and the long action is created with the argument 1500.
        /// The text goes into the current document at the selected link's unit.
        /// </summary>
        private void InsertTextOfEditorialUnitIntoDocument()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertTextOfEditorialUnitIntoDocument);
                AuthenticatedInvoker.Invoke(() =>
                {
                    using (_longActionFactory.Create(1500))
                    {
                        var text = _lexApiService.GetContent(_selectedLink, _dateLogic.GetDocumentDate());
                        _basicLogic.InsertEditorialUnitHtml(text, _selectedLink);
                    }
                }, null);
            });
        }
        /// <summary>
        /// The fetch runs inside the long action, but creating the new document and inserting the
        /// text happen after that action has been disposed.
        /// </summary>
        private void InsertTextOfEditorialUnitAsNewDocument()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertTextOfEditorialUnitAsNewDocument);
                string text;

                using (_longActionFactory.Create())
                    text = _lexApiService.GetContent(_selectedLink, _dateLogic.GetDocumentDate());

                CreateNewDocumentAndFocus();
                _basicLogic.InsertEditorialUnitHtml(text, _selectedLink);
            });
        }

        /// <summary>
        /// Inserts the thesis with its header into the current document. FocusContent is called
        /// after Execute returns, outside the wrapped action.
        /// </summary>
        private void InsertThesisIntoDocument(Thesis thesis)
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertThesisIntoDocumentContent);

                using (_longActionFactory.Create(1500))
                    _basicLogic.InsertFullHtml(thesis.ContentWithHeader);
            });

            _uiHelpers.FocusContent();
        }

        /// <summary>
        /// Same as InsertThesisIntoDocument, but the thesis goes into a footnote.
        /// </summary>
        private void InsertThesisIntoFootnote(Thesis thesis)
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertThesisIntoFootnote);

                using (_longActionFactory.Create(1500))
                    _basicLogic.InsertHtmlIntoFootnote(thesis.ContentWithHeader);
            });

            _uiHelpers.FocusContent();
        }
        /// <summary>
        /// The new document is created and focused first, so the thesis HTML that follows is
        /// inserted after the switch.
        /// </summary>
        private void InsertThesisAsNewDocument(Thesis thesis)
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertThesisAsNewDocument);

                using (_longActionFactory.Create())
                {
                    CreateNewDocumentAndFocus();
                    _basicLogic.InsertFullHtml(thesis.ContentWithHeader);
                }
            });
        }

        /// <summary>
        /// Inserts the link's FormattedChanges as plain text. The statistics label here is a
        /// literal string, not a resource.
        /// </summary>
        private void InsertSignatureIntoContentWithChanges()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", "Wstaw publikator do treści z informacją o zmianach");
                _basicLogic.InsertText(_selectedLink.FormattedChanges);
            });

            _uiHelpers.FocusContent();
        }

        /// <summary>
        /// Inserts the link's ShortQuote as plain text instead of the change list.
        /// </summary>
        private void InsertSignatureIntoContentWithPostscript()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", "Wstaw publikator do treści z dopiskiem „z późn. zm.”");
                _basicLogic.InsertText(_selectedLink.ShortQuote);
            });

            _uiHelpers.FocusContent();
        }

        /// <summary>
        /// An InvalidOperationException from the footnote insert becomes an error message box built
        /// from the FootnoteNotInBody resource. Any other exception is left to Execute.
        /// </summary>
        private void InsertSignatureIntoFootnoteWithChanges()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", "Wstaw publikator do przypisu z informacją o zmianach");
                try
                {
                    _basicLogic.InsertTextIntoFootnote(_selectedLink.FormattedChanges);
                }
                catch (InvalidOperationException)
                {
                    var showMessageBoxMessage = new ShowMessageBoxMessage();
                    showMessageBoxMessage.MakeErrorMessage(Resources.LinksTaskPaneViewModel_Error_FootnoteNotInBody);
                    Messenger.Default.Send(showMessageBoxMessage);
                }
            });

            _uiHelpers.FocusContent();
        }
        /// <summary>
        /// Footnote counterpart of InsertSignatureIntoContentWithPostscript, with the same
        /// InvalidOperationException handling as InsertSignatureIntoFootnoteWithChanges.
        /// </summary>
        private void InsertSignatureIntoFootnoteWithPostscript()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", "Wstaw publikator do przypisu  „z późn.zm.”");
                try
                {
                    _basicLogic.InsertTextIntoFootnote(_selectedLink.ShortQuote);
                }
                catch (InvalidOperationException)
                {
                    var showMessageBoxMessage = new ShowMessageBoxMessage();
                    showMessageBoxMessage.MakeErrorMessage(Resources.LinksTaskPaneViewModel_Error_FootnoteNotInBody);
                    Messenger.Default.Send(showMessageBoxMessage);
                }
            });

            _uiHelpers.FocusContent();
        }

        private void InsertTextOfEditorialUnitIntoFootnote()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertTextOfEditorialUnitIntoFootnote);
                // The catch also covers the content fetch, so an InvalidOperationException thrown
                // by GetContent shows the same footnote message.
                try
                {
                    using (_longActionFactory.Create())
                    {
                        var linkedContent = _lexApiService.GetContent(_selectedLink, _dateLogic.GetDocumentDate());
                        _basicLogic.InsertEditorialUnitHtmlIntoFootnote(linkedContent, _selectedLink);
                    }
                }
                catch (InvalidOperationException)
                {
                    var showMessageBoxMessage = new ShowMessageBoxMessage();
                    showMessageBoxMessage.MakeErrorMessage(Resources.LinksTaskPaneViewModel_Error_FootnoteNotInBody);
                    Messenger.Default.Send(showMessageBoxMessage);
                }
            });


            _uiHelpers.FocusContent();
        }

        /// <summary>
        /// A missing-metadata InvalidOperationException is shown as an informational (asterisk)
        /// box, not an error. Unlike the other inserts, this one does not refocus the content
        /// afterwards.
        /// </summary>
        private void InsertMetadataIntoContent()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_InsertMetadataIntoDocumentContent);
                try
                {
                    _linksLogic.InsertLinkMetadata(_selectedLink);

                }
                catch (InvalidOperationException)
                {
                    Messenger.Default.Send(new ShowMessageBoxMessage
                    {
                        Message = Resources.LinksTaskPaneView_Error_LinksMetadataNotFound,
                        Icon = MessageBoxImage.Asterisk
                    });
                }
            });
        }

        /// <summary>
        /// The statistics label depends on whether the signature is an act. The built URL is handed
        /// to Process.Start, which opens it with the system's default handler.
        /// </summary>
        private void ShowDocumentInLex()
        {
            Execute(() =>
            {
                var activity = _selectedLink.Signature.IsAct ?
                            Resources.LinksTaskPaneView_ContextMenu_ShowDocumentInLex :
                            Resources.LinksTaskPaneView_ContextMenu_ShowJudgmentInLex;
                _statisticsService.ActionMade("PanelPowiazan", activity);
                
                try
                {
                    System.Diagnostics.Process.Start(BuildSelectedLinkUrl());
                }
                catch (Exception ex)
                {
                    // On failure the warning is logged and a LinkOpenErrorView window is opened
                    // with the plain link URL, without the unitId part that BuildSelectedLinkUrl
                    // adds.
                    Logger.Warn(ex);
                    Messenger.Default.Send(new OpenWindowMessage()
                    {
                        Argument = _selectedLink.Url,
                        ViewType = typeof(LinkOpenErrorView)
                    });
                }
            });
        }

        private void GotoSelectedLink()
        {
            MoveCursorToSelection();
        }

        /// <summary>
        /// The reference is kept before clearing the selection, so the highlight is removed while
        /// the link still exists in the document; only then is it removed. The headers are raised
        /// here because RemoveLink does not raise them.
        /// </summary>
        private void RemoveSelectedLink()
        {
            Execute(() =>
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_RemoveLink);
                var linkToRemove = _selectedLink;
                ChangeSelectedLink(null);
                RemoveLink(linkToRemove);
                RaisePropertyChanged(() => LinksTabHeader);
                RaisePropertyChanged(() => IncorrectLinksTabHeader);
            });
        }

        /// <summary>
        /// Creates an empty new document and focuses it. Callers insert their content right after
        /// this, so it must run before any insert.
        /// </summary>
        private void CreateNewDocumentAndFocus()
        {
            _basicLogic.CreateNewDocumentWithText(string.Empty);
            _ralreLinDocument.FocusNewestDocument();
        }

        /// <summary>
        /// Both branches send a PDF; only the statistics label differs between judgments and other
        /// documents.
        /// </summary>
        private void SendPdfDocumentByEmail()
        {
            if (_selectedLink.Signature.IsJudgment)
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_SendJudgmentPdfDocumentByEmail);
                SendDocumentByEmail(ConvertFileType.Pdf);
            }
            else
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_SendPdfDocumentByEmail);
                SendDocumentByEmail(ConvertFileType.Pdf);
            }
        }

        /// <summary>
        /// Judgments take a separate path that first writes a temporary DOCX file; other documents
        /// go through the generic send with the Docx type.
        /// </summary>
        private void SendDocxDocumentByEmail()
        {
            if (_selectedLink.Signature.IsJudgment)
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_SendJudgmentDocxDocumentByEmail);
                SendJudgmentDocxByEmail();
            }
            else
            {
                _statisticsService.ActionMade("PanelPowiazan", Resources.LinksTaskPaneView_ContextMenu_SendDocxDocumentByEmail);
                SendDocumentByEmail(ConvertFileType.Docx);
            }
        }

        /// <summary>
        /// Execute wraps only the setup and thread start. Exceptions on the worker thread are
        /// caught and passed to HandleException there, and the finally block re-enables the send
        /// commands whether the send succeeds or fails.
        /// </summary>
        private void SendDocumentByEmail(ConvertFileType fileType)
        {
            Execute(() =>
            {
                SetEnabledSendEmail(false);
                var thread = new Thread(w =>
                {
                    try
                    {
                        var result = _sendDocumentByEmailLogic.SendDocumentByEmail(_selectedLink, fileType);
                        // Results 0 and 1 pass silently; any value above 1 shows the email client
                        // error box, posted through the dispatcher because this runs off the UI
                        // thread.
                        if (result > 1)
                        {
                            Dispatcher.Invoke(() => Messenger.Default.Send(new ShowMessageBoxMessage()
                            {
                                Icon = MessageBoxImage.Hand,
                                Message = Resources.EmailClient_Error
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                    finally
                    {
                        SetEnabledSendEmail(true);
                    }
                });
                // The apartment state must be set before Start; setting it on a started thread
                // throws.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            });
        }

        /// <summary>
        /// Sets the flag behind both send commands and tells their controls, on the UI thread, to
        /// query it again.
        /// </summary>
        private void SetEnabledSendEmail(bool enabled)
        {
            // The flag is written on whichever thread calls, including the send threads; only the
            // RaiseCanExecuteChanged calls go through Dispatcher.Invoke.
            _enabledSendEmail = enabled;
            Dispatcher.Invoke(() =>
            {
                SendPdfDocumentByEmailCommand.RaiseCanExecuteChanged();
                SendDocxDocumentByEmailCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// The content fetch and the temporary file creation run on the calling thread, before the
        /// send commands are disabled. Only the send itself runs on the STA worker thread. Its
        /// finally block re-enables the commands and then deletes the temporary file.
        /// </summary>
        private void SendJudgmentDocxByEmail()
        {
            Execute(() =>
            {
                var linkedContent = string.Empty;
                using (_longActionFactory.Create())
                    linkedContent = _lexApiService.GetContent(_selectedLink, _dateLogic.GetDocumentDate());

                var documentPath = _basicLogic.CreateTmpJudgmentFile(
                    linkedContent,
                    _selectedLink.JudgmentHeader,
                    _selectedLink.Thesises,
                    ConvertFileType.Docx);

                SetEnabledSendEmail(false);
                var thread = new Thread(w =>
                {
                    try
                    {
                        var result = _sendDocumentByEmailLogic.SendJudgemntDocumentByEmail(
                            documentPath,
                            _selectedLink.JudgmentHeader,
                            ConvertFileType.Docx);
                        if (result > 1)
                        {
                            Dispatcher.Invoke(() => Messenger.Default.Send(new ShowMessageBoxMessage()
                            {
                                Icon = MessageBoxImage.Hand,
                                Message = Resources.EmailClient_Error
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                    finally
                    {
                        SetEnabledSendEmail(true);
                        try
                        {
                            // A failed delete is only logged; the file stays in the temp folder.
                            System.IO.File.Delete(documentPath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            });
        }

        /// <summary>
        /// Adds a unitId query parameter when the link's unit converts to a non-empty API id,
        /// choosing the separator by whether a query already exists. For example, url a/b with id x
        /// gives a/b?unitId=x, and a/b?v=2 gives a/b?v=2&amp;unitId=x. A null or empty id returns
        /// the URL unchanged.
        /// </summary>
        private string BuildSelectedLinkUrl()
        {
            var url = _selectedLink.Url;

            var apiId = _selectedLink.Unit.ConvertLinkUnitsToApiIdFormat();
            if (!string.IsNullOrEmpty(apiId))
            {
                if (url.Contains("?"))
                {
                    url += "&";
                }
                else
                {
                    url += "?";
                }

                url = $"{url}unitId={apiId}";
            }

            return url;
        }

        /// <summary>
        /// Queues a callback at Normal priority that creates a new DispatcherFrame and pushes it.
        /// PushFrame runs a nested message loop and does not return until the frame's Continue is
        /// cleared (lost focus) or ExitAllFrames is called (click).
        /// </summary>
        private void OnContextMenuGotFocusEvent()
        {
            Execute(() =>
            {
                Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                        new DispatcherOperationCallback(
                                    delegate
                                    {
                                        _frame = new DispatcherFrame();
                                        System.Windows.Threading.Dispatcher.PushFrame(_frame);
                                        return null;
                                    }
                               ),
                    null);
            });
        }

        private void OnContextMenuLostFocusEvent()
        {
            Execute(() =>
            {
                // Ends only the frame stored most recently in _frame.
                _frame.Continue = false;
            });
        }

        private void OnContextMenuClickEvent()
        {
            Execute(() =>
            {
                // Ends every pushed dispatcher frame, including any no longer referenced by
                // _frame.
                System.Windows.Threading.Dispatcher.ExitAllFrames();
            });
        }
    }
}
