/*
 * Contract for picking a document template: a filter text, the template list with a selection,
 * commands to confirm a template type or move the selection, and OpenTemplate to open a template
 * by type.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using RalreLin.Word.Templates;

namespace RalreLin.UI.CreateDocumentFromTemplate
{
    public interface ICreateDocumentFromTemplateViewModel : IViewModelBase
    {
        string FilterText { get; set; }

        TemplatesViewListItem SelectedTemplate { get; set; }

        ObservableCollection<TemplatesViewListItem> Templates { get; set; }

        RelayCommand<TemplateType> ConfirmTemplateCommand { get; }

        RelayCommand SelectNextTemplateCommand { get; }

        RelayCommand SelectPreviousTemplateCommand { get; }

        void OpenTemplate(TemplateType templateType);
    }
}
