/*
 * Lists the stored address API definitions and lets the user add, edit or delete them. The shown
 * list is a copy of the settings collection, rebuilt by ReloadSources at construction and after
 * each command. Add and edit open a window through a messenger message; delete asks for
 * confirmation by message, then removes the entry from settings and saves.
 */
namespace RalreLin.UI.AddressSources
{
  using GalaSoft.MvvmLight.Command;
  using GalaSoft.MvvmLight.Messaging;
  using RalreLin.Common.Properties;
  using RalreLin.Services.Contracts;
  using RalreLin.UI.AddAddressSource;
  using RalreLin.UI.AddressSourceDetails;
  using RalreLin.UI.Messages;
  using RalreLin.UI.Properties;
  using Resources = RalreLin.UI.Properties.Resources;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;

  public class AddressSourcesViewModel : ViewModelBase, IAddressSourcesViewModel
  {
    #region Constructors

    public AddressSourcesViewModel()
    {
      AddSourceCommand = new RelayCommand(AddSource, false);
      EditSourceCommand = new RelayCommand<ApiDefinition>(EditSource, false);
      DeleteSourceCommand = new RelayCommand<ApiDefinition>(DeleteSource, false);

      ReloadSources();
    }

    #endregion Constructors

    #region Properties

    public List<ApiDefinition> AddressSources { get; private set; }
    public RelayCommand AddSourceCommand { get; private set; }
    public RelayCommand<ApiDefinition> EditSourceCommand { get; private set; }
    public RelayCommand<ApiDefinition> DeleteSourceCommand { get; private set; }

    #endregion Properties

    #region Methods

    private void ReloadSources()
    {
      // Builds a new list over the same definitions, so the bound list is a snapshot, and the
      // change notification makes bindings pick up the replacement.
      AddressSources = Settings.Default.AddressApiDefinitions.Select(d => d).ToList();

      RaisePropertyChanged(() => AddressSources);
    }

    private void AddSource()
    {
      // Messenger sends synchronously, so the reload after it sees whatever the opened window
      // stored in settings.
      Messenger.Default.Send(new OpenWindowMessage() { ViewType = typeof(AddAddressSourceView) });

      ReloadSources();
    }

    private void EditSource(ApiDefinition source)
    {
      Messenger.Default.Send(new OpenWindowMessage() { ViewType = typeof(AddressSourceDetailsView), Argument = source });

      ReloadSources();
    }

    private void DeleteSource(ApiDefinition source)
    {
      var messageBox = new ShowMessageBoxMessage() { Message = Resources.AddressSources_DeleteQuestion, Icon = MessageBoxImage.Question, Buttons = MessageBoxButton.YesNo };
      Messenger.Default.Send(messageBox);

      // The recipient of the message fills in Result; only an explicit Yes removes the entry, and
      // saving right away persists the removal before the list is rebuilt.
      if (messageBox.Result == MessageBoxResult.Yes)
      {
        Settings.Default.AddressApiDefinitions.Remove(source);
        Settings.Default.Save();
        ReloadSources();
      }
    }

    #endregion Methods
  }
}
