/*
 * Opens the Lex site in the system's default URL handler, either with a search for the selected
 * text or at its start page. The search path first normalizes the selection. It rejects empty text
 * and text under 3 characters, and inside the authenticated invoker it rejects a built URL longer
 * than 2000 characters. Each rejection shows an error box and records the reason as a statistics
 * action. Both actions build and open the URL inside the authenticated invoker. If launching the
 * URL throws, the exception is logged as a warning and an error dialog showing the URL is opened
 * instead.
 */
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Authentication;
using RalreLin.Common.Extensions;
using RalreLin.Common.Logging;
using RalreLin.Common.Services;
using RalreLin.Common.Statistics;
using RalreLin.UI.Helpers;
using RalreLin.UI.LinkOpenError;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.Utils;
using RalreLin.Word.Logic;
using log4net;
using NetOffice.OfficeApi;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;

namespace RalreLin.UI.Ribbon
{
    public class SipLexGroup : RibbonGroup
    {
        /// <summary>
        /// The placeholder is filled with the configured current Lex URL, and the escaped query is
        /// appended after "q=".
        /// </summary>
        private const string SipLexSearchUrl = "{0}szukaj?q=";
        private static readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(SipLexGroup));

        private readonly IComponentContext _context;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly IBasicLogic _basicLogic;
        private readonly IAuthenticatedInvoker _authenticatedInvoker;
        private readonly IStatisticsService _statisticsService;

        public SipLexGroup(IComponentContext componentContext,
            IAuthenticationContext authenticationContext,
            IBasicLogic basicLogic,
            IAuthenticatedInvoker authenticatedInvoker,
            IStatisticsService statisticsService)
        {
            _context = componentContext;
            _authenticationContext = authenticationContext;
            _basicLogic = basicLogic;
            _authenticatedInvoker = authenticatedInvoker;
            _statisticsService = statisticsService;
        }

        [Statistics("LexSzukaj", "Start")]
        public virtual void OnFindInLex(IRibbonControl control)
        {
            // A null selection is treated as empty text.
            var selectionText = _basicLogic.GetSelectionText() ?? string.Empty;
            // Collapses each run of whitespace to one space and trims the ends, so "a \r\n\t b "
            // becomes "a b". The 1-second timeout bounds the regex on very large selections.
            selectionText = Regex.Replace(selectionText,@"\s+", " ", RegexOptions.None, TimeSpan.FromSeconds(1)).Trim();
            selectionText = selectionText.Replace("\u0007", " ");
            if (string.IsNullOrWhiteSpace(selectionText))
            {
                _statisticsService.ActionMade("LexSzukaj", Resources.SipLexGroup_NoSelection);

                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Message = Resources.SipLexGroup_NoSelection,
                    Icon = MessageBoxImage.Error
                });
            }
            else if (selectionText.Length < 3)
            {
                // The message is formatted with the minimum of 3 and the actual length, e.g. 3 and
                // 2 for "ab".
                _statisticsService.ActionMade("LexSzukaj", Resources.SipLexGroup_SelectionTooSmall);

                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Message = string.Format(Resources.SipLexGroup_SelectionTooSmall, 3, selectionText.Length),
                    Icon = MessageBoxImage.Error
                });
            }
            else
            {
                try
                {
                    // The whole lambda is inside the try, so failures from the invoker or from
                    // building the URL are counted as "Błąd".
                    _authenticatedInvoker.Invoke(() =>
                    {
                        var url = string.Format(SipLexSearchUrl, Common.Properties.Settings.Default.LexCurrentUrl()) + Uri.EscapeDataString(selectionText);
                        // The limit applies to the full escaped URL, so non-ASCII letters count
                        // more: each Polish letter escapes to six characters (for example
                        // "%C5%82"), and a fairly short selection can exceed it.
                        if (url.Length > 2000)
                        {
                            _statisticsService.ActionMade("LexSzukaj", Resources.SipLexGroup_SelectionTooBig);

                            Messenger.Default.Send(new ShowMessageBoxMessage
                            {
                                Message = string.Format(Resources.SipLexGroup_SelectionTooBig, 2000, url.Length),
                                Icon = MessageBoxImage.Error
                            });
                        }
                        else
                            OpenUrl(url);
                    });
                }
                catch (Exception e)
                {
                    _statisticsService.ActionMade("LexSzukaj", "Błąd");
                    ExceptionHandler.HandleUiException(this, e);
                }
            }
        }

        [Statistics("LexUruchom", "Start")]
        public virtual void OnRunLex(IRibbonControl control)
        {
            try
            {
                _authenticatedInvoker.Invoke(() =>
                {
                    // Opens the configured base URL with no search path added.
                    OpenUrl(Common.Properties.Settings.Default.LexCurrentUrl());
                });
            }
            catch (Exception e)
            {
                _statisticsService.ActionMade("LexUruchom", "Błąd");
                ExceptionHandler.HandleUiException(this, e);
            }
        }

        private void OpenUrl(string url)
        {
            try
            {
                // Launch failures are handled here and not rethrown, so they never reach the
                // callers' catch blocks or the "Błąd" statistics.
                Process.Start(url);
            }
            catch (Exception e)
            {
                Logger.Warn(e);
                var view = _context.Resolve<LinkOpenErrorView>();
                (view.DataContext as LinkOpenErrorViewModel).SetMessageArgument(url);
                view.ShowDialog();
            }
        }
    }
}
