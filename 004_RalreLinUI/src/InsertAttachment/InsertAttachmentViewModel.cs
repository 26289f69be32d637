/*
 * Collects a number, title and file for an attachment and inserts it into the document. The number
 * is preset from the logic's next hyperlink number. Picking a file sends an OpenDialogMessage
 * through the messenger, whose Send is synchronous, and reads the chosen filename back from the
 * same message object. The insert command is enabled only while the title validates and a file is
 * chosen. On success the view closes; on a Word-operation or invalid-file error, a message box is
 * shown and the view stays open.
 */
using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using RalreLin.Common.Services;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.Word.Exceptions;
using RalreLin.Word.Logic;

namespace RalreLin.UI.InsertAttachment
{
    public class InsertAttachmentViewModel : ViewModelBase, IInsertAttachmentViewModel
    {
        private readonly IAttachmentsLogic _attachmentsLogic;
        private readonly IStatisticsService _statisticsService;
        private int _attachmentNumber;
        private string _attachmentFilename;
        private bool _isAttachmentFileSelected;
        private string _attachmentTitle;
        private bool _attachmentInserted;

        public int AttachmentNumber
        {
            get => _attachmentNumber;
            set
            {
                _attachmentNumber = value;
                RaisePropertyChanged(() => AttachmentNumber);
            }
        }

        public string AttachmentFilename
        {
            get => _attachmentFilename;
            set
            {
                _attachmentFilename = value;
                // Setting the filename recomputes the selection flag: a null or empty name makes
                // it false, which disables the insert command.
                IsAttachmentFileSelected = !string.IsNullOrEmpty(value);
                RaisePropertyChanged(() => AttachmentFilename);
            }
        }

        public bool IsAttachmentFileSelected
        {
            get => _isAttachmentFileSelected;
            set
            {
                _isAttachmentFileSelected = value;
                RaisePropertyChanged(() => IsAttachmentFileSelected);
            }
        }

        public string AttachmentTitle
        {
            get { return _attachmentTitle; }
            set
            {
                _attachmentTitle = value;
                RaisePropertyChanged(() => AttachmentTitle);
            }
        }

        public RelayCommand InsertAttachmentCommand { get; private set; }

        public RelayCommand SelectFileCommand { get; private set; }

        /// <summary>
        /// Reading this property has a side effect: when insertion is not possible at the current
        /// selection, an error message box is sent on each read.
        /// </summary>
        public override bool CanShowView
        {
            get
            {
                if (_attachmentsLogic.CanInsertAttachment())
                {
                    return true;
                }
                var errorMessage = new ShowMessageBoxMessage();
                errorMessage.MakeErrorMessage(Resources.InsertAttachmentView_Error_CouldNotInsertAttachmentIntoSelection);
                Messenger.Default.Send(errorMessage);
                return false;
            }
        }

        public InsertAttachmentViewModel(IAttachmentsLogic attachmentsLogic, IStatisticsService statisticsService)
        {
            _attachmentsLogic = attachmentsLogic;
            _statisticsService = statisticsService;

            // These names must match the case labels in GetValidation for validation to take
            // effect.
            FieldsToValidate = new[] { "AttachmentTitle" };

            // The command can execute only when validation passes and a file has been chosen.
            InsertAttachmentCommand = new RelayCommand(InsertAttachment, () => IsValid() && IsAttachmentFileSelected);
            SelectFileCommand = new RelayCommand(SelectFile);
            AttachmentNumber = _attachmentsLogic.GetNextHyperlinkNumber();
            IsAttachmentFileSelected = false;
        }

        private void SelectFile()
        {
            _statisticsService.ActionMade("JednostkaRedWstawZalacznik", "Wybierz plik");

            var message = new OpenDialogMessage { DialogType = typeof(Microsoft.Win32.OpenFileDialog) };
            Messenger.Default.Send(message);
            // Reads the result from the message after Send returns, which relies on the dialog
            // handler filling SelectedFilename during that call.
            AttachmentFilename = message.SelectedFilename;
        }

        private void InsertAttachment()
        {
            _statisticsService.ActionMade("JednostkaRedWstawZalacznik", "OK");

            try
            {
                _attachmentsLogic.InsertAttachment(AttachmentNumber, AttachmentTitle, AttachmentFilename);
                // If InsertAttachment throws, neither the close request nor the flag update runs.
                RaiseRequestClose();
                _attachmentInserted = true;
            }
            catch (InvalidWordOperationException ex)
            {
                ExceptionHandler.HandleInvalidWordOperationException(ex);
            }
            catch (InvalidOperationException)
            {
                _statisticsService.ActionMade("JednostkaRedWstawZalacznik", Resources.InsertAttachmentView_InvalidFile_Error);
                var message = new ShowMessageBoxMessage();
                message.MakeErrorMessage(Resources.InsertAttachmentView_InvalidFile_Error);
                Messenger.Default.Send(message);
            }
        }

        /// <summary>
        /// Returns an error text for an empty or null title; returning null marks the property as
        /// valid.
        /// </summary>
        protected override string GetValidation(string propertyName)
        {
            switch (propertyName)
            {
                case "AttachmentTitle":
                    if (String.IsNullOrEmpty(AttachmentTitle))
                    {
                        return Resources.InsertAttachmentView_AttachmentTitle_Error;
                    }

                    break;
            }

            return null;
        }
    }
}
