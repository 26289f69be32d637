/*
 * Window for the address sources view: it passes the application, window and view model to the
 * base view, then loads its markup.
 */
using RalreLin.Word;

namespace RalreLin.UI.AddressSources
{
    public partial class AddressSourcesView : ViewBase
    {
        public AddressSourcesView(IApplication application, IRalreLinWindow window, IAddressSourcesViewModel viewModel)
            : base(application, window, viewModel)
        {
            InitializeComponent();
        }
    }
}
