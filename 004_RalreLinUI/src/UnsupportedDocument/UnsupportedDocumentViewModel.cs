/*
 * Backs the unsupported-document dialog, whose single command converts the current document to
 * .docx through the basic logic service. On success the dialog asks to close and a message box
 * naming the old file is requested over the messenger. Any exception goes to the UI exception
 * handler instead.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;

namespace RalreLin.UI.UnsupportedDocument
{
    public class UnsupportedDocumentViewModel : ViewModelBase, IUnsupportedDocumentViewModel
    {
        private readonly IBasicLogic _basicLogic;
        private readonly IRalreLinDocument _document;
        public RelayCommand ConvertToDocxCommmand { get; private set; }

        public UnsupportedDocumentViewModel(
            IBasicLogic basicLogic,
            IRalreLinDocument document)
        {
            _basicLogic = basicLogic;
            _document = document;
            ConvertToDocxCommmand = new RelayCommand(ConvertToDocx);
        }

        private void ConvertToDocx()
        {
            try
            {
                // Read before the conversion runs, so the success message names the file as it was
                // before.
                var oldFileName = _document.CurrentDocument.Document.FullName;
                _basicLogic.ConvertNotSupportedDocumentToDocx();
                RaiseRequestClose();
                Messenger.Default.Send(new ShowMessageBoxMessage()
                {
                    Message = 
                        string.Format(UI.Properties.Resources.NotSupportedDocumentTypeConversionSuccessedMessage, oldFileName)
                });
            }
            catch (Exception e)
            {
                // A failure leaves the dialog open and skips the success message, because both
                // steps come after the conversion call.
                ExceptionHandler.HandleUiException(this, e);
            }
        }
    }
}
