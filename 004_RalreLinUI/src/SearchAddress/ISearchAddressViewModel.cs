/*
 * Contract for the address search screen: the found entries and the selected one with its full
 * address and phone number, the selectable data sources, a simple phrase and separate name, first
 * name, last name and city phrases, a mode flag, a search-in-progress flag, and commands to
 * search, insert the chosen address, switch mode and open settings.
 */
namespace RalreLin.UI.SearchAddress
{
  using GalaSoft.MvvmLight.Command;
  using RalreLin.Services.Contracts;
  using System.Collections.Generic;
  using System.ComponentModel;

  public interface ISearchAddressViewModel : IViewModelBase, IDataErrorInfo
  {
    List<Entry> Addresses { get; }
    Entry SelectedAddress { get; set; }

    List<ApiDefinition> DataSources { get; }
    ApiDefinition SelectedDataSource { get; set; }

    bool IsUsingAdvancedMode { get; }

    string FullSelectedAddress { get; }
    string SelectedAddressPhoneNumber { get; }

    string SimpleSearchPhrase { get; set; }
    string NameSearchPhrase { get; set; }
    string FirstNameSearchPhrase { get; set; }
    string LastNameSearchPhrase { get; set; }
    string CitySearchPhrase { get; set; }

    bool IsSearchingInProgress { get; }

    RelayCommand InsertAddressCommand { get; }
    RelayCommand ToggleSearchModeCommand { get; }
    RelayCommand SearchAddressCommand { get; }
    RelayCommand ShowSettingsCommand { get; }
  }
}
