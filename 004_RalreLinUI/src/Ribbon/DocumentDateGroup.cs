/*
 * Supplies the ribbon date control with its label, calendar icon and tooltip, and opens a modal
 * dialog for picking the document date. The label, icon and tooltip all come from one view model,
 * resolved when the group is built. The label and icon getters turn any exception into a fallback
 * value (empty text, green calendar) after passing it to ExceptionHandler. The button resolves a
 * new dialog view, preselects the current date, shows it with document events suspended, and calls
 * RaisePropertyChanged whether or not the dialog failed.
 */
using Autofac;
using RalreLin.Common.Logging;
using RalreLin.Common.Services;
using RalreLin.Common.Statistics;
using RalreLin.UI.DocumentDate;
using RalreLin.UI.Helpers;
using RalreLin.UI.Properties;
using RalreLin.Word;
using RalreLin.Word.Utils;
using log4net;
using NetOffice.OfficeApi;
using System;
using System.Drawing;

namespace RalreLin.UI.Ribbon
{
    public class DocumentDateGroup : RibbonGroup
    {
        private static readonly ILog Log = Common.Logging.Logger.GetLoggerInstance(typeof(DocumentDateGroup));
        private readonly IComponentContext _context;
        private readonly IRalreLinDocument _document;
        private readonly IDocumentDateViewModel _viewModel;
        private readonly IStatisticsService _statisticsService;

        public DocumentDateGroup(IComponentContext context,
            IRalreLinDocument document,
            IStatisticsService statisticsService)
        {
            _context = context;
            _document = document;
            _statisticsService = statisticsService;
            // Resolved once here and reused by every getter for the lifetime of this group; the
            // dialog in OnSetDocumentDate uses its own view's DataContext instead.
            _viewModel = _context.Resolve<IDocumentDateViewModel>();
        }

        public string GetDocumentDateAsText(IRibbonControl control)
        {
            try
            {
                return _viewModel.GetDocumentDateAsText();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleUiException(this, e);
                return string.Empty;
            }
        }

        public Bitmap CalendarBitmap
        {
            get
            {
                try
                {
                    var documentDate = _viewModel.GetDocumentDate();

                    // Compared against midnight today: an earlier value gives purple, a later one
                    // gives blue, and only a value exactly equal to today's midnight falls through
                    // to green.
                    if (documentDate < DateTime.Now.Date)
                    {
                        return Resources.CalendarPurpleLarge;
                    }

                    if (documentDate > DateTime.Now.Date)
                    {
                        return Resources.CalendarBlueLarge;
                    }

                    return Resources.CalendarGreenLarge;
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleUiException(this, e);
                    // The same green icon as an exact match for today, so a failure looks like a
                    // normal icon on the ribbon.
                    return Resources.CalendarGreenLarge;
                }
            }
        }

        [Statistics("DokumentWybierzDate", "Start")]
        public virtual void OnSetDocumentDate(IRibbonControl control)
        {
            // Resolved before the try so the catch block can pass the view to the handler as owner
            // and close it.
            var view = _context.Resolve<DocumentDateView>();
            try
            {
                using (new SuspendedEventsScope(_document))
                {
                    // Hard cast to the concrete view model; a DataContext of any other type throws
                    // here and is handled by the catch below.
                    var viewModel = (DocumentDateViewModel)view.DataContext;
                    viewModel.SelectedDate = viewModel.GetDocumentDate();

                    view.ShowDialog();
                }
            }
            catch (Exception e)
            {
                // Adds an error action under the same name as the Start entry from the attribute.
                _statisticsService.ActionMade("DokumentWybierzDate", "Błąd");
                ExceptionHandler.HandleUiException(view, e);
                view.Close();
            }

            // Runs after success and after a handled failure alike.
            RaisePropertyChanged();
        }

        /// <summary>
        /// Not wrapped in try/catch like the other getters, so an exception from the view model
        /// reaches the caller.
        /// </summary>
        public string GetDocumentDateImageSupertip(IRibbonControl control)
        {
            return _viewModel.GetDocumentDateTip();
        }
    }
}
