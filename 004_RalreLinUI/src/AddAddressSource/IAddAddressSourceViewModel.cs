namespace RalreLin.UI.AddAddressSource
{
  using GalaSoft.MvvmLight.Command;
  using System.ComponentModel;

  public interface IAddAddressSourceViewModel : IViewModelBase, IDataErrorInfo
  {
    /// <summary>
    /// Set in simple mode; Name, Url and IsAuthRequired serve the advanced mode.
    /// </summary>
    string DefinitionFilePath { get; set; }
    string Name { get; set; }
    string Url { get; set; }
    bool IsAuthRequired { get; set; }

    /// <summary>
    /// Int value of ViewMode, which starts at 1, so 0 matches no mode.
    /// </summary>
    int Mode { get; set; }
    bool IsInProgress { get; set; }

    RelayCommand SelectDefinitionFilePathCommand { get; }
    RelayCommand EnableAdvancedModeCommand { get; }
    RelayCommand AddSourceCommand { get; }
    RelayCommand ResetCommand { get; }
  }
}
