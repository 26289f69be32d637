/*
 * Code-behind for the linguistic-errors view; it loads the XAML and passes the Word application,
 * window and view model to the shared view base.
 */
using RalreLin.Word;

namespace RalreLin.UI.LinguisticErrors
{
    /// <summary>
    /// Interaction logic for LinguisticErrorsView.xaml
    /// </summary>
    public partial class LinguisticErrorsView : ViewBase
    {
        public LinguisticErrorsView(IApplication wordApplication, IRalreLinWindow window, ILinguisticErrorsViewModel viewModel) : base(wordApplication, window, viewModel)
        {
            InitializeComponent();
        }
    }
}
