/*
 * Handles two ribbon commands: the linguistic error checker and the bibliography database dialog.
 * The checker dialog runs with document events suspended, inside a single Word processing scope
 * that is completed only when the dialog returns true. A failure in either command is counted
 * through IStatisticsService and then passed to the UI exception handler. The view is passed as
 * the owner when it exists; otherwise the group itself is passed.
 */
using System;
using Autofac;
using GalaSoft.MvvmLight;
using RalreLin.UI.BibliographyManagement;
using RalreLin.UI.Helpers;
using RalreLin.UI.LinguisticErrors;
using RalreLin.UI.Properties;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using RalreLin.Common.Helpers;
using RalreLin.Common.Services;
using RalreLin.Common.Statistics;
using log4net;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.Messages;
using GalaSoft.MvvmLight.Messaging;
using NetOffice.OfficeApi;

namespace RalreLin.UI.Ribbon
{
    public class OthersGroup : RibbonGroup
    {
        private readonly IComponentContext _context;
        private readonly IApplication _wordApplication;
        private readonly IRalreLinDocument _document;
        private readonly IStatisticsService _statisticsService;

        public OthersGroup(IComponentContext context, IRalreLinDocument document, IApplication wordApplication,
            IStatisticsService statisticsService)
        {
            _context = context;
            _wordApplication = wordApplication;
            _document = document;
            _statisticsService = statisticsService;
        }

        [Statistics("InneSprawdzBledy", "Start")]
        public virtual void OnCheckLinguisticErrors(IRibbonControl control)
        {
            try
            {
                // Both scopes live for the whole dialog, and they are disposed in reverse order:
                // the processing scope first, then the events resume.
                using (new SuspendedEventsScope(_document))
                using (var scope = new SingleWordProcessingDocumentScope(_wordApplication))
                {
                    var view = _context.Resolve<LinguisticErrorsView>();
                    try
                    {
                        if (view.ShowDialog() == true)
                        {
                            // Complete is called only when the dialog returns true; when it is
                            // cancelled, closed or fails, the scope is disposed without it.
                            scope.Complete();
                        }
                    }
                    catch (Exception ex)
                    {
                        _statisticsService.ActionMade("InneSprawdzBledy", "Błąd");
                        ExceptionHandler.HandleUiException(view, ex);
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch covers failures outside the dialog itself, such as creating or
                // disposing the scopes or resolving the view.
                _statisticsService.ActionMade("InneSprawdzBledy", "Błąd");
                ExceptionHandler.HandleUiException(this, e);
            }
        }

        [Statistics("InneBazaBibliograficzna", "Start")]
        public virtual void OnBibliographyManagement(IRibbonControl control)
        {
            // Resolved outside the try, so a failure to build the view is not counted or handled
            // here.
            var view = _context.Resolve<BibliographyManagementView>();
            try
            {
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                _statisticsService.ActionMade("InneBazaBibliograficzna", "Błąd");
                ExceptionHandler.HandleUiException(view, ex);
            }
        }
    }
}
