using RalreLin.Word;

namespace RalreLin.UI.BibliographyManagement
{
    /// <summary>
    /// Searches the Lex bibliography and inserts the chosen source; all logic is in the view
    /// model.
    /// </summary>
    public partial class BibliographyManagementView : ViewBase
    {
        public BibliographyManagementView(IApplication application, IRalreLinWindow window, IBibliographyManagementViewModel viewModel)
            : base(application, window, viewModel)
        {
            InitializeComponent();
        }
    }
}
