/*
 * Code-behind for the template-filling view: it passes the application, window and view model to
 * ViewBase and loads the XAML-defined layout.
 */
using System.Windows.Controls;
using RalreLin.Word;

namespace RalreLin.UI.FillTemplate
{
    
    public partial class FillTemplateView : ViewBase
    {
        public FillTemplateView(IApplication application, IRalreLinWindow window, IFillTemplateViewModel viewModel) : base(application, window, viewModel)
        {
            InitializeComponent();
        }
    }
}
