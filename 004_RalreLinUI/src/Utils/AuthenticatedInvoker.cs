/*
 * Runs an action only while the authentication context reports an authenticated user, retrying
 * after each UnauthorizedAccessException. Each failure sends one reused
 * AuthenticationRequestMessage through the messenger on the dispatcher captured at construction,
 * then counts an attempt. The loop stops on success, on cancellation, or once the attempt count
 * exceeds retryCount. When no try succeeds, the optional error action runs, and unless the message
 * was canceled an error message box is requested as well.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Authentication;
using System.Windows.Interop;
using log4net;
using RalreLin.Common.Logging;
using RalreLin.UI.Messages;

namespace RalreLin.UI.Utils
{
    public class AuthenticatedInvoker : IAuthenticatedInvoker
    {
        private static readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(AuthenticatedInvoker));
         
        private readonly IAuthenticationContext _authenticationContext;
        /// <summary>
        /// Captured from the constructing thread, so the messages below are sent synchronously on
        /// that thread even when Invoke runs on another.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public AuthenticatedInvoker(IAuthenticationContext authenticationContext)
        {
            _authenticationContext = authenticationContext;
        }

        public void InvokeWithoutRetry(Action action)
        {
            Invoke(action, null, 0);
        }

        /// <summary>
        /// The action may run several times if it or the check throws UnauthorizedAccessException,
        /// so side effects before that point can repeat. Other exception types are not caught and
        /// escape without running errorAction.
        /// </summary>
        public void Invoke(Action action, Action errorAction=null, int retryCount=3)
        {
            CheckForUnauthorizedAccess(() =>
            {
                if (!_authenticationContext.Authenticated)
                {
                    Logger.Debug("User is not authenticated, throwing exception.");
                    throw new UnauthorizedAccessException();
                }
                Logger.Debug("User authenticated.");
                action.Invoke();
            }, errorAction, retryCount);
        }

        private void CheckForUnauthorizedAccess(Action action, Action errorAction, int retryCount)
        {
            AuthenticationRequestMessage msg = new AuthenticationRequestMessage();
            bool isOk = false;
            // The same message object is kept across tries, so its Canceled state and attempt
            // count carry from one failure to the next.
            while (msg.Attempts <= retryCount && !msg.Canceled)
            {
                try
                {
                    action.Invoke();
                    isOk = true;
                    break;
                }
                catch (UnauthorizedAccessException)
                {
                    _dispatcher.Invoke(() => Messenger.Default.Send(msg));
                    Logger.Info("User is not authorized, retrying.");
                    msg.Attempt();
                    continue;
                }
            }
            
            // errorAction runs on any final failure, canceled or not, while the message box below
            // is skipped after a cancel.
            if (!isOk && errorAction != null)
            {
                errorAction.Invoke();
            }

            if (!isOk && !msg.Canceled)
            {
                Logger.Info("User didn't authorize properly.");
                _dispatcher.Invoke(
                    () =>
                    {
                        Messenger.Default.Send(new ShowMessageBoxMessage()
                        {
                            Icon = MessageBoxImage.Error,
                            Message = Properties.Resources.Error_LexApi
                        });
                    });
            }
        }
    }
}
