/*
 * Contract for a login screen: email and password inputs, a running-login flag, and commands to
 * start, stop or cancel login.
 */
namespace RalreLin.UI.Authenticate
{
  using GalaSoft.MvvmLight.Command;
  using System.ComponentModel;

  public interface IAuthenticateViewModel : IViewModelBase, IDataErrorInfo
  {
    string EmailAddress { get; set; }
    string Password { get; set; }

    bool LoginProcessActive { get; }

    RelayCommand LoginCommand { get; }
    RelayCommand StopLoginCommand { get; }
    RelayCommand CancelLoginCommand { get; }
  }
}
