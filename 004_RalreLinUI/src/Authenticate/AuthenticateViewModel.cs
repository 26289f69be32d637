/*
 * Drives a login dialog: it holds the email, password and IP-logon choice, validates them, and
 * runs the logon on a background thread so the UI stays responsive. The worker passes results back
 * through the dispatcher of the thread that created the view model. There, a successful logon is
 * also checked for Lex API access before the dialog is asked to close. The worker thread and
 * LoginProcessActive are shared state: Login sets them, and StopLogin aborts the thread, clears it
 * and resets the flag after failure, error or cancel.
 */
using System;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Authentication;
using RalreLin.Common.Services;
using RalreLin.UI.Messages;
using RalreLin.UI.Utils;
using RalreLin.Common.Properties;

namespace RalreLin.UI.Authenticate
{
    public class AuthenticateViewModel : ViewModelBase, IAuthenticateViewModel
    {
        #region Fields

        private readonly IAuthenticationContext _authenticationContext;
        private readonly ILexApiService _lexApiService;
        /// <summary>
        /// Captured at construction, so it belongs to the constructing thread; the worker's Invoke
        /// calls run their callbacks there and block until they finish.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Null when no attempt is running or after StopLogin, which checks it to decide whether
        /// there is a thread to abort.
        /// </summary>
        private Thread _loginThread;
        private bool _logOnWithIp;
        private string _emailAddress;
        private string _password;
        private bool _loginProcessActive;

        #endregion

        #region Properties

        public bool LogOnWithIp
        {
            get
            {
                return _logOnWithIp;
            }
            set
            {
                _logOnWithIp = value;
                RaisePropertyChanged(() => LogOnWithIp);
            }
        }

        [Validate(typeof(EmailValidator))]
        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        [Validate(typeof(PasswordValidator))]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public bool LoginProcessActive
        {
            get
            {
                return _loginProcessActive;
            }
            private set
            {
                _loginProcessActive = value;
                RaisePropertyChanged(() => LoginProcessActive);
            }
        }

        public RelayCommand LoginCommand { get; private set; }

        public RelayCommand StopLoginCommand { get; private set; }

        public RelayCommand CancelLoginCommand { get; private set; }

        #endregion

        #region Constructor

        public AuthenticateViewModel(IAuthenticationContext authenticationContext, ILexApiService lexApiService)
        {
            _authenticationContext = authenticationContext;
            _lexApiService = lexApiService;
            _loginProcessActive = false;

            LoginCommand = new RelayCommand(Login, IsValid, false);
            StopLoginCommand = new RelayCommand(StopLogin, false);
            CancelLoginCommand = new RelayCommand(CancelLogin, false);

            // Prefills the last email saved by SaveCredentials; it is set through the field, so no
            // change notification is raised.
            _emailAddress = Settings.Default.RecentLogin;
        }

        #endregion

        #region Methods

        /// <summary>
        /// With IP logon the email and password rules do not apply, so the login command is enabled
        /// whatever their values; otherwise the base validation decides.
        /// </summary>
        protected bool IsValid()
        {
            return LogOnWithIp ? true : base.IsValid();
        }

        private void Login()
        {
            // Set before the thread starts so the UI shows the busy state at once.
            LoginProcessActive = true;
            SaveCredentials();


            _loginThread = new Thread(delegate(object w)
            {
                try
                {
                    if (LogOnWithIp)
                    {
                        _authenticationContext.LogOnWithIp();
                    }
                    else
                    {
                        _authenticationContext.LogOn(EmailAddress, Password);
                    }

                    // Result handling runs on the dispatcher thread because it raises property
                    // changes, sends messages and requests the dialog close.
                    _dispatcher.Invoke(new Action(() =>
                    {
                        var errMessage = _authenticationContext.ErrorMessage;
                        if (_authenticationContext.Authenticated)
                        {
                            // Authentication alone is not enough: a user without Lex API access
                            // has the context cleared and sees the Lex API error instead of the
                            // context's own message.
                            if (_lexApiService.CheckIfUserIsAuthorized())
                            {
                                LoginProcessActive = false;
                                RaiseRequestClose();
                                return;
                            }

                            Logger.Debug("User is not authorized to access Lex API");
                            _authenticationContext.Clear();
                            errMessage = Properties.Resources.Error_LexApi;
                        }
                        // Reached when logon failed or authorization was refused; errMessage holds
                        // whichever text applies.
                        Messenger.Default.Send(new ShowMessageBoxMessage
                        {
                            Icon = MessageBoxImage.Error,
                            Title = Properties.Resources.AuthenticateView_Title,
                            Message = errMessage
                        });
                        StopLogin();
                    }));
                }
                catch (Exception e)
                {
                    // Aborts come from StopLogin, so they are expected and are neither logged nor
                    // shown to the user.
                    if (e is ThreadAbortException)
                    {
                        return;
                    }

                    Logger.Error(e);

                    _dispatcher.Invoke(new Action(() =>
                    {
                        StopLogin();
                        Messenger.Default.Send(new ShowMessageBoxMessage
                        {
                            Icon = MessageBoxImage.Error,
                            Title = Properties.Resources.AuthenticateView_Title,
                            Message = Properties.Resources.AuthenticateView_Error_Exception
                        });
                    }));
                }
            });

            _loginThread.Start();
        }

        private void SaveCredentials()
        {
            // The email is remembered only for credential logon; the password is not written to
            // settings.
            if (!LogOnWithIp)
            {
                Settings.Default.RecentLogin = EmailAddress;
                Settings.Default.Save();
            }
        }

        private void StopLogin()
        {
            // Works when no attempt is running, so it can be called from every exit path.
            if (_loginThread != null)
            {
                _loginThread.Abort();
                _loginThread = null;
            }

            LoginProcessActive = false;
        }

        private void CancelLogin()
        {
            // Ends any running attempt before the dialog is asked to close.
            StopLogin();
            RaiseRequestClose(null);
        }
        #endregion
    }
}
