/*
 * Backs the application group of the Office ribbon. Label, visibility and enabled callbacks read
 * the authentication context and notification center, while click handlers log on or off, open
 * help links, show dialogs and email a zipped log report. The constructor refreshes authentication
 * and clears it when the API rejects the user, so callbacks start from a consistent state. The
 * log-on handlers disable the login menu through StartLoginTimeout and re-enable it in
 * StopLoginTimeout, when the attempt ends or after three seconds, whichever comes first. The first
 * GroupVisible call schedules a one-time delayed update check and automatic log-on on the UI
 * dispatcher.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common;
using RalreLin.Common.Authentication;
using RalreLin.Common.Exceptions;
using RalreLin.Common.Logging;
using RalreLin.Common.Logic.SendDocumentByEmail;
using RalreLin.Common.Notifications;
using RalreLin.Common.Services;
using RalreLin.Common.Statistics;
using RalreLin.UI.About;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.Ribbon.Factory;
using RalreLin.UI.UpdateInfo;
using RalreLin.Word;
using NetOffice.OfficeApi;
using Exception = System.Exception;

namespace RalreLin.UI.Ribbon
{

    public class AppGroup: RibbonGroup
    {
        /// <summary>
        /// Captured when the instance is built; the delayed start-up work, the report thread and
        /// the login timer all run their UI work through it, so it belongs to the thread that
        /// created this object.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Read once from the AssemblyCompanyAttribute of the executing assembly and handed to the
        /// report sender with each email.
        /// </summary>
        private readonly string _companyName = ((AssemblyCompanyAttribute)
                    Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute), false)).Company;
        private static readonly log4net.ILog _logger = Logger.GetLoggerInstance(typeof(AppGroup));

        private readonly IComponentContext _componentContext;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly ILexApiService _lexApiService;
        private readonly INotificationCenter _notificationCenter; 
        private readonly IStatisticsService _statisticsService;
        private readonly ISendDocumentByEmailLogic _sendByEmail;

        private readonly IRalreLinWindow _window;

        /// <summary>
        /// Set by the first GroupVisible call so the delayed start-up work is scheduled only once.
        /// </summary>
        private bool _lateInitialized;
        /// <summary>
        /// True from the start of a log-on attempt until it ends or the timeout fires;
        /// LoginMenuEnabled returns its inverse.
        /// </summary>
        private bool _isLoggingIn;
        /// <summary>
        /// The timer armed by the latest StartLoginTimeout, or null once StopLoginTimeout has run.
        /// </summary>
        private DispatcherTimer _loginTimeoutTimer;
        /// <summary>
        /// Upper bound on how long the login menu stays disabled, even if the log-on attempt itself
        /// takes longer.
        /// </summary>
        private const int LoginDisabledTimeoutSeconds = 3;
        /// <summary>
        /// Prefix of the notification button ids; ExecuteAction reads the notification Guid from
        /// the part after the underscore.
        /// </summary>
        private const string ButtonId = "notificationButton";

        public AppGroup(IComponentContext componentContext, IAuthenticationContext authenticationContext, ILexApiService lexApiService,
                        INotificationCenter notificationCenter, IStatisticsService statisticsService, ISendDocumentByEmailLogic sendByEmail,
                        IRalreLinWindow window)
        {
            _componentContext = componentContext;
            _authenticationContext = authenticationContext;
            _lexApiService = lexApiService;
            _notificationCenter = notificationCenter;
            // Any change in the notification list raises PropertyChanged, so the notification
            // label, icon and enabled flag can be read again.
            _notificationCenter.NotificationsChanged += RaisePropertyChanged;
            _statisticsService = statisticsService;
            _sendByEmail = sendByEmail;
            _window = window;

            // Refresh runs first so Authenticated reflects the stored state; a session that the
            // API does not authorize is cleared, leaving the group logged out.
            _authenticationContext.Refresh();

            if (_authenticationContext.Authenticated && !_lexApiService.CheckIfUserIsAuthorized())
            {
                _authenticationContext.Clear();
            }
        }

        #region Enabled flags

        public bool LogOutEnabledAfterAuthentication
        {
            get { return _authenticationContext.Authenticated; }
        }

        /// <summary>
        /// Enabled only while at least one current notification exists.
        /// </summary>
        public bool NotificationsEnabled => _notificationCenter.CurrentNotifications.Any();
        public bool HelpEnabled => true;

        #endregion

        #region Dynamic image

        public Bitmap NotificationsNormal
        {
            get
            {
                // Switches to the blue icon while any notification is pending.
                return _notificationCenter.CurrentNotifications.Any() ? Resources.NotificationsBlueNormal : Resources.NotificationsNormal;
            }
        }

        #endregion

        #region Logon Button

        public string GetLogonLabel(IRibbonControl control)
        {
            return _authenticationContext.Authenticated ? Resources.RibbonApp_LogOut : Resources.RibbonApp_LogOn;
        }

        public bool LoginMenuVisible(IRibbonControl control)
        {
            return !_authenticationContext.Authenticated;
        }

        public bool LoginMenuEnabled(IRibbonControl control)
        {
            return !_isLoggingIn;
        }

        public bool LogoutButtonVisible(IRibbonControl control)
        {
            return _authenticationContext.Authenticated;
        }

        public string GetLogonAnonymousLabel(IRibbonControl control)
        {
            return _authenticationContext.Authenticated ? Resources.RibbonApp_LogOut : Resources.RibbonApp_LogOnAnonymous;
        }

        /// <summary>
        /// Toggles by the current state, the same way as OnLogOnAndOff: log out when authenticated,
        /// otherwise start a log-on.
        /// </summary>
        [Unauthenticated]
        public void OnLoginButtonClick(IRibbonControl control)
        {
            if (_authenticationContext.Authenticated)
                OnLogOut(control);
            else
                OnLogOn(control);
        }

        public bool LoginOptionsVisible(IRibbonControl control)
        {
            return !_authenticationContext.Authenticated;
        }

        public bool LogoutVisible(IRibbonControl control)
        {
            return _authenticationContext.Authenticated;
        }

        [Unauthenticated]
        public void OnLogOnAndOff(IRibbonControl control)
        {
            if (_authenticationContext.Authenticated)
                OnLogOut(control);
            else
                OnLogOn(control);
        }

        /// <summary>
        /// Declared async void because it is a ribbon callback: every exception is caught here and
        /// shown as a message box, and the finally block always re-enables the login menu.
        /// </summary>
        public async void OnLogOn(IRibbonControl control)
        {
            _statisticsService.ActionMade("Kontakt", "Zaloguj");
            // Disables the login menu while the attempt runs, for at most three seconds, so
            // repeated clicks are blocked during that window.
            StartLoginTimeout();

            try
            {
                if (!_authenticationContext.Authenticated)
                {
                    await _authenticationContext.LogOnWithOAuth();

                    // Returns focus to the active window once the OAuth step has completed.
                    NativeMethods.SetForegroundWindow(_window.ActiveWindowHandle);

                    var message = _authenticationContext.ErrorMessage;

                    // A log-on that succeeds is still undone when the API does not authorize the
                    // user, and an error box explains why.
                    if (_authenticationContext.Authenticated && !_lexApiService.CheckIfUserIsAuthorized())
                    {
                        _authenticationContext.Clear();
                        Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Error, Title = Resources.AuthenticateView_Title, Message = Resources.Error_LexApi });
                    }
                }
            }
            catch (AuthenticationException ex)
            {
                // Authentication errors show their own message; any other exception falls through
                // to the generic message below.
                Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Error, Title = Resources.AuthenticateView_Title, Message = ex.Message });
            }
            catch (Exception)
            {
                Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Error, Title = Resources.AuthenticateView_Title, Message = Resources.ErrorOccurred });
            }
            finally
            {
                StopLoginTimeout();
            }
        }

        /// <summary>
        /// Follows the same flow as OnLogOn but uses the anonymous OAuth log-on, and both error
        /// paths also write to the log.
        /// </summary>
        [Unauthenticated]
        public async void OnLogOnAnonymous(IRibbonControl control)
        {
            _statisticsService.ActionMade("Kontakt", "Zaloguj");
            StartLoginTimeout();

            try
            {
                if (!_authenticationContext.Authenticated)
                {
                    await _authenticationContext.LogOnWithOAuthAnonymous();

                    NativeMethods.SetForegroundWindow(_window.ActiveWindowHandle);

                    var message = _authenticationContext.ErrorMessage;

                    if (_authenticationContext.Authenticated && !_lexApiService.CheckIfUserIsAuthorized())
                    {
                        _authenticationContext.Clear();
                        Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Error, Title = Resources.AuthenticateView_Title, Message = Resources.Error_LexApi });
                    }
                }
            }
            catch (AuthenticationException ex)
            {
                _logger.Error(ex);
                Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Error, Title = Resources.AuthenticateView_Title, Message = ex.Message });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Error, Title = Resources.AuthenticateView_Title, Message = Resources.ErrorOccurred });
            }
            finally
            {
                StopLoginTimeout();
            }
        }

        public void OnLogOut(IRibbonControl control)
        {
            _statisticsService.ActionMade("Kontakt", "Wyloguj");

            // Only an authenticated session is cleared, but the refresh and focus steps below run
            // in either case.
            if (_authenticationContext.Authenticated)
            {
                _authenticationContext.Clear();
            }
            
            // PropertyChanged together with RefreshRibbonMessage lets the labels and visibility
            // callbacks show the logged-out state.
            RaisePropertyChanged();

            Messenger.Default.Send(new RefreshRibbonMessage());

            NativeMethods.SetForegroundWindow(_window.ActiveWindowHandle);
        }

        #endregion

        #region Notifications

        public string GetNotificationsLabel(IRibbonControl control)
        {
            // The resource format string receives the current notification count as its only
            // argument.
            return string.Format(Resources.AppGroup_NotificationsLabel, _notificationCenter.CurrentNotifications.Count());
        }

        [Statistics("Kontakt", "Komunikaty")]
        public string GetNotifications(IRibbonControl control)
        {
            // Dynamic menu XML has to be in the Office customUI namespace, so the root and every
            // button are created in it.
            XNamespace xmlns = "http://schemas.microsoft.com/office/2006/01/customui";

            var xDocument = XDocument.Parse
            (
                $@"<menu xmlns=""{xmlns}""></menu>"
            );

            foreach (var notification in _notificationCenter.CurrentNotifications)
            {
                var xElement = new XElement(xmlns + "button");
                // The id is ButtonId, an underscore and the notification Id, such as
                // notificationButton_<guid>; ExecuteAction splits on '_' to get the Guid back.
                xElement.SetAttributeValue("id", $"{ButtonId}_{notification.Id}");
                // Every dynamic button shares the OnDynamicMenuAction callback; the tag
                // App.ExecuteAction matches this group's ExecuteAction method.
                xElement.SetAttributeValue("tag", "App.ExecuteAction");
                xElement.SetAttributeValue("onAction", "OnDynamicMenuAction");

                // The label comes from a resource keyed by notification type, formed as
                // Notification_ followed by the type name.
                var label = Resources.ResourceManager.GetString("Notification_" + notification.Type);
                if (notification.Type == NotificationType.NewApplicationVersionAvailable)
                    label = string.Format(label, Global.Version.Split('.'));

                xElement.SetAttributeValue("label", label);
                xDocument.Root.Add(xElement);
            }

            return xDocument.ToString();
        }

        #endregion

        #region Help
        public string GetHelpItems(IRibbonControl control)
        {
            // Each row holds the button id, its label and a tag naming the handler method, such as
            // App.OnManual for OnManual.
            string[][] buttons = {
                new string[] { "manualButton", "Instrukcja obsługi", "App.OnManual" },
                new string[] { "moviesButton", "Filmy instruktażowe", "App.OnMovies" },
                new string[] { "lecturesButton", "Szkolenia", "App.OnLectures" },
                new string[] { "raportButton", "Wyślij raport zdarzeń", "App.OnSendRaport" }
            };
            XNamespace xmlns = "http://schemas.microsoft.com/office/2006/01/customui";

            var xDocument = XDocument.Parse
            (
                $@"<menu xmlns=""{xmlns}""></menu>"
            );

            foreach (string[] button in buttons)
            {
                var xElement = new XElement(xmlns + "button");
                xElement.SetAttributeValue("id", button[0]);
                xElement.SetAttributeValue("label", button[1]);
                xElement.SetAttributeValue("tag", button[2]);
                xElement.SetAttributeValue("onAction", "OnDynamicMenuAction");
                xDocument.Root.Add(xElement);
            }

            return xDocument.ToString();
        }

        public void ExecuteAction(IRibbonControl control)
        {
            // Takes the segment after the first underscore of an id built in GetNotifications;
            // Guid.Parse throws if that segment is not a Guid.
            var notificationId = control.Id.Split('_')[1];
            var notification = _notificationCenter.Get(Guid.Parse(notificationId));
            // A notification removed since the menu was built is ignored.
            if (notification == null)
                return;

            notification.Execute();
        }

        [Unauthenticated]
        public void OnContact(IRibbonControl control)
        {
            _statisticsService.ActionMade(new StatisticsAttribute("Kontakt", string.Empty));
            // Resolves AboutView from the container and shows it as a modal dialog.
            _componentContext.Resolve<AboutView>().ShowDialog();
        }

        #endregion

        #region GroupVisibility and operations after logon to Lex Word 

        public bool GroupVisible(IRibbonControl control)
        {
            if (_lateInitialized)
            {
                return true;
            }

            //initialize only once
            _lateInitialized = true;

            // The flag is set before scheduling, so later calls return at once. One second later,
            // on the UI thread, the work checks for update info, logs on automatically, refocuses
            // the window and refreshes the ribbon; exceptions go to the UI handler.
            DelayedAction(async () =>
            {
                // async void, so an exception is handled here; none could reach a caller.
                try
                {
                    // The update dialog comes before auto log-on, and ShowDialog blocks until the
                    // user closes it.
                    CheckForUpdateInfo();
                    await _authenticationContext.AutoLogOn();

                    NativeMethods.SetForegroundWindow(_window.ActiveWindowHandle);

                    RaisePropertyChanged();
                    Messenger.Default.Send(new RefreshRibbonMessage());
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleUiException(this, e);
                }
            });

            return true;
        }

        /// <summary>
        /// Waits one second on a pool thread, then runs the action synchronously on the captured
        /// dispatcher; for an async lambda, Invoke returns at its first await.
        /// </summary>
        private void DelayedAction(Action action)
        {
            ThreadPool.QueueUserWorkItem
            (
                w =>
                {
                    Thread.Sleep(1000);

                    _dispatcher.Invoke(action);
                }
            );
        }

        private void CheckForUpdateInfo()
        {
            // Skips the dialog only when the user opted out for exactly this version; an empty
            // setting or a different version still shows it.
            if (!string.IsNullOrEmpty(RalreLin.Common.Properties.Settings.Default.DontShowUpdateInfoAboutVersion) && RalreLin.Common.Properties.Settings.Default.DontShowUpdateInfoAboutVersion.Equals(Global.Version))
                return;

            _componentContext.Resolve<UpdateInfoView>().ShowDialog();
        }
        #endregion

        #region Manual, Movies, Lectures
        [Unauthenticated]
        public void OnManual(IRibbonControl control)
        {
            // Opens the URL stored in resources with the shell's default handler.
            Process.Start(Resources.RibbonApp_ManualUrl);
        }

        [Unauthenticated]
        public void OnMovies(IRibbonControl control)
        {
            Process.Start(Resources.RibbonApp_MoviesUrl);
        }
        [Unauthenticated]
        public void OnLectures(IRibbonControl control)
        {
            Process.Start(Resources.RibbonApp_LecturesUrl);
        }
        [Unauthenticated]
        public void OnSendRaport(IRibbonControl control)
        {
            // The report is built and sent on a dedicated thread, set to STA below, so the UI
            // thread is not blocked while the email is prepared.
            var wrapperThread = new Thread(new ParameterizedThreadStart((object w) =>
            {
                try
                {
                    var logDirectoryPath = Logger.GetPath();
                    var sendTime = DateTime.Now;
                    // The body format receives date, time, version, login and log directory as
                    // arguments 0 to 4.
                    var mailBody = string.Format(Resources.AppGroup_RaportEmailMessage, 
                                                 sendTime.ToString("dd.MM.yyyy"), 
                                                 sendTime.ToString("HH:mm:ss"),
                                                 Global.Version,
                                                 _authenticationContext.Login,
                                                 logDirectoryPath);
                    // The cursor belongs to the UI thread, so it is set and reset through its
                    // dispatcher; the reset runs even when the send throws.
                    _dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
                    int sendingResult;
                    try
                    {
                        sendingResult = _sendByEmail.SendZipFileFromDirectory(
                            Resources.SendingEmail_Raport_Subject,
                            mailBody,
                            logDirectoryPath,
                            Resources.AboutView_HelpDeskEmail,
                            _companyName);
                    }
                    finally
                    {
                        _dispatcher.Invoke(() => Mouse.OverrideCursor = null);
                    }
                    // Results above 1 are treated as a failure of the email client; 0 and 1 show
                    // nothing.
                    if (sendingResult > 1)
                    {
                        Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Error, Message = Resources.EmailClient_Error });
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including building the body, goes to the UI exception handler,
                    // since an unhandled exception on this thread would end the process.
                    ExceptionHandler.HandleUiException(this, e);
                }
            }));

            // The apartment state has to be set before Start; it cannot be changed afterwards.
            wrapperThread.SetApartmentState(ApartmentState.STA);
            wrapperThread.Start();
        }

        #endregion

        #region Login timeout management
        /// <summary>
        /// Disables the login menu and publishes the change. It then replaces any earlier timer
        /// with a new one on the UI dispatcher, whose first tick re-enables the menu.
        /// </summary>
        private void StartLoginTimeout()
        {
            _isLoggingIn = true;
            RaisePropertyChanged();
            Messenger.Default.Send(new RefreshRibbonMessage());

            // Stopping the old timer keeps its pending tick from ending a newer attempt's disabled
            // period early.
            _loginTimeoutTimer?.Stop();
            _loginTimeoutTimer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher)
            {
                Interval = TimeSpan.FromSeconds(LoginDisabledTimeoutSeconds),
            };
            // StopLoginTimeout stops and drops this timer, so the tick fires at most once.
            _loginTimeoutTimer.Tick += (s, e) => StopLoginTimeout();
            _loginTimeoutTimer.Start();
        }

        /// <summary>
        /// Called by the tick or by a log-on's finally block, whichever comes first; the second
        /// call only republishes the already-enabled state.
        /// </summary>
        private void StopLoginTimeout()
        {
            _loginTimeoutTimer?.Stop();
            _loginTimeoutTimer = null;
            _isLoggingIn = false;
            RaisePropertyChanged();
            Messenger.Default.Send(new RefreshRibbonMessage());
        }
        #endregion
    }
}
