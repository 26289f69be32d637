/*
 * Contract for the address source list: the definitions to show, a command to add one, and
 * commands taking the definition to edit or delete.
 */
namespace RalreLin.UI.AddressSources
{
  using GalaSoft.MvvmLight.Command;
  using RalreLin.Services.Contracts;
  using System.Collections.Generic;
  using System.ComponentModel;

  public interface IAddressSourcesViewModel : IViewModelBase, IDataErrorInfo
  {
    List<ApiDefinition> AddressSources { get; }

    RelayCommand AddSourceCommand { get; }
    RelayCommand<ApiDefinition> EditSourceCommand { get; }
    RelayCommand<ApiDefinition> DeleteSourceCommand { get; }
  }
}
