/*
 * Code-behind for the address source detail view: passes application, window and detail view model
 * to ViewBase, then loads the XAML.
 */
namespace RalreLin.UI.AddressSourceDetails
{
  using RalreLin.Word;
  using System.Windows;

  public partial class AddressSourceDetailsView : ViewBase
  {
    public AddressSourceDetailsView(IApplication application, IRalreLinWindow window, IAddressSourceDetailsViewModel viewModel)
      : base(application, window, viewModel)
    {
      InitializeComponent();
    }
  }
}
