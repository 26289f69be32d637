/*
 * Code-behind for the add-source view: passes application, window and view model to ViewBase, then
 * loads the XAML.
 */
namespace RalreLin.UI.AddAddressSource
{
  using RalreLin.Word;
  using System.Windows;

  public partial class AddAddressSourceView : ViewBase
  {
    public AddAddressSourceView(IApplication application, IRalreLinWindow window, IAddAddressSourceViewModel viewModel)
      : base(application, window, viewModel)
    {
      InitializeComponent();
    }
  }
}
