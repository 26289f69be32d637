/*
 * Ribbon callbacks for link detection, showing and removing links, inserting or removing
 * hyperlinks, and toggling Word's print preview. Most link actions first call RestoreLinks. Once
 * per document, it loads saved links, refreshes their data through the authenticated invoker
 * behind a long-action indicator, and then reloads and shows the links task pane. Dialogs run
 * inside a SuspendedEventsScope, so document events are paused until the dialog closes. Handled
 * failures are recorded as a "Błąd" statistics action and passed to ExceptionHandler. The task
 * pane view model is fetched from ITaskPanesManager on every use rather than kept in a field.
 */
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Logging;
using RalreLin.Common.Services;
using RalreLin.Common.Statistics;
using RalreLin.UI.DocumentDate;
using RalreLin.UI.Helpers;
using RalreLin.UI.Links;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Links;
using RalreLin.Word.Utils;
using log4net;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;
using System;
using System.Linq;
using System.Windows;
using ApiException = RalreLin.Common.Services.ApiException;

namespace RalreLin.UI.Ribbon
{
    public class LinksGroup : RibbonGroup
    {
        // services

        private readonly ILinksLogic _linksLogic;
        private readonly ILinksRemovalLogic _linksRemovalLogic;
        private readonly IComponentContext _context;
        private readonly IApplication _application;
        private readonly ITaskPanesManager _taskPanes;
        private readonly IRalreLinWindow _ralreLinWindow;
        private readonly IRalreLinDocument _document;
        private readonly IAuthenticatedInvoker _authenticatedInvoker;
        private readonly ILongActionFactory _longActionFactory;
        private readonly IDateLogic _dateLogic;
        private readonly ILinksStyleLogic _linksStyleLogic;
        private readonly IHyperlinkLogic _hyperlinkLogic;
        private readonly IStatisticsService _statisticsService;
        /// <summary>
        /// Instance logger, used by RestoreLinks and RestoreSavedLinks when passing errors to
        /// ExceptionHandler.
        /// </summary>
        protected readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(LinksGroup));

        public LinksGroup(IComponentContext context,
            ILinksLogic linksLogic,
            ITaskPanesManager taskPanes,
            IApplication application,
            IRalreLinWindow ralreLinWindow,
            IRalreLinDocument document,
            ILinksRemovalLogic linksRemovalLogic,
            IAuthenticatedInvoker authenticatedInvoker,
            ILongActionFactory longActionFactory,
            IDateLogic dateLogic,
            ILinksStyleLogic linksStyleLogic,
            IHyperlinkLogic hyperlinkLogic,
            IStatisticsService statisticsService)
        {
            _linksLogic = linksLogic;
            _context = context;
            _taskPanes = taskPanes;
            _application = application;
            _ralreLinWindow = ralreLinWindow;
            _linksRemovalLogic = linksRemovalLogic;
            _document = document;
            _authenticatedInvoker = authenticatedInvoker;
            _longActionFactory = longActionFactory;
            _dateLogic = dateLogic;
            _linksStyleLogic = linksStyleLogic;
            _hyperlinkLogic = hyperlinkLogic;
            _statisticsService = statisticsService;
        }

        [Statistics("SprawdzanieDokSzukajPowiazan", "Start")]
        public virtual void OnCheckDocument(IRibbonControl control)
        {
            // Called outside the try, so an exception escaping RestoreLinks is not caught or
            // counted by this handler.
            RestoreLinks();

            // Resolved before the try so the catch can use the view as the owner of the error.
            var view = _context.Resolve<LinksView>();
            try
            {
                using (new SuspendedEventsScope(_document))
                {
                    // Clears the task pane's selected link before the dialog opens.
                    _taskPanes.GetViewModel<LinksTaskPaneViewModel>()
                        .ChangeSelectedLink(null);

                    // ustawienie flagi, ze lapie po dokumencie
                    if (view.DataContext is ILinksViewModel viewmodel)
                        viewmodel.UseDocumentRange = true;

                    // The page name becomes "[Szukaj powiązań] Ekran startowy".
                    _statisticsService.PageView(string.Format("[{0}] Ekran startowy", "Szukaj powiązań"));

                    view.ShowDialog();
                }
            }
            catch (Exception e)
            {
                _statisticsService.ActionMade("SprawdzanieDokSzukajPowiazan", "Błąd");
                ExceptionHandler.HandleUiException(view, e);
            }
        }

