/*
 * Code-behind for the links view; the constructor hands its dependencies to ViewBase, then loads
 * the XAML and calls RegisterOpenWindowMessage with false.
 */
using Autofac;
using RalreLin.Word;

namespace RalreLin.UI.Links
{
    public partial class LinksView : ViewBase
    {
        public LinksView(IComponentContext componentContext, IApplication application, IRalreLinWindow window, ILinksViewModel viewModel)
            : base(componentContext, application, window, viewModel)
        {
            InitializeComponent();
            RegisterOpenWindowMessage(false);
        }
    }
}
