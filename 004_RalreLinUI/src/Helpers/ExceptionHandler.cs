/*
 * Central error handling for the UI. Exceptions are logged at debug and error level and, unless
 * suppressed, a message-box request is sent through the MVVM Light messenger for a view to
 * display. API exceptions map known error codes to resource messages. UI exceptions unwrap a
 * TargetInvocationException first. They then send InvalidWordOperationException to a
 * selection-error message without logging, and log and report everything else.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using RalreLin.Common.Logging;
using RalreLin.Common.Services;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.Word.Exceptions;

namespace RalreLin.UI.Helpers
{
    public static class ExceptionHandler
    {
        private static readonly string Separator = $"{Environment.NewLine}   -----------------{Environment.NewLine}";

        public static void HandleException(Exception ex, ILog logger, bool showMessage = true, string message = null)
        {
            logger.Debug("Exception occured", ex);
            logger.Error(ex);

            // With showMessage false, the exception is still logged but nothing is sent to the UI.
            if (!showMessage)
            {
                return;
            }

            var messageBox = new ShowMessageBoxMessage
            {
                Icon = MessageBoxImage.Error,
                Title = Resources.Name,
                Message = message ?? Resources.Error_Behaviour
            };
            Messenger.Default.Send(messageBox);
        }

        public static void HandleApiException(ApiException ex, ILog logger, bool showMessage = true, string message = null)
        {
            // Message priority is the caller's message, then the text mapped from the error code,
            // then the generic error from HandleException.
            HandleException(ex, logger, showMessage, message ?? GetMessageForException(ex));
        }

        public static string GetMessageForException(ApiException ex)
        {
            switch (ex.ErrorCode)
            {
                case ApiErrorCode.ConnectionException:
                    return Resources.LinksView_Error_ConnectionException;
                case ApiErrorCode.InvalidResponseException:
                    return Resources.LinksView_Error_InvalidResponseException;
            }

            // Unmapped codes return null, so HandleApiException falls through to the generic
            // message.
            return null;
        }

        /// <summary>
        /// No logging happens here. The message box also gets no title, unlike the one sent by
        /// HandleException.
        /// </summary>
        public static void HandleInvalidWordOperationException(InvalidWordOperationException ex)
        {
            var message = new ShowMessageBoxMessage
            {
                Icon = MessageBoxImage.Error,
                Message = Resources.Error_Selection
            };
            Messenger.Default.Send(message);
        }

        public static void HandleUiException(ViewBase view, Exception exception)
        {
            HandleUiException((object)view, exception);
            // The view is closed only if it is non-null and still loaded, after the error has been
            // reported.
            if (view != null && view.IsLoaded)
            {
                view.Close();
            }
        }

        public static void HandleUiException(object source, Exception exception)
        {
            // Only one level of wrapping is removed, so a wrapped InvalidWordOperationException
            // still gets the selection message.
            if (exception is TargetInvocationException)
            {
                exception = exception.InnerException;
            }

            if (exception is InvalidWordOperationException invalidWordOperationException)
            {
                HandleInvalidWordOperationException(invalidWordOperationException);
            }
            else
            {
                // Logs under the type of the object passed in, so source must not be null here.
                HandleException(exception, Logger.GetLoggerInstance(source.GetType()));
            }
        }
    }
}