        [Statistics("SprawdzanieDokSzukajPowiazanZazn", "Start")]
        public virtual void OnCheckSelection(IRibbonControl control)
        {
            RestoreLinks();

            var view = _context.Resolve<LinksView>();
            try
            {
                using (new SuspendedEventsScope(_document))
                {
                    // Both checks run before branching, and emptiness is tested first, so an empty
                    // selection always reports the empty message even if it would also be invalid.
                    var emptySelection = _linksLogic.IsSelectionEmpty();
                    var validSelection = _linksLogic.IsSelectionValid();
                    if (emptySelection)
                    {
                        // The localized error text itself is recorded as the action name.
                        _statisticsService.ActionMade("SprawdzanieDokSzukajPowiazanZazn", Resources.LinksView_Error_SelectionIsEmpty);

                        Messenger.Default.Send(new ShowMessageBoxMessage
                        {
                            Icon = MessageBoxImage.Error,
                            Message = Resources.LinksView_Error_SelectionIsEmpty
                        });
                    }
                    else if (!validSelection)
                    {
                        _statisticsService.ActionMade("SprawdzanieDokSzukajPowiazanZazn", Resources.LinksView_Error_SelectionContainsIllegalElements);

                        Messenger.Default.Send(new ShowMessageBoxMessage
                        {
                            Icon = MessageBoxImage.Error,
                            Message = Resources.LinksView_Error_SelectionContainsIllegalElements
                        });
                    }
                    else
                    {
                        // The selected link is cleared only when the selection passed both checks
                        // and the dialog will open.
                        _taskPanes.GetViewModel<LinksTaskPaneViewModel>()
                            .ChangeSelectedLink(null);

                        _statisticsService.PageView(string.Format("[{0}] Ekran startowy", "Szukaj powiązań w zaznaczeniu"));

                        view.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                _statisticsService.ActionMade("SprawdzanieDokSzukajPowiazanZazn", "Błąd");
                ExceptionHandler.HandleUiException(view, e);
            }
        }

        [Statistics("SprawdzanieDokPokazPowiazania", "Start")]
        public virtual void OnShowLinks(IRibbonControl control)
        {
            try
            {
                RestoreLinks();

                // Unlike the two search handlers, RestoreLinks here runs inside the try, so its
                // failures are counted and handled. When the pane cannot be shown, the user gets a
                // message and the pane stays hidden.
                if (!_taskPanes.GetViewModel<LinksTaskPaneViewModel>().CanShowView)
                {
                    _statisticsService.ActionMade("SprawdzanieDokPokazPowiazania", Resources.LinksGroup_NoLinks);

                    Messenger.Default.Send(new ShowMessageBoxMessage { Message = Resources.LinksGroup_NoLinks });
                    return;
                }
                _taskPanes.Show<LinksTaskPaneViewModel>();
            }
            catch (Exception e)
            {
                _statisticsService.ActionMade("SprawdzanieDokPokazPowiazania", "Błąd");
                ExceptionHandler.HandleUiException(this, e);
            }
        }

        public string GetShowLinksLabel(IRibbonControl control)
        {
            // Each null along the chain yields 0; otherwise Count() enumerates the links, so a
            // document with 5 links gets a label formatted with 5.
            var linkCount = _document?.CurrentDocument?.Links?.Count() ?? 0;
            return string.Format(Resources.LinksGroup_ShowLinksLabel, linkCount);
        }

        /// <summary>
        /// Loads saved links once per document. The LinksLoaded flag is set before the refresh, so
        /// a failed refresh is not retried on the next click; a failed restore leaves it unset, so
        /// the next click restores again. The document's Saved flag is put back on every path, so restoring alone
        /// never marks the document as modified.
        /// </summary>
        private void RestoreLinks()
        {
            if (_document.CurrentDocument.LinksLoaded)
                return;

            // Captured before any restore work, which may mark the document as modified.
            var wasSaved = _document.CurrentDocument.Document.Saved;

            _document.CurrentDocument.LinksLoaded = RestoreSavedLinks();

            // Restoring found nothing, so no refresh runs and the task pane is neither reloaded
            // nor shown. This branch is also reached after a failed restore.
            if (!_document.CurrentDocument.Links.Any())
            {
                _document.CurrentDocument.Document.Saved = wasSaved;
                return;
            }

            // Lets the lambda hand the refresh failure out, so it is handled only after the task
            // pane has been shown.
            Exception connectionException = null;
            _authenticatedInvoker.Invoke(() =>
            {
                // The indicator covers both the refresh and the fallback styling and is disposed
                // when they finish.
                using (_longActionFactory.Create(0, Resources.DocumentDateViewModel_UpdatingLinks))
                {
                    var linksUpdated = false;
                    using (new SuspendedEventsScope(_document))
                    {
                        try
                        {
                            // Refreshes against the document's own date, or the current time when
                            // the document has none.
                            _linksLogic.UpdateLinksData(_dateLogic.GetDocumentDate() ?? DateTime.Now);
                            linksUpdated = true;
                        }
                        catch (Exception exc)
                        {
                            connectionException = exc;
                        }
                    }
                    // Only a failed refresh leads to restyling the existing links. This runs after
                    // the suspended-events scope has been disposed.
                    if (!linksUpdated)
                    {
                        _linksStyleLogic.StylizeLinks();
                    }
                }
            });

            // The pane is reloaded and shown for the document's active window, not the default
            // one, and this happens even when the refresh failed.
            var window = _document.CurrentDocument.Document.ActiveWindow;
            _taskPanes.GetViewModel<LinksTaskPaneViewModel>(window)
                .ReloadData();
            _taskPanes.Show<LinksTaskPaneViewModel>(window);

            if (connectionException == null)
            {
                _document.CurrentDocument.Document.Saved = wasSaved;
            }
            else
            {
                // An ApiException goes to the API-specific handler and anything else to the
                // general one, both with this group's logger; nothing is rethrown to the ribbon
                // handler.
                if (connectionException is ApiException apiException)
                    ExceptionHandler.HandleApiException(apiException, Logger);
                else
                    ExceptionHandler.HandleException(connectionException, Logger);
                _document.CurrentDocument.Document.Saved = wasSaved;
            }
        }

        /// <summary>
        /// False when the restore failed.
        /// </summary>
        private bool RestoreSavedLinks()
        {
            // Only InvalidOperationException is caught; other exception types propagate through
            // RestoreLinks to the calling handler.
            try
            {
                _linksLogic.RestoreSavedLinks();
                return true;
            }
            catch (InvalidOperationException e)
            {
                ExceptionHandler.HandleException(e, Logger);
                return false;
            }

        }

        [Statistics("SprawdzanieDokUsunPowiazania", "Start")]
        public virtual void OnRemoveLinks(IRibbonControl control)
        {
            try
            {
                // Selection is cleared before removal and the pane reloaded after it, all with
                // events suspended. RestoreLinks is not called first.
                using (new SuspendedEventsScope(_document))
                {

                    _taskPanes.GetViewModel<LinksTaskPaneViewModel>()
                        .ChangeSelectedLink(null);

                    _linksRemovalLogic.RemoveAllLinks();

                    _taskPanes.GetViewModel<LinksTaskPaneViewModel>()
                        .ReloadData();
                }
            }
            catch (Exception e)
            {
                _statisticsService.ActionMade("SprawdzanieDokUsunPowiazania", "Błąd");
                ExceptionHandler.HandleUiException(this, e);
            }
        }

        /// <summary>
        /// Toggle callback: in both directions the window event is raised before Word's
        /// PrintPreview is changed. The method returns true regardless of state.
        /// </summary>
        public bool? OnOpenPrintPreview(IRibbonControl control, bool pressed)
        {
            Logger.Debug("OnOpenPrintPreview");
            if (pressed)
            {
                _ralreLinWindow.RaiseEventBeforePrintPreview();
                _application.Word.PrintPreview = true;
            }
            else
            {
                _ralreLinWindow.RaiseEventAfterPrintPreview();
                _application.Word.PrintPreview = false;
            }
            return true;
        }

        [Statistics("SprawdzanieDokUsunLinki", "Start")]
        public virtual void OnDeleteLinksButton(IRibbonControl control)
        {
            // Checks for existing hyperlinks first and shows an error instead of calling removal
            // when there are none. RestoreLinks is not called here.
            if (!_hyperlinkLogic.AnyLinksToLexHyperlinksExists())
            {
                _statisticsService.ActionMade("SprawdzanieDokUsunLinki", Resources.Links_HyperlinksNotFound);

                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Icon = MessageBoxImage.Error,
                    Message = Resources.Links_HyperlinksNotFound
                });
                return;
            }
            _hyperlinkLogic.RemoveLinksToLexHyperlinks();
        }

        [Statistics("SprawdzanieDokStworzLink", "Start")]
        public virtual void OnCreateLinksButton(IRibbonControl control)
        {
            // Links are restored first so that CanShowView reflects saved links as well as
            // detected ones.
            RestoreLinks();

            if (!_taskPanes.GetViewModel<LinksTaskPaneViewModel>().CanShowView)
            {
                _statisticsService.ActionMade("SprawdzanieDokStworzLink", Resources.LinksGroup_NoLinksForHyperlinks);

                Messenger.Default.Send(new ShowMessageBoxMessage { Message = Resources.LinksGroup_NoLinksForHyperlinks });
            }
            else
            {
                // Links flagged Incorrect are skipped, and one hyperlink is inserted after each
                // remaining link. This handler has no try/catch, so insertion errors propagate.
                var links = _document.CurrentDocument.Links.Where(l => !l.Incorrect);
                foreach (var link in links)
                {
                    _hyperlinkLogic.InsertHyperlinkAfterLink(link);
                }
            }
        }
    }
}
