/*
 * Holds the Word ribbon groups as properties, decides whether controls are enabled, and reacts to
 * application-wide messages. Any PropertyChanged from a group becomes a single PropertyChanged
 * with no name, which tells listeners that every property may have changed. GetEnabled combines
 * window and document state with RibbonAuthorization, which looks up this class's group properties
 * by name. Handlers on the default Messenger cover logon, message boxes, the wait dialog, document
 * protection and explicit refresh requests.
 */
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Authentication;
using RalreLin.Common.Logging;
using RalreLin.Common.Services;
using RalreLin.UI.Messages;
using RalreLin.UI.Ribbon.Factory;
using RalreLin.UI.Wait;
using RalreLin.Word;
using log4net;
using NetOffice.OfficeApi;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace RalreLin.UI.Ribbon
{
      public class WordRibbon : IWordRibbon, INotifyPropertyChanged
      {
            private static readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(WordRibbon));
            private readonly IComponentContext _componentContext;
            private readonly IAuthenticationContext _authenticationContext;
            private readonly ILexApiService _lexApiService;
            private readonly IRalreLinWindow _window;
            private readonly IRalreLinDocument _document;
            /// <summary>
            /// These two are set together when the wait dialog opens and cleared together when it
            /// finishes. The progress handler treats a null dispatcher as no dialog.
            /// </summary>
            private WaitView _waitView;
            private Dispatcher _waitViewDispatcher;

            public RibbonIcons Icons { get; private set; }
            /// <summary>
            /// RibbonAuthorization finds these properties by reflection from the part before the
            /// dot in a callback name, so renaming one changes which callbacks it can check.
            /// </summary>
            public DocumentGroup Document { get; private set; }
            public EditorialUnitsGroup EditorialUnits { get; private set; }
            public LinksGroup Links { get; private set; }
            public OthersGroup Others { get; private set; }
            public SipLexGroup SipLex { get; private set; }
            public  DocumentDateGroup DocumentDate { get; private set; }
            public AppGroup App { get; private set; }
            public TestRibbonGroup Test { get; private set; }

            public WordRibbon(IComponentContext componentContext, ILexApiService lexApiService, IAuthenticationContext authenticationContext, IRalreLinWindow ralreLinWindow, IRalreLinDocument ralreLinDocument,
                              RibbonIcons icons, DocumentGroup document, EditorialUnitsGroup editorialUnits, LinksGroup links, OthersGroup others, SipLexGroup sipLex, DocumentDateGroup docDate, AppGroup app, TestRibbonGroup test)
            {
                _componentContext = componentContext;
                _authenticationContext = authenticationContext;
                _lexApiService = lexApiService;
                _window = ralreLinWindow;
                _document = ralreLinDocument;
                Icons = icons;
                Document = document;
                EditorialUnits = editorialUnits;
                Links = links;
                Others = others;
                SipLex = sipLex;
                DocumentDate = docDate;
                App = app;
                Test = test;

                // Every group change becomes a refresh of the whole ribbon through Refresh.
                Document.PropertyChanged += Refresh;
                EditorialUnits.PropertyChanged += Refresh;
                Links.PropertyChanged += Refresh;
                Others.PropertyChanged += Refresh;
                SipLex.PropertyChanged += Refresh;
                DocumentDate.PropertyChanged += Refresh;
                App.PropertyChanged += Refresh;
                Test.PropertyChanged += Refresh;
                Others.PropertyChanged += Refresh;
                RegisterGlobalMessageHandlers();
            }

            /// <summary>
            /// All conditions must hold, and the &amp;&amp; chain stops at the first false one. The
            /// authorization check, which resolves the factory from the container and uses
            /// reflection on each call, therefore runs only when window and document state allow
            /// it.
            /// </summary>
            public bool GetEnabled(IRibbonControl control)
            {
                  return !_window.ProtectedView
                          && !_window.UpdateAvailable
                          && _document.CurrentDocument != null
                          && !_document.IsProtected
                          && _document.CurrentDocument != null
                          && _document.Supported
                          && new RibbonAuthorization(_componentContext.Resolve<IRibbonFactory>(), _authenticationContext).CanExecute(control);
            }

            /// <summary>
            /// Handlers are registered on the shared default Messenger with this instance as
            /// recipient.
            /// </summary>
            private void RegisterGlobalMessageHandlers()
            {
                  Messenger.Default.Register<AuthenticationRequestMessage>(this, AuthenticationRequestHandler);
                  Messenger.Default.Register<ShowMessageBoxMessage>(this, ShowMessageBoxMessageHandler);
                  Messenger.Default.Register<WaitDialogMessage>(this, WaitDialogMessageHandler);
                  Messenger.Default.Register<DocumentProtectedMessage>(this, CheckForDocumentIsProtected);
                  Messenger.Default.Register<RefreshRibbonMessage>(this, (m) =>
                  {
                      Logger.Debug("Refresh message received.");
                      Refresh(null, null);
                  });
            }

            /// <summary>
            /// Answers the sender by writing onto the message object itself, then refreshes the
            /// ribbon so that protection changes show in GetEnabled.
            /// </summary>
            private void CheckForDocumentIsProtected(DocumentProtectedMessage message)
            {
                  message.IsProtected = _document.IsProtected;
                  Refresh(null, null);
            }

            /// <summary>
            /// Tries silent logon first and uses the OAuth flow only when that fails, afterwards
            /// bringing the Word window to the foreground. A user who is authenticated but not
            /// authorized by the API has the credentials cleared.
            /// </summary>
            private async void AuthenticationRequestHandler(AuthenticationRequestMessage message)
            {
                  await _authenticationContext.AutoLogOn();
                  if (!_authenticationContext.Authenticated)
                  {
                    await _authenticationContext.LogOnWithOAuth();
                    Common.NativeMethods.SetForegroundWindow(_window.ActiveWindowHandle);
                  }
                  if (_authenticationContext.Authenticated && !_lexApiService.CheckIfUserIsAuthorized())
                  {
                        _authenticationContext.Clear();
                  }
            }

            protected void ShowMessageBoxMessageHandler(ShowMessageBoxMessage message)
            {
                  // The chosen button is written back onto the message for the sender to read.
                  message.Result = MessageBox.Show(message.Message, message.Title, message.Buttons, message.Icon);
            }

            /// <summary>
            /// A start message opens a fresh WaitView. ShowDialog doesn't return until the view is
            /// closed, so the matching finish message has to arrive while the dialog's nested
            /// message loop is running.
            /// </summary>
            protected void WaitDialogMessageHandler(WaitDialogMessage message)
            {
                  if (message.Finish)
                  {
                        if (_waitView == null)       // Wait dialog might have been closed by a previous message
                              return;

                        // The handler is detached only if the finish message also sets
                        // ReportProgress and carries the same reporter as the start message.
                        if (message.ReportProgress)
                              message.ProgressReporter.ProgressChanged -= WaitDialogProgressChanged;
                        _waitView.ForceClose();
                        _waitViewDispatcher = null;
                        _waitView = null;
                  }
                  else
                  {
                        _waitView = _componentContext.Resolve<WaitView>();
                        var model = (IWaitViewModel)_waitView.DataContext;

                        model.Message = message.Message;
                        model.ReportProgress = message.ReportProgress;

                        // The thread that shows the dialog owns it, so its dispatcher is kept for
                        // marshalling progress from other threads.
                        _waitViewDispatcher = Dispatcher.CurrentDispatcher;
                        if (message.ReportProgress)
                              message.ProgressReporter.ProgressChanged += WaitDialogProgressChanged;
                        _waitView.ShowDialog();
                  }
            }

            private void WaitDialogProgressChanged(int progress)
            {
                  // Invoke is synchronous, so the reporting thread waits until the model is
                  // updated. A finish message clears both fields; progress reported after it, or
                  // queued behind it, has no dialog to go to.
                  var dispatcher = _waitViewDispatcher;
                  if (dispatcher == null)
                        return;
                  dispatcher.Invoke(() =>
                  {
                        if (_waitView == null)
                              return;
                        var model = (IWaitViewModel)_waitView.DataContext;

                        model.Progress = progress;
                  });
            }

            /// <summary>
            /// Sender and args are ignored. A null property name tells listeners that all
            /// properties changed, so one group change refreshes every ribbon getter.
            /// </summary>
            private void Refresh(object sender, PropertyChangedEventArgs args)
            {
                RaisePropertyChanged(null);
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Only a member access body such as () =&gt; Document raises an event; any other
            /// lambda is silently ignored.
            /// </summary>
            protected virtual void RaisePropertyChanged<TProperty>(Expression<Func<TProperty>> property)
            {
                  var memberExpression = property.Body as MemberExpression;
                  if (memberExpression != null)
                  {
                        RaisePropertyChanged(memberExpression.Member.Name);
                  }
            }
            protected virtual void RaisePropertyChanged(string propertyName)
            {
                  // Copied to a local so that a handler removed after the null check can't cause a
                  // null call.
                  var handler = PropertyChanged;
                  if (handler != null)
                  {
                        handler(this, new PropertyChangedEventArgs(propertyName));
                  }
            }
        }
    }
