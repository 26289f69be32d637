/*
 * Handles the ribbon's editorial unit commands: inserting a section sign, opening the attachment
 * dialog and inserting a chosen editorial unit from a gallery. The unit list and one preview
 * bitmap per unit are built once in the constructor. The gallery reads the count and the images by
 * index. The insert handler uses the same index to pick the unit, so both lists must keep the same
 * order. Failures are counted through IStatisticsService before the user is told.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.EditorialUnits;
using RalreLin.Common.Helpers;
using RalreLin.Common.Services;
using RalreLin.UI.Helpers;
using RalreLin.UI.InsertAttachment;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Statistics;

namespace RalreLin.UI.Ribbon
{
    public class EditorialUnitsGroup : RibbonGroup
    {
        private readonly IComponentContext _context;
        private readonly IRalreLinDocument _document;
        private readonly IBasicLogic _basicLogic;
        private readonly IAutonumberingLogic _autonumberingLogic;
        private readonly IStatisticsService _statisticsService;
        private const int EditorialUnitIconWidth = 90;
        private const int EditorialUnitIconHeight = 70;
        /// <summary>
        /// Inserted as plain text at the current position through IBasicLogic.
        /// </summary>
        private const string SectionSign = "§";
        /// <summary>
        /// Loaded once when the group is built and never reloaded, so the gallery shows the same
        /// set for the group's lifetime.
        /// </summary>
        private readonly List<EditorialUnit> _editorialUnits;
        /// <summary>
        /// Index-aligned with _editorialUnits: the preview at position i belongs to the unit at
        /// position i.
        /// </summary>
        private readonly List<Bitmap> _imagesCache;

        public EditorialUnitsGroup(IComponentContext context, IBasicLogic basicLogic,
            IAutonumberingLogic autonumberingLogic, IRalreLinDocument document,
            IStatisticsService statisticsService)
        {
            _context = context;
            _basicLogic = basicLogic;
            _autonumberingLogic = autonumberingLogic;
            _document = document;
            _statisticsService = statisticsService;

            _editorialUnits = new Common.EditorialUnits.EditorialUnits().GetElements();
            var previewImageGenerator = new PreviewImageGenerator();

            // Every preview is rendered up front at 90 by 70, so gallery requests only read from
            // the cache.
            _imagesCache = _editorialUnits.Select(
                u => previewImageGenerator.CreateEditorialUnitPreview(u, EditorialUnitIconWidth, EditorialUnitIconHeight))
                .ToList();
        }

        [Statistics("JednostkaRedWstawParagraf", "Start")]
        public virtual void OnInsertSectionSign(IRibbonControl control)
        {
            try
            {
                _basicLogic.InsertText(SectionSign);
            }
            catch (Exception e)
            {
                // Records the failure under the same action name as the attribute, with an error
                // label as the second argument.
                _statisticsService.ActionMade("JednostkaRedWstawParagraf", "Błąd");
                ExceptionHandler.HandleUiException(this, e);
            }
        }

        [Statistics("JednostkaRedWstawZalacznik", "Start")]
        public virtual void OnInsertAttachment(IRibbonControl control)
        {
            var view = _context.Resolve<InsertAttachmentView>();
            try
            {
                // Errors from inside the dialog are caught here and reported with the view as the
                // owner.
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                _statisticsService.ActionMade("JednostkaRedWstawZalacznik", "Błąd");
                ExceptionHandler.HandleUiException(view, ex);
            }
        }

        [Statistics("JednostkaRedInna", "Start")]
        public virtual void OnInsertEditorialUnit(IRibbonControl control, string id, int index)
        {
            try
            {
                using (new SuspendedEventsScope(_document))
                {
                    // Events are suspended while the unit is inserted; an index outside the list
                    // makes ElementAt throw, which lands in the general catch below.
                    _autonumberingLogic.InsertEditorialUnit(_editorialUnits.ElementAt(index));
                }
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException and InvalidDataException are handled the same way: the
                // cannot-insert-here text is recorded as the statistics label and shown to the
                // user.
                _statisticsService.ActionMade("JednostkaRedInna", Resources.RibbonEditorialUnit_Error_CannotInsertHere);
                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Message = Resources.RibbonEditorialUnit_Error_CannotInsertHere,
                    Icon = MessageBoxImage.Error
                });
            }
            catch (InvalidDataException)
            {
                _statisticsService.ActionMade("JednostkaRedInna", Resources.RibbonEditorialUnit_Error_CannotInsertHere);
                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Message = Resources.RibbonEditorialUnit_Error_CannotInsertHere,
                    Icon = MessageBoxImage.Error
                });
            }
            catch (Exception e)
            {
                _statisticsService.ActionMade("JednostkaRedInna", "Błąd");
                ExceptionHandler.HandleUiException(this, e);
            }
        }

        /// <summary>
        /// Count for the gallery; it matches the number of cached images because both come from the
        /// same list.
        /// </summary>
        public int EditorialUnitsCount => _editorialUnits.Count;

        public Bitmap GetEditorialUnitImage(IRibbonControl control, int index)
        {
            // ElementAt throws ArgumentOutOfRangeException for an index outside the cache.
            return _imagesCache.ElementAt(index);
        }
    }
}
