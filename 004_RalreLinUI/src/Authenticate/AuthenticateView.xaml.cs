/*
 * Password part of the authentication view. The password box's text reaches the view model only
 * through the change handler, which copies it over and then restyles the box from the view model's
 * validation result for the password.
 */
using RalreLin.Word;
using System.Windows;
using System.Windows.Controls;

namespace RalreLin.UI.Authenticate
{
    public partial class AuthenticateView : ViewBase
    {
        public AuthenticateView(IApplication application, IRalreLinWindow window, IAuthenticateViewModel viewModel)
            : base(application, window, viewModel)
        {
            InitializeComponent();

            // Called once with null arguments, which the handler never reads, so the view model
            // gets the initial password and the box gets its initial style.
            PasswordBox_PasswordChanged(null, null);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as IAuthenticateViewModel;
            viewModel.Password = PasswordBox.Password;

            // A non-null result from the view model's indexer for "Password" selects the invalid
            // style. Any other result restores the default style.
            if (viewModel["Password"] != null)
            {
                PasswordBox.Style = Resources["InvalidPasswordBox"] as Style;
            }
            else
            {
                PasswordBox.Style = Resources["DefaultPasswordBox"] as Style;
            }

        }
    }
}
