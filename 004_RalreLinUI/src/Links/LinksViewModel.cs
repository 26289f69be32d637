/*
 * Runs a multi-step dialog that searches the whole Word document, or only the selection, for
 * links. It shows a count summary and then either opens the links task pane or removes the links
 * it found. StartChecking subscribes to the links logic's progress, warning and cancellation
 * events, then runs the search on a new thread through the authenticated invoker. Bound state is
 * passed back through the dispatcher captured at construction. The found links are kept in
 * _documentLinks, which CollectResults counts and UndoChanges removes. Each step and button also
 * reports an action or page view to the statistics service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Links;
using RalreLin.Common.Services;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;

namespace RalreLin.UI.Links
{
    public class LinksViewModel : ViewModelBase, ILinksViewModel, IDataErrorInfo
    {
        private readonly ITaskPanesManager _taskPanes;
        private readonly ILinksLogic _linksLogic;
        private readonly ILinksRemovalLogic _linksRemovalLogic;
        private readonly IAuthenticatedInvoker _authenticatedInvoker;
        private readonly ILongActionFactory _longActionFactory;
        /// <summary>
        /// The field initializer runs in the constructor, so this is the dispatcher of the thread
        /// that creates the view model; the worker thread uses it to reach that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private readonly IRalreLinDocument _ralreLinDocument;
        private readonly IStatisticsService _statisticsService;

        /// <summary>
        /// Stays null until the search has mapped its links; UndoChanges checks for null before
        /// removing anything.
        /// </summary>
        private List<DocumentLink> _documentLinks;
        /// <summary>
        /// Written by Cancel, read by the CancelledRequested handler inside a dispatcher call, and
        /// read again by the worker once the search returns.
        /// </summary>
        private bool _cancelled = false;
        private int _step;
        private bool _cancellationEnabled;
        private int _correctLinksCount = 0;
        private int _possibleLinksCount = 0;
        private string _progressInfo;
        private bool _documentIsBig;
        private string _legalActsForm;
        private string _legalActsLinksForm;
        private int _legalActLinksCount;
        private string _judgmentsForm;
        private string _judgmentsLinksForm;
        private int _judgmentLinksCount;
        private int _progress;

        public bool CancellationEnabled
        {
            get { return _cancellationEnabled; }

            private set
            {
                _cancellationEnabled = value;
                RaisePropertyChanged(() => CancellationEnabled);
            }
        }

        /// <summary>
        /// Built on every read, so the count and word-form setters raise the change for Summary
        /// rather than for their own names, and the combined text refreshes in bindings.
        /// </summary>
        public string Summary
        {
            get
            {
                return string.Format(
                    UI.Properties.Resources.LinksView_Summary_Format,
                    CorrectLinksCount,
                    PossibleLinksCount,
                    LegalActLinksCount,
                    LegalActsLinksForm,
                    LegalActsForm,
                    JudgmentLinksCount,
                    JudgmentsLinksForm,
                    JudgmentsForm);
            }
        }

        public bool UseDocumentRange { get; set; }

        private string CurrentEventAction
        {
            get
            {
                return UseDocumentRange ? "Szukaj powiązań" : "Szukaj powiązań w zaznaczeniu";
            }
        }

        private string PageViewNamePrefix
        {
            get
            {
                return UseDocumentRange ? "Szukaj powiązań" : "Szukaj powiązań w zaznaczeniu";
            }
        }

        /// <summary>
        /// Passed as the event code with every ActionMade call, separating whole-document searches
        /// from selection searches.
        /// </summary>
        private string CurrentEventCode
        {
            get
            {
                return UseDocumentRange ? "SprawdzanieDokSzukajPowiazan" : "SprawdzanieDokSzukajPowiazanZazn";
            }
        }

        public RelayCommand StartCheckingCommand { get; private set; }

        public RelayCommand ShowLinksCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand CloseCommand { get; private set; }

        public bool Done { get; private set; }

        /// <summary>
        /// Dialog stage: 1 before starting, 2 while searching, 3 for results, 4 for the cancelled
        /// screen and 5 once the links have been removed.
        /// </summary>
        public int Step
        {
            get { return _step; }
            set
            {
                _step = value;
                RaisePropertyChanged(() => Step);
            }
        }

        public int CorrectLinksCount
        {
            get { return _correctLinksCount; }

            private set
            {
                _correctLinksCount = value;

                RaisePropertyChanged(() => Summary);
            }
        }

        public int PossibleLinksCount
        {
            get { return _possibleLinksCount; }

            private set
            {
                _possibleLinksCount = value;

                RaisePropertyChanged(() => Summary);
            }
        }

        public string ProgressInfo
        {
            get { return _progressInfo; }

            set
            {
                _progressInfo = value;
                RaisePropertyChanged(() => ProgressInfo);
            }
        }

        public bool DocumentIsBig
        {
            get { return _documentIsBig; }
            set { _documentIsBig = value; RaisePropertyChanged(() => DocumentIsBig); }
        }

        public string LegalActsForm
        {
            get { return _legalActsForm; }
            private set { _legalActsForm = value; RaisePropertyChanged(() => LegalActsForm); }
        }

        public string LegalActsLinksForm
        {
            get { return _legalActsLinksForm; }
            private set
            {
                _legalActsLinksForm = value;
                RaisePropertyChanged(() => Summary);
            }
        }

        public int LegalActLinksCount
        {
            get { return _legalActLinksCount; }

            private set
            {
                _legalActLinksCount = value;
                RaisePropertyChanged(() => Summary);
            }
        }

        public string JudgmentsForm
        {
            get { return _judgmentsForm; }

            private set
            {
                _judgmentsForm = value;
                RaisePropertyChanged(() => Summary);
            }
        }

        public string JudgmentsLinksForm
        {
            get { return _judgmentsLinksForm; }
            private set
            {
                _judgmentsLinksForm = value;
                RaisePropertyChanged(() => Summary);
            }
        }

        public int JudgmentLinksCount
        {
            get { return _judgmentLinksCount; }

            private set
            {
                _judgmentLinksCount = value;
                RaisePropertyChanged(() => Summary);
            }
        }

        public int Progress
        {
            get { return _progress; }

            set
            {
                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        public LinksViewModel(IRalreLinDocument ralreLinDocument, ILinksLogic linksLogic, ILinksRemovalLogic linksRemovalLogic, ITaskPanesManager taskPanes, IAuthenticatedInvoker authenticatedInvoker, ILongActionFactory longActionFactory, IStatisticsService statisticsService)
        {
            Step = 1;

            StartCheckingCommand = new RelayCommand(StartChecking, false);
            ShowLinksCommand = new RelayCommand(ShowLinksPaneAndClose, false);
            CancelCommand = new RelayCommand(Cancel, false);
            CloseCommand = new RelayCommand(Close, false);

            CancellationEnabled = true;

            _ralreLinDocument = ralreLinDocument;
            _taskPanes = taskPanes;
            _linksLogic = linksLogic;
            _linksRemovalLogic = linksRemovalLogic;
            _authenticatedInvoker = authenticatedInvoker;
            _longActionFactory = longActionFactory;
            _statisticsService = statisticsService;

            // The links task panes are hidden while the dialog runs; ShowLinksPaneAndClose reloads
            // them and shows them again.
            taskPanes.HideAll<LinksTaskPaneViewModel>();
        }

        private void StartChecking()
        {
            _statisticsService.ActionMade(CurrentEventCode, "Tak");
            _statisticsService.PageView($"[{PageViewNamePrefix}] Ekran szukania");

            Step = 2;

            // UpdateProgressBar sets Progress through the dispatcher and detaches itself when
            // progress reaches 100.
            _linksLogic.ProgressChanged += UpdateProgressBar;
            _linksLogic.ProgressInfoChanged += UpdateProgressInfo;

            _linksLogic.BigDocumentWarning += () =>
            {
                DocumentIsBig = true;
            };

            // The links logic polls this from the worker thread. The flag is read inside a
            // dispatcher call, on the thread where Cancel writes it, and the result is returned.
            _linksLogic.CancelledRequested += () =>
            {
                bool cancelled = false;
                _dispatcher.Invoke(() =>
                {
                    cancelled = _cancelled;
                });
                return cancelled;
            };

            // Raised once the logic can no longer stop; this turns off CancellationEnabled, which
            // the cancel option binds to.
            _linksLogic.CancellationDisabled += () => _dispatcher.Invoke(() => CancellationEnabled = false);
            // The search runs on its own thread so the dialog keeps responding, and Step changes,
            // results and messages are passed back through _dispatcher.Invoke.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    _authenticatedInvoker.Invoke(
                    // action
                    () =>
                    {
                        var ambiguousSignaturesProcessor = new AmbiguousSignaturesProcessor(_dispatcher);

                        // Events stay disconnected while links are found and content controls are
                        // changed. They are connected again at the end of this action, on the
                        // error path, or in the catch block.
                        _ralreLinDocument.DisconnectEvents();

                        if (UseDocumentRange)
                        {
                            // We want to have two lists, because we want to know which links were already in document.
                            // The latter is used e.g. for displaying annotations.
                            var oldLinks = _ralreLinDocument.CurrentDocument.Links.Select(x => x.Clone()).ToList();

                            // Links come grouped under a Link key. AdjustListOfLinks splits keys
                            // whose signature is missing or is an act, before the remaining
                            // ambiguous keys are resolved against oldLinks.
                            var documentLinks = _linksLogic.FindLinksInDocument();
                            documentLinks = AdjustListOfLinks(documentLinks);
                            _documentLinks = ambiguousSignaturesProcessor.Process(documentLinks, oldLinks);
                            _linksLogic.MapLinksToContentControlsInDocument(_documentLinks);
                            _linksLogic.AdjustContentControls(_documentLinks);
                        }
                        else
                        {
                            var oldLinks = new List<DocumentLink>(_ralreLinDocument.CurrentDocument.Links);
                            // The selection's start index is returned by the search and used to
                            // map the links to the content controls inside the selection.
                            var documentLinks = _linksLogic.FindLinksInSelection(out var selectionStartIndex);
                            documentLinks = AdjustListOfLinks(documentLinks);
                            _documentLinks = ambiguousSignaturesProcessor.Process(documentLinks, oldLinks);
                            _linksLogic.MapLinksToContentControlsInSelection(_documentLinks, selectionStartIndex);
                            _linksLogic.AdjustContentControls(_documentLinks);
                        }

                        // Checked only after the logic has returned, so links already written are
                        // removed by UndoChanges. Step 4 is shown first, and UndoChanges then
                        // moves to step 5.
                        if (_cancelled)
                        {
                            _dispatcher.Invoke(() =>
                            {
                                _statisticsService.PageView($"[{PageViewNamePrefix}] Ekran anulacji");
                                Step = 4;
                            });
                            UndoChanges();
                        }
                        else
                        {
                            // Runs on the dispatcher because CollectResults sets bound properties
                            // and Step.
                            _dispatcher.Invoke(CollectResults);
                        }

                        _ralreLinDocument.ConnectEvents();
                    },
                    // onError
                    () =>
                    {
                        // Error path of the invoker: removes whatever links were already stored
                        // and closes the dialog, then reconnects the document events. They are
                        // disconnected first, as the action may have failed before disconnecting
                        // them, and connecting twice would handle each event twice.
                        _dispatcher.Invoke(() =>
                        {
                            UndoChanges();
                            RaiseRequestClose();
                        });
                        _ralreLinDocument.DisconnectEvents();
                        _ralreLinDocument.ConnectEvents();
                    }, 3);
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e, Logger, false);
                    // As on the invoker's error path, the document events are reconnected once.
                    _ralreLinDocument.DisconnectEvents();
                    _ralreLinDocument.ConnectEvents();
                    // The message depends on the exception type: an ApiException gets text from
                    // ExceptionHandler, a WebException gets the connection text, and anything else
                    // gets the general error text.
                    string message = UI.Properties.Resources.LinksView_Error_Exception;
                    if (e is ApiException)
                        message = ExceptionHandler.GetMessageForException((ApiException)e);
                    if (e is WebException)
                        message = UI.Properties.Resources.LinksView_Error_ConnectionException;

                    // The message box request and the close request are both raised on the
                    // dispatcher thread.
                    _dispatcher.Invoke(() =>
                    {
                        Messenger.Default.Send(new ShowMessageBoxMessage
                        {
                            Icon = MessageBoxImage.Error,
                            Title = UI.Properties.Resources.Name,
                            Message = message
                        });

                        RaiseRequestClose();
                    });
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Splits links which don't refer to any signature or refer to acts into separate entries, so there are no ambiguities for them.
        /// </summary>
        private Dictionary<Link, List<DocumentLink>> AdjustListOfLinks(Dictionary<Link, List<DocumentLink>> foundLinks)
        {
            // For example, a key with no signature and three document links becomes three entries,
            // each keyed by its own document link with a one-element list, while a key with a
            // non-act signature keeps its list unchanged. Dictionary.Add throws if the same key
            // arrives twice.
            var result = new Dictionary<Link, List<DocumentLink>>();

            foreach (var foundLink in foundLinks)
            {
                if (foundLink.Key.Signature == null || foundLink.Key.Signature.IsAct)
                {
                    // If the link doesn't refer to the signature, just add links to the result list.
                    // It doesn't matter that there can be many links on one key, because all logic for filtering
                    // for the result should do the same thing with every link.
                    foreach (var documentLink in foundLink.Value)
                        result.Add(documentLink, new List<DocumentLink>() { documentLink });
                }
                else
                {
                    result.Add(foundLink.Key, foundLink.Value);
                }
            }

            return result;
        }

        private void UpdateProgressInfo(string info)
        {
            this.ProgressInfo = info;
        }

        private void CollectResults()
        {
            _statisticsService.PageView($"[{PageViewNamePrefix}] Ekran z wynikami");

            Step = 3;
            var judgmentsCount = 0;
            var actsCount = 0;

            // A link counts as a judgment only when its signature is a judgment; links without a
            // signature count as acts.
            foreach (var link in _documentLinks)
            {
                if (link.Signature != null && link.Signature.IsJudgment)
                    judgmentsCount++;
                else
                    actsCount++;
            }

            // The singular word is used only for exactly 1, so 0 and 2 both take the plural.
            LegalActsForm = actsCount == 1 ? UI.Properties.Resources.LinksView_Summary_LegalActSingular : UI.Properties.Resources.LinksView_Summary_LegalActPlural;
            LegalActsLinksForm = GetLinkWordForm(actsCount);
            JudgmentsForm = judgmentsCount == 1 ? UI.Properties.Resources.LinksView_Summary_JudgmentSingular : UI.Properties.Resources.LinksView_Summary_JudgmentPlural;
            JudgmentsLinksForm = GetLinkWordForm(judgmentsCount);
            JudgmentLinksCount = judgmentsCount;
            LegalActLinksCount = actsCount;
            // Correct links are those not marked Incorrect, while possible links are all of them;
            // for example, 7 found with 2 incorrect gives 5 of 7.
            CorrectLinksCount = _documentLinks.Count(l => !l.Incorrect);
            PossibleLinksCount = _documentLinks.Count;
            Done = true;
        }

        private void ShowLinksPaneAndClose()
        {
            _statisticsService.ActionMade(CurrentEventCode, "Zakończ");
            // The dialog is closed first; the pane is then reloaded and shown inside a long-action
            // scope, which is disposed when the using block ends.
            RaiseRequestClose();

            using (_longActionFactory.Create())
            {
                _taskPanes.GetViewModel<LinksTaskPaneViewModel>().ReloadData();
                _taskPanes.Show<LinksTaskPaneViewModel>();
            }
        }

        /// <summary>
        /// Polish plural of the word for links. Examples: 1 gives the single form; 3 few; 12 many;
        /// 22 few; 25 many; 112 many; 0 many, since its last digit is 0.
        /// </summary>
        private string GetLinkWordForm(int count)
        {
            if (count == 1)
                return UI.Properties.Resources.LinksView_Summary_OneLink;
            else if (count >= 2 && count <= 4)
                return UI.Properties.Resources.LinksView_Summary_FewLinks;
            else if (count >= 5 && count <= 21)
                return UI.Properties.Resources.LinksView_Summary_MultipleLinks;
            else
            {
                // Above 21 only the last digits matter, and count % 100 excludes 12 to 14. For
                // example, 104 gives few, while 113 gives many.
                var lastDigit = count % 10;
                if (lastDigit >= 2 && lastDigit <= 4 && (count % 100 < 12 || count % 100 > 14))
                    return UI.Properties.Resources.LinksView_Summary_FewLinks;
                else
                    return UI.Properties.Resources.LinksView_Summary_MultipleLinks;
            }
        }

        private void Cancel()
        {
            _statisticsService.ActionMade(CurrentEventCode, "Anuluj");
            // Only sets the flag; the worker sees it through CancelledRequested and once more
            // after the search.
            _cancelled = true;
        }

        private void Close()
        {
            _statisticsService.ActionMade(CurrentEventCode, "Nie");
            RaiseRequestClose();
        }

        private void UpdateProgressBar(int progress)
        {
            // Progress is set on the dispatcher thread; at 100 this handler removes itself from
            // ProgressChanged.
            _dispatcher.Invoke(() => Progress = progress);
            if (progress == 100)
                _linksLogic.ProgressChanged -= UpdateProgressBar;
        }

        private void UndoChanges()
        {
            // _documentLinks is null if the search failed before storing links, and in that case
            // nothing is removed.
            if (_documentLinks != null)
                _linksRemovalLogic.RemoveLinks(_documentLinks);

            // Moves the dialog to step 5 and marks it done on the dispatcher thread, after any
            // removal has finished on the calling thread.
            _dispatcher.Invoke(() =>
            {
                _statisticsService.PageView($"[{PageViewNamePrefix}] Wyniki anulacji");
                Step = 5;
                Done = true;
            });
        }
    }
}
