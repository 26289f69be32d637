using Autofac;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.Word;

namespace RalreLin.UI.SearchAddress
{
    public partial class SearchAddressView : ViewBase
    {
        /// <summary>
        /// Resolved by the ribbon's address group and shown as a modal dialog; the view model comes
        /// in through its interface.
        /// </summary>
        public SearchAddressView(IComponentContext componentContext, IApplication application, IRalreLinWindow window, ISearchAddressViewModel viewModel)
            : base(componentContext, application, window, viewModel)
        {
            InitializeComponent();

            // Registers handlers so the view model can open further windows and dialogs, such as
            // the directory setup and list views, from this dialog.
            RegisterOpenWindowMessage(false);
            RegisterOpenDialogMessage();
        }
    }
}
