/*
 * Contract for editing one address source: editable name, URL and authentication flag, the
 * definition being edited, and a save command.
 */
namespace RalreLin.UI.AddressSourceDetails
{
  using GalaSoft.MvvmLight.Command;
  using RalreLin.Services.Contracts;
  using System.ComponentModel;

  public interface IAddressSourceDetailsViewModel : IViewModelBase, IDataErrorInfo
  {
    string Name { get; set; }
    string Url { get; set; }
    bool IsAuthRequired { get; set; }

    ApiDefinition AddressSource { get; }

    RelayCommand SaveCommand { get; }
  }
}
