/*
 * Code-behind for a WPF view that hands the application, window and link-error view model to the
 * ViewBase constructor and then builds its XAML content.
 */
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Word;
using RalreLin.UI.Messages;

namespace RalreLin.UI.LinkOpenError
{
    /// <summary>
    /// Interaction logic for LinkOpenErrorView.xaml
    /// </summary>
    public partial class LinkOpenErrorView : ViewBase
    {
        public LinkOpenErrorView(
            IApplication application,
            IRalreLinWindow window,
            ILinkOpenErrorViewModel viewModel) : base(application, window, viewModel)
        {
            InitializeComponent();
        }
    }
}
