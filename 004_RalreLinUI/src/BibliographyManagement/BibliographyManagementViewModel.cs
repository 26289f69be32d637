/*
 * Search trims the phrase and runs the Lex query on a worker thread through the authenticated
 * invoker. It then posts the results back through the dispatcher, where the list, the first-entry
 * selection and the busy flag are set together. The selected entry feeds the three detail
 * properties and enables Insert and ShowInLex. MoveSelection walks that selection within the
 * list's bounds. Insert checks that the document can take text before writing and closing the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Services;
using RalreLin.Common.Services.LexApi;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.Utils;
using RalreLin.Word.Logic;

namespace RalreLin.UI.BibliographyManagement
{
    /// <summary>
    /// Searches the Lex bibliography for a phrase (by title and by author), shows the selected
    /// entry and inserts its description at the cursor.
    /// </summary>
    public class BibliographyManagementViewModel : ViewModelBase, IBibliographyManagementViewModel
    {
        private readonly ILexApiService _lexApiService;
        private readonly IBasicLogic _basicLogic;
        private readonly IAuthenticatedInvoker _authenticatedInvoker;
        /// <summary>
        /// Captured on the constructing (UI) thread; the search runs on a worker and comes back
        /// through it.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// While true, SearchBibliographyCommand cannot execute, so a second search cannot start
        /// during a running one. Both the success path and the failure path of Search clear it.
        /// </summary>
        private bool _searchingProcessInProgress;
        private string _searchPhrase;
        private List<BibliographyEntry> _bibliographyItems;
        private BibliographyEntry _selectedBibliographyItem;

        public bool SearchingProcessInProgress
        {
            get { return _searchingProcessInProgress; }
            set
            {
                _searchingProcessInProgress = value;
                RaisePropertyChanged(() => SearchingProcessInProgress);
            }
        }

        public string SearchPhrase
        {
            get { return _searchPhrase; }
            set
            {
                _searchPhrase = value;
                RaisePropertyChanged(() => SearchPhrase);
            }
        }

        /// <summary>
        /// Empty until the first search.
        /// </summary>
        public string SearchResultCountCaption => BibliographyItems == null
            ? string.Empty
            : $"{BibliographyItems.Count} {Resources.BibliographyManagementView_SearchResultCountCaption}";

        public List<BibliographyEntry> BibliographyItems
        {
            get { return _bibliographyItems; }
            private set
            {
                // The caption is derived from the list's count, so it is raised together with the
                // list. For example, 3 entries give "3 " followed by the resource caption.
                _bibliographyItems = value;
                RaisePropertyChanged(() => BibliographyItems);
                RaisePropertyChanged(() => SearchResultCountCaption);
            }
        }

        public BibliographyEntry SelectedBibliographyItem
        {
            get { return _selectedBibliographyItem; }
            set
            {
                // The detail properties only read this field, so each must be raised here or the
                // view would keep showing the previous entry's title, authors and publisher.
                _selectedBibliographyItem = value;
                RaisePropertyChanged(() => SelectedBibliographyItem);
                RaisePropertyChanged(() => SelectedBibliographyItemTitle);
                RaisePropertyChanged(() => SelectedBibliographyItemAuthors);
                RaisePropertyChanged(() => SelectedBibliographyItemPublisher);
            }
        }

        public string SelectedBibliographyItemTitle => SelectedBibliographyItem?.Title;

        public string SelectedBibliographyItemAuthors => SelectedBibliographyItem?.Authors;

        public string SelectedBibliographyItemPublisher => SelectedBibliographyItem?.Publisher;

        public RelayCommand InsertCommand { get; private set; }
        public RelayCommand ShowInLexCommand { get; private set; }
        public RelayCommand SearchBibliographyCommand { get; private set; }
        public RelayCommand SelectNextBibliographyEntryCommand { get; private set; }
        public RelayCommand SelectPreviousBibliographyEntryCommand { get; private set; }

        public BibliographyManagementViewModel(ILexApiService lexApiService, IBasicLogic basicLogic, IAuthenticatedInvoker authenticatedInvoker)
        {
            _lexApiService = lexApiService;
            _basicLogic = basicLogic;
            _authenticatedInvoker = authenticatedInvoker;

            InsertCommand = new RelayCommand(Insert, () => SelectedBibliographyItem != null);
            ShowInLexCommand = new RelayCommand(ShowInLex, () => SelectedBibliographyItem != null);
            // A null, empty or whitespace-only phrase disables search, so Search never sends an
            // empty phrase when started through this command.
            SearchBibliographyCommand = new RelayCommand(Search, () => !SearchingProcessInProgress && !string.IsNullOrWhiteSpace(SearchPhrase));
            SelectNextBibliographyEntryCommand = new RelayCommand(() => MoveSelection(1));
            SelectPreviousBibliographyEntryCommand = new RelayCommand(() => MoveSelection(-1));
        }

        /// <summary>
        /// The request runs on a worker thread; sign-in is asked for through the authenticated
        /// invoker when the API refuses.
        /// </summary>
        private void Search()
        {
            // Set before the task starts so the command is disabled at once, even before the
            // worker runs.
            SearchingProcessInProgress = true;
            // Read on the UI thread before the worker starts, so edits made while the query runs
            // do not change it.
            var phrase = SearchPhrase.Trim();

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Stays null if the invoker never runs the delegate; the dispatcher step then
                    // shows an empty list.
                    List<BibliographyEntry> entries = null;
                    _authenticatedInvoker.Invoke(() => entries = _lexApiService.GetBibliographyEntries(phrase).ToList());

                    // Invoke blocks the worker until the UI thread has applied the results, so the
                    // property changes are raised on the thread that owns the view.
                    _dispatcher.Invoke(() =>
                    {
                        BibliographyItems = entries ?? new List<BibliographyEntry>();
                        // On an empty result this is null, which disables Insert and ShowInLex.
                        SelectedBibliographyItem = BibliographyItems.FirstOrDefault();
                        SearchingProcessInProgress = false;
                    });
                }
                catch (Exception ex)
                {
                    // Failures of the query or of the invoker land here. The flag is cleared first
                    // so the user can search again after the error is shown.
                    _dispatcher.Invoke(() =>
                    {
                        SearchingProcessInProgress = false;
                        ExceptionHandler.HandleException(ex, Logger, true, Resources.BibliographyManagementView_Error_Exception);
                    });
                }
            });
        }

        /// <summary>
        /// Moves the selection by one entry, staying within the list; with no selection the first
        /// entry is selected.
        /// </summary>
        private void MoveSelection(int step)
        {
            if (BibliographyItems == null || BibliographyItems.Count == 0)
            {
                return;
            }

            // IndexOf gives -1 when nothing is selected, which selects the first entry. Otherwise
            // the index is clamped: with 5 entries, index 4 and step 1 give min(4, 5) = 4; index 0
            // and step -1 give max(0, -1) = 0.
            var index = BibliographyItems.IndexOf(SelectedBibliographyItem);
            index = index < 0 ? 0 : Math.Max(0, Math.Min(BibliographyItems.Count - 1, index + step));
            SelectedBibliographyItem = BibliographyItems[index];
        }

        /// <summary>
        /// Inserts the entry as cited ("authors, title, publisher") at the cursor and closes the
        /// window.
        /// </summary>
        private void Insert()
        {
            // When the cursor cannot take text, an error box is sent through the messenger and the
            // window stays open.
            if (!_basicLogic.CanInsertText())
            {
                var message = new ShowMessageBoxMessage();
                message.MakeErrorMessage(Resources.BibliographyManagementView_CannotInsertHere);
                Messenger.Default.Send(message);
                return;
            }

            // The command's CanExecute requires a selection, so the entry is not null here. Its
            // ToString gives the inserted citation.
            _basicLogic.InsertText(SelectedBibliographyItem.ToString());
            RaiseRequestClose();
        }

        private void ShowInLex()
        {
            // Process.Start hands the URL to the shell, which opens it with the default handler.
            Process.Start(SelectedBibliographyItem.Url);
        }
    }
}
