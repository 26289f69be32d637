/*
 * Builds the attachment-insertion view on the shared view base. After initializing its components,
 * it calls RegisterOpenDialogMessage, taking part in the open-dialog messaging the view model uses
 * to pick a file.
 */
using System.Windows;
using RalreLin.Common.Services;
using RalreLin.Word;
using RalreLin.Word.Logic;

namespace RalreLin.UI.InsertAttachment
{
    /// <summary>
    /// Interaction logic for InsertAttachmentView.xaml
    /// </summary>
    public partial class InsertAttachmentView : ViewBase
    {
        public InsertAttachmentView(IApplication application, IRalreLinWindow window, IInsertAttachmentViewModel viewModel) : base(application, window, viewModel)
        {
            InitializeComponent();

            RegisterOpenDialogMessage();
        }

    }
}
