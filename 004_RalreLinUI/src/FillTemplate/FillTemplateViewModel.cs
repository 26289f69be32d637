/*
 * Holds the form fields read from a Word template and writes the user's entries back into the
 * document when the command runs. The constructor copies the template's content controls into
 * FormFields. FillTemplate hands them to the template logic, marks the form as filled and asks for
 * the window to close. Close discards the document without saving when the form had fields but was
 * never filled.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Data;

namespace RalreLin.UI.FillTemplate
{
    public class FillTemplateViewModel : ViewModelBase, IFillTemplateViewModel, IDataErrorInfo
    {
        private bool _filled;
        private readonly ITemplateLogic _templateLogic;
        private readonly IRalreLinDocument _document;

        public ICommand FillTemplateCommand { get; private set; }

        public ObservableCollection<ContentControl> FormFields { get; set; }

        public override bool CanShowView
        {
            get
            {
                // A template with no content controls yields no fields, so there is nothing to
                // fill and the view reports it cannot be shown.
                return FormFields.Count != 0;
            }
        }

        public FillTemplateViewModel(IRalreLinDocument document, ITemplateLogic templateLogic)
        {
            FillTemplateCommand = new RelayCommand(FillTemplate);
            FormFields = new ObservableCollection<ContentControl>();

            _templateLogic = templateLogic;
            _document = document;

            //pobranie kontrolek formularza z szablonu
            foreach (var formField in _templateLogic.GetTemplateContentControls())
            {
                FormFields.Add(formField);
            }
        }

        public override void Close()
        {
            // The filled flag is set only in FillTemplate, so a completed form keeps its document
            // open; with no fields nothing is discarded.
            if (!_filled && FormFields.Count != 0)
            {
                _document.CloseDocumentWithoutSave();
            }
        }

        public ICommand CloseWindowCommand { get; private set; }

        private void FillTemplate()
        {
            _templateLogic.ReplaceContentControls(FormFields.ToList());
            // The flag is set before the close request so that the Close that follows does not
            // throw the filled document away.
            _filled = true;
            RaiseRequestClose();
        }
    }
}
