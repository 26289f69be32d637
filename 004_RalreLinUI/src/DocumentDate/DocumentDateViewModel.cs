/*
 * Holds the date a document is tied to. It reads the date through the date logic and exposes it
 * for binding. Either save command stores a new date, or clears it for the current date, then asks
 * the view to close. After that it refreshes link data from a computed start date, inside a
 * long-action scope and a suspended-events scope. The text and tooltip helpers compare the stored
 * date with today. Wherever no date is stored, today's date is used instead.
 */
using System;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using RalreLin.Common.Services;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using FontStyle = System.Drawing.FontStyle;
using Resources = RalreLin.UI.Properties.Resources;

namespace RalreLin.UI.DocumentDate
{
    public class DocumentDateViewModel : ViewModelBase, IDocumentDateViewModel
    {
        private readonly IDateLogic _dateLogic;
        private readonly ILinksLogic _linksLogic;
        private readonly ITaskPanesManager _taskPanesManager;
        private readonly ILongActionFactory _longActionFactory;
        private readonly IRalreLinDocument _ralreLinDocument;
        private readonly IStatisticsService _statisticsService;
        private DateTime _selectedDate;

        public static readonly Color ActualDateColor = System.Drawing.Color.ForestGreen;
        public static readonly Color PastDateColor = System.Drawing.Color.BlueViolet;
        public static readonly Color FutureDateColor = System.Drawing.Color.DodgerBlue;
        public static string ActualDateTip
        {
            get { return Resources.DocumentDateView_ActualDateLong; }
        }

        public static string PastDateTip
        {
            get { return Resources.DocumentDateView_PastDate; }
        }

        public static string FutureDateTip
        {
            get { return Resources.DocumentDateView_FutureDate; }
        }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value;
                RaisePropertyChanged(() => SelectedDate);
            }
        }

        public ICommand SaveSelectedDateCommand { get; private set; }

        public ICommand SaveActualDateCommand { get; private set; }

        public DocumentDateViewModel(IDateLogic dateLogic, ILinksLogic linksLogic, ITaskPanesManager taskPanesManager, ILongActionFactory longActionFactory, IRalreLinDocument document, IStatisticsService statisticsService)
        {
            _dateLogic = dateLogic;
            _linksLogic = linksLogic;
            _taskPanesManager = taskPanesManager;
            _longActionFactory = longActionFactory;
            _ralreLinDocument = document;
            _statisticsService = statisticsService;
            // Falls back to today's date, without a time part, when no date is stored, as
            // GetDocumentDate does.
            SelectedDate = dateLogic.GetDocumentDate() ?? DateTime.Now.Date;
            SaveSelectedDateCommand = new RelayCommand(SaveSelectedDate);
            SaveActualDateCommand = new RelayCommand(SaveActualDate);
        }

        /// <summary>
        /// Prefixes the result with "Data:" and a line break. When the logic returns null or empty
        /// text, the actual-date resource string is shown in its place.
        /// </summary>
        public string GetDocumentDateAsText()
        {
            var dateAsText = _dateLogic.GetDocumentDateAsText();
            return $"Data:\r\n{(string.IsNullOrEmpty(dateAsText) ? Resources.DocumentDateView_ActualDate : dateAsText)}";
        }

        public DateTime GetDocumentDate()
        {
            return _dateLogic.GetDocumentDate() ?? DateTime.Now.Date;
        }

        /// <summary>
        /// Compares date parts only. For example, a stored date two days before today gives
        /// PastDateTip. With no stored date, GetDocumentDate returns today, which gives
        /// ActualDateTip.
        /// </summary>
        public string GetDocumentDateTip()
        {
            var actualDate = DateTime.Now.Date;
            var selectedDate = GetDocumentDate();

            string toolTip;
            if (selectedDate.Date < actualDate.Date)
            {
                toolTip = PastDateTip;
            }
            else if (selectedDate.Date > actualDate.Date)
            {
                toolTip = FutureDateTip;
            }
            else
            {
                toolTip = ActualDateTip;
            }

            return toolTip;
        }

        private void SaveSelectedDate()
        {
            _statisticsService.ActionMade("DokumentWybierzDate", "Zaznaczona");

            // The previous date and the link-changes date are both read before SetDocumentDate, so
            // they still reflect the state before the change.
            var previousDate = _dateLogic.GetDocumentDate() ?? DateTime.Now.Date;
            var newDate = SelectedDate;
            var linksDateFrom = _dateLogic.GetLinkChangesUpdateDate();
            _dateLogic.SetDocumentDate(SelectedDate);
            RaiseRequestClose();
            // When the date moves forward, links are refreshed from the old date; otherwise they
            // are refreshed from the link-changes update date. For example, old = today−10 and new
            // = today−3 gives today−10. Old = today−3 and new = today−10 gives
            // GetLinkChangesUpdateDate(). The close request is raised before the link update
            // starts.
            UpdateLinks(previousDate < newDate ? previousDate : linksDateFrom);
        }

        private void SaveActualDate()
        {
            _statisticsService.ActionMade("DokumentWybierzDate", "Bieżąca");

            var previousDate = _dateLogic.GetDocumentDate() ?? DateTime.Now.Date;
            var newDate = DateTime.Now.Date;
            var linksDateFrom = _dateLogic.GetLinkChangesUpdateDate();
            // Clearing the stored date, rather than storing today, makes later reads fall back to
            // the current day each time.
            _dateLogic.SetDocumentDate(null);
            RaiseRequestClose();
            // The new date here is today. A past stored date therefore refreshes from that date,
            // while a stored date of today or later refreshes from the link-changes date.
            UpdateLinks(previousDate < newDate ? previousDate : linksDateFrom);
        }

        /// <summary>
        /// Both scopes are disposed even if the update throws. Inside them, the link data is
        /// updated, the Word document is activated, and the links task pane reloads its data, in
        /// that order.
        /// </summary>
        private void UpdateLinks(DateTime dateFrom)
        {
            using (_longActionFactory.Create(message: Resources.DocumentDateViewModel_UpdatingLinks))
            {
                using (new SuspendedEventsScope(_ralreLinDocument))
                {
                    _linksLogic.UpdateLinksData(dateFrom);
                    _ralreLinDocument.CurrentDocument.Document.Activate();
                    _taskPanesManager.GetViewModel<ILinksTaskPaneViewModel>().ReloadData();
                }
            }
        }
    }
}
