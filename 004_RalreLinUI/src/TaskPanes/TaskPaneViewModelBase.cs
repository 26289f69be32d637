using GalaSoft.MvvmLight;
using log4net;
using RalreLin.UI.Utils;
using System;
using System.Windows.Threading;

namespace RalreLin.UI.TaskPanes
{
    /// <summary>
    /// Base for pane view models. The Dispatcher belongs to the constructing thread, so view models
    /// should be created on the UI thread.
    /// </summary>
    public abstract class TaskPaneViewModelBase : GalaSoft.MvvmLight.ViewModelBase, ITaskPaneViewModelBase
    {
        protected readonly IAuthenticatedInvoker AuthenticatedInvoker;
        protected ILog Logger;
        protected Dispatcher Dispatcher;

        protected TaskPaneViewModelBase(IAuthenticatedInvoker authenticatedInvoker)
        {
            AuthenticatedInvoker = authenticatedInvoker;
            Logger = LogManager.GetLogger(GetType());
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Defines whether view can be displayed. Default implementation returns true always.
        /// </summary>
        public virtual bool CanShowView => true;

        /// <summary>
        /// Derived class can implement its own logic which needs to be called when visibility of corresponding TaskPaneHost is toggled.
        /// TaskPaneManager will call this method.
        /// </summary>
        public virtual void IsVisibleChanged()
        {
        }

        // execute and handle exception
        protected void Execute(Action action)
        {
            // Runs the action through AuthenticatedInvoker. UnauthorizedAccessException is passed
            // back to the invoker; every other exception is handled here and not rethrown.
            AuthenticatedInvoker.Invoke(() =>
            {
                try
                {
                    action();
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            });
        }

        /// <summary>
        /// Unwraps one level of TargetInvocationException. InvalidWordOperationException goes to
        /// its own handler; anything else is logged under this view model's type.
        /// </summary>
        protected void HandleException(Exception exception)
        {
            if (exception is System.Reflection.TargetInvocationException)
            {
                exception = exception.InnerException; // to handle exceptions thrown insider method called through reflection
            }

            var invalidWordOperationException = exception as Word.Exceptions.InvalidWordOperationException;
            if (invalidWordOperationException != null)
            {
                Helpers.ExceptionHandler.HandleInvalidWordOperationException(invalidWordOperationException);
                return;
            }

            Helpers.ExceptionHandler.HandleException(exception, Common.Logging.Logger.GetLoggerInstance(GetType()));
        }
    }
}
