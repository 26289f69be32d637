/*
 * Handles the ribbon's document commands: enable and visibility checks, conversion of unsupported
 * documents, new documents from the wizard, a recent template, a copy of the current document or a
 * template file, and sending the document by email as .docx or PDF. The enable and visibility
 * callbacks combine the current document's state with a per-control authorization check. Handlers
 * that change state call RaisePropertyChanged so listeners re-read those values. Most handlers
 * send failures to ExceptionHandler.HandleUiException. Email sending runs on its own STA thread,
 * and a shared flag lets only one send run at a time.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.CreateDocumentFromTemplate;
using RalreLin.UI.FillTemplate;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.Ribbon.Factory;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Templates;
using RalreLin.Word.Utils;
using Microsoft.Win32;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Authentication;
using RalreLin.Common.Extensions;
using RalreLin.Common.Helpers;
using RalreLin.Common.Logging;
using RalreLin.Common.Logic.SendDocumentByEmail;
using RalreLin.Common.Statistics;
using log4net;

namespace RalreLin.UI.Ribbon
{
    /// <summary>
    /// Each handler takes the IRibbonControl that raised it, and the document-state checks read the
    /// shared IRalreLinDocument.
    /// </summary>
    public class DocumentGroup : RibbonGroup
    {
        private readonly IComponentContext _context;
        private readonly ITaskPanesManager _taskPanes;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly IRalreLinDocument _document;
        private readonly IBasicLogic _basicLogic;
        private readonly ILongActionFactory _longActionFactory;
        private readonly ISendDocumentByEmailLogic _sendDocumentByEmailLogic;
        /// <summary>
        /// Prefix of the dynamic menu button ids; OnRecentTemplate removes it again to get back the
        /// template type name.
        /// </summary>
        private const string RecentTemplateButtonId = "recentTemplates";
        private static readonly ILog Log = Logger.GetLoggerInstance(typeof(DocumentGroup));
        private readonly ILinksStyleLogic _linksStyleLogic;
        /// <summary>
        /// True when no send is running; SendDocument clears it on the UI thread and its worker
        /// thread sets it again when finished.
        /// </summary>
        private bool _enabledSendEmail = true;

        public DocumentGroup(IComponentContext context, IAuthenticationContext authenticationContext,
            IRalreLinDocument document,
            IBasicLogic basicLogic, ITaskPanesManager taskPanes, ISendDocumentByEmailLogic sendDocumentByEmailLogic,
            ILongActionFactory longActionFactory, ILinksStyleLogic linksStyleLogic)
        {
            _context = context;
            _authenticationContext = authenticationContext;
            _document = document;
            _basicLogic = basicLogic;
            _taskPanes = taskPanes;
            _sendDocumentByEmailLogic = sendDocumentByEmailLogic;
            _longActionFactory = longActionFactory;
            _linksStyleLogic = linksStyleLogic;
        }

        public bool OnCreateNewMenuAndConversionEnabled => true;

        public bool OnCreateNewConversionVisible(IRibbonControl control)
        {
            // Visible when a document is open and it is either unsupported or the control is not
            // authorized. With a document open, this is the exact opposite of
            // OnCreateNewOtherOptionEnabled, so either the conversion entry or the other options
            // apply, never both; with no document, both are false.
            return _document.CurrentDocument != null && (!_document.Supported || !IsRibbonControlAuthorized(control));
        }

        public bool OnCreateNewOtherOptionEnabled(IRibbonControl control)
        {
            return _document.CurrentDocument != null && _document.Supported && IsRibbonControlAuthorized(control);
        }

        public bool OnCreateNewEnabledAfterAuthorization(IRibbonControl control)
        {
            // Authorization alone decides; the current document is not consulted.
            return IsRibbonControlAuthorized(control);
        }

        public virtual void OnConvertDocumentToDocx(IRibbonControl control)
        {
            try
            {
                // Read before the conversion runs, so the message names the file as it was before
                // converting.
                var fileName = _document.CurrentDocument.Document.FullName;
                _basicLogic.ConvertNotSupportedDocumentToDocx();
                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Message = string.Format(Resources.NotSupportedDocumentTypeConversionSuccessedMessage, fileName)
                });
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleUiException(this, e);
            }
            // Runs after success and after failure, so the checks that read Supported are re-read
            // either way.
            RaisePropertyChanged();
        }

        [Statistics("NowyStworz", "Kreator dokumentów")]
        public virtual void OnCreateNewFileFromWizard(IRibbonControl control)
        {
            // Resolved outside the try, so a failure to build the view is not routed to
            // HandleUiException.
            var view = _context.Resolve<CreateDocumentFromTemplateView>();
            try
            {
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleUiException(view, ex);
            }
            RaisePropertyChanged();
        }

        public string GetRecentTemplates(IRibbonControl control)
        {
            XNamespace customUi = "http://schemas.microsoft.com/office/2006/01/customui";
            // Builds the XML for a dynamic menu in the Office customUI namespace and returns it as
            // a string.
            var root = XDocument.Parse(string.Format("<menu xmlns=\"{0}\"></menu>", customUi));
            var templates = new RecentTemplates().GetTemplates();
            if (templates.Count > 0)
            {
                for (var i = 0; i < templates.Count; i++)
                {
                    var templateType = templates[i];
                    var button = new XElement(customUi + "button");
                    // The id holds the enum name after the prefix, which
                    // ExtractTemplateTypeFromButtonId parses back; the label is numbered from 1,
                    // so the first template (i = 0) reads "1. " followed by its description.
                    button.SetAttributeValue("id", RecentTemplateButtonId + templateType);
                    // Every generated button uses the same onAction and carries the handler name
                    // in its tag.
                    button.SetAttributeValue("tag", "Document.OnRecentTemplate");
                    button.SetAttributeValue("onAction", "OnDynamicMenuAction");
                    button.SetAttributeValue("label", $"{i + 1}. {templateType.GetDescription()}");
                    root.Root.Add(button);
                }
            }
            else
            {
                // An empty list still yields one disabled placeholder button, so the menu is never
                // empty.
                var button = new XElement(customUi + "button");
                button.SetAttributeValue("id", "recentTemplatesEmpty");
                button.SetAttributeValue("label", Resources.RibbonDocument_NoRecentTemplates);
                button.SetAttributeValue("enabled", "false");
                root.Root.Add(button);
            }
            return root.ToString();
        }

        public virtual void OnRecentTemplate(IRibbonControl control)
        {
            // Parsing and recording happen before the try block, so an id that does not parse to a
            // TemplateType throws out of this handler instead of reaching HandleUiException.
            var type = ExtractTemplateTypeFromButtonId(control.Id);
            new RecentTemplates().Add(type);
            // Raised right after the recent list changes, so listeners can re-read values that
            // depend on it, such as the recent templates menu.
            RaisePropertyChanged();
            FillTemplateView fillTemplateView = null;
            try
            {
                // The view model opens the template first; the fill dialog is resolved only after
                // that, so if OpenTemplate fails, fillTemplateView is still null when passed to
                // the handler.
                var viewModel = _context.Resolve<ICreateDocumentFromTemplateViewModel>();
                viewModel.OpenTemplate(type);
                fillTemplateView = _context.Resolve<FillTemplateView>();
                fillTemplateView.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleUiException(fillTemplateView, ex);
            }
        }

        [Statistics("NowyStworz", "Z aktualnego dokumentu")]
        public virtual void OnCreateNewFileFromExisting(IRibbonControl control)
        {
            try
            {
                // Both scopes wrap the copy and the task pane refresh, and they are disposed in
                // reverse order: events resume first, then the long action ends.
                using (_longActionFactory.Create())
                using (new SuspendedEventsScope(_document))
                {
                    _context.Resolve<IDocumentCopyLogic>().OpenDocumentCopy();
                    // The links pane is reloaded before it is shown, so it displays data for the
                    // newly opened copy.
                    _taskPanes.GetViewModel<LinksTaskPaneViewModel>().ReloadData();
                    _taskPanes.Show<LinksTaskPaneViewModel>();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleUiException(this, ex);
            }
        }

        [Statistics("NowyStworz", "Ze wzoru")]
        public virtual void OnCreateNewFileFromTemplate(IRibbonControl control)
        {
            try
            {
                var docTemplatesPath = RegistryHelper.DocumentsTemplatesDirectory();

                // An empty or missing folder shows an error, but execution does not stop here and
                // the file dialog still opens with that InitialDirectory.
                if (string.IsNullOrEmpty(docTemplatesPath) || !Directory.Exists(docTemplatesPath))
                {
                    Messenger.Default.Send(new ShowMessageBoxMessage
                    {
                        Icon = MessageBoxImage.Error,
                        Message = Resources.DocTemplates_FindTemplatesError
                    });
                }
                var dialog = new OpenFileDialog
                {
                    InitialDirectory = docTemplatesPath,
                    Title = Resources.DocTemplates_ChooseTemplateTitle,
                    DefaultExt = ".docx"
                };

                // ShowDialog returns bool?, so only an explicit true (the user picked a file)
                // copies the template.
                if (dialog.ShowDialog() == true)
                {
                    _context.Resolve<IDocumentCopyLogic>().CopyTemplateToCurrentDocument(dialog.FileName);
                }
            }
            catch (Exception e)
            {
                // Unlike the other handlers, failures here are logged and shown as a fixed
                // creation error, not passed to HandleUiException.
                Log.Error(e.Message, e);
                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Icon = MessageBoxImage.Error,
                    Message = Resources.DocTemplates_CreationError
                });
            }
        }

        [Statistics("DokumentWyslij", "docx")]
        public virtual void OnSendDocumentDocxButton(IRibbonControl control)
        {
            var currentDocument = _document.CurrentDocument.Document;

            // An empty Path means the document was never saved to disk, so there is no file to
            // attach.
            if (string.IsNullOrEmpty(currentDocument.Path))
            {
                Messenger.Default.Send(new ShowMessageBoxMessage
                    {
                        Icon = MessageBoxImage.Error,
                        Message = Resources.DocumentDate_SaveDocument
                    });
                return;
            }

            if (!currentDocument.Saved)
            {
                // Result is read right after Send, so whichever recipient shows the box must set
                // Result before Send returns.
                var message = new ShowMessageBoxMessage
                {
                    Icon = MessageBoxImage.Exclamation,
                    Message = Resources.DocumentDate_SendNotSavedDocument,
                    Buttons = MessageBoxButton.YesNo,
                };
                Messenger.Default.Send(message);
                if (message.Result == MessageBoxResult.No)
                {
                    Messenger.Default.Send(new ShowMessageBoxMessage
                        {
                            Icon = MessageBoxImage.Information,
                            Message = Resources.DocumentDate_SaveAndSendAgain
                        });
                    return;
                }
            }

            // Sends the file on disk, so after a Yes answer the unsaved edits are not part of the
            // attachment.
            SendDocument(Path.Combine(currentDocument.Path, currentDocument.Name), currentDocument.Name);
        }

        [Statistics("DokumentWyslij", "pdf")]
        public virtual void OnSendDocumentPdfButton(IRibbonControl control)
        {
            var currentDocument = _document.CurrentDocument.Document;
            if (string.IsNullOrEmpty(currentDocument.Path))
            {
                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Icon = MessageBoxImage.Error,
                    Message = Resources.DocumentDate_SaveDocument
                });
                return;
            }
            // The PDF is written to the temp folder under the document name with a .pdf extension;
            // for example, "Report.docx" becomes "Report.pdf" in Path.GetTempPath().
            var filename = Path.ChangeExtension(currentDocument.Name, ".pdf");
            var path = Path.Combine(Path.GetTempPath(), filename);

            // The export edits link styling, which marks the document as changed; the original
            // Saved flag is restored in the outer finally, even if the export fails.
            var saved = currentDocument.Saved;
            try
            {
                using (new SuspendedEventsScope(_document))
                {
                    // Link styling is stripped only for the export and then reapplied, also when
                    // the export fails. Events are suspended so these edits do not reach document
                    // handlers.
                    _linksStyleLogic.RemoveLinksStyle();
                    try
                    {
                        // The arguments ask Word not to open the PDF afterwards and to optimize it
                        // for print.
                        _document.CurrentDocument.Document.ExportAsFixedFormat(path, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForPrint);
                    }
                    finally
                    {
                        _linksStyleLogic.StylizeLinks();
                    }
                }
            }
            finally
            {
                currentDocument.Saved = saved;
            }

            SendDocument(path, filename);
        }

        public void SendDocument(string path, string filename)
        {
            try
            {
                // While a send is running the flag is false, so further clicks do nothing and show
                // no message.
                if (_enabledSendEmail)
                {
                    _enabledSendEmail = false;
                    // Taken here, on the UI thread; the worker thread has no dispatcher of its own.
                    var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                    // The send runs off the UI thread so Word stays responsive while the mail
                    // logic works.
                    var thread = new System.Threading.Thread(s =>
                    {
                        try
                        {
                            var code = _sendDocumentByEmailLogic.SendCurrentDocumentByEmail(path, filename);
                            // Only return codes above 1 produce the email client error; 0 and 1
                            // pass silently.
                            if (code > 1)
                            {
                                dispatcher.Invoke(() =>
                                {
                                    Messenger.Default.Send(new ShowMessageBoxMessage
                                    {
                                        Icon = MessageBoxImage.Error,
                                        Message = Resources.EmailClient_Error
                                    });
                                });
                            }
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.HandleUiException(this, e);
                        }
                        finally
                        {
                            // Reset in finally on the worker thread, so a failed send also allows
                            // the next one.
                            _enabledSendEmail = true;
                        }
                    });
                    // The apartment must be set before Start; the thread runs as single-threaded
                    // apartment.
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                }
            }
            catch (Exception e)
            {
                // Catches failures while creating or starting the thread; errors raised inside the
                // worker are handled by its own catch.
                ExceptionHandler.HandleUiException(this, e);
            }
        }

        private TemplateType ExtractTemplateTypeFromButtonId(string id)
        {
            // Replace removes every occurrence of the prefix, and Enum.Parse then matches the rest
            // against the TemplateType names, throwing if nothing matches.
            var typeValue = id.Replace(RecentTemplateButtonId, string.Empty);
            return (TemplateType)Enum.Parse(typeof(TemplateType), typeValue);
        }

        private bool IsRibbonControlAuthorized(IRibbonControl control)
        {
            // A new RibbonAuthorization is built on every call, with the ribbon factory resolved
            // from the container each time.
            var ribbonAuthorization =
                new RibbonAuthorization(_context.Resolve<IRibbonFactory>(), _authenticationContext);
            return ribbonAuthorization.CanExecute(control);
        }
    }
}
