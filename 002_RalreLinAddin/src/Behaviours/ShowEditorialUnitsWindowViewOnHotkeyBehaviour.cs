/*
 * Registers Ctrl plus the OemQuestion key as a hotkey that opens the editorial units dialog. Each
 * press is routed through the authenticated invoker. Inside it, the dialog opens only for a
 * supported document while the authentication context reports an authenticated user. A new view is
 * resolved from the container for each press and shown modally.
 */
using Autofac;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Authentication;
using RalreLin.Common.KeyboardShortcuts;
using RalreLin.UI.EditorialUnits;
using RalreLin.UI.Messages;
using RalreLin.Word;
using System;
using System.Windows.Forms;
using RalreLin.UI.Utils;

namespace RalreLin.Addin.Behaviours
{
    class ShowEditorialUnitsWindowViewOnHotkeyBehaviour : Behaviour
    {
        private readonly IComponentContext _context;
        private readonly IHotKeyManager _hotKeyManager;
        private readonly IRalreLinDocument _document;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly IAuthenticatedInvoker _authenticatedInvoker;

        public override Priority Priority => Priority.Normal;

        public ShowEditorialUnitsWindowViewOnHotkeyBehaviour(IComponentContext context, IHotKeyManager hotKeyManager, IRalreLinDocument document, IAuthenticationContext authenticationContext, IAuthenticatedInvoker authenticatedInvoker)
        {
            _context = context;
            _hotKeyManager = hotKeyManager;
            _document = document;
            _authenticationContext = authenticationContext;
            _authenticatedInvoker = authenticatedInvoker;
        }

        public override void Execute()
        {
            // Any exception thrown during registration is logged and swallowed, so Execute returns
            // normally and no hotkey is in place.
            try
            {
                _hotKeyManager.RegisterHotKey(Keys.OemQuestion, KeyModifiers.Control, (sender, args) =>
                {
                    _authenticatedInvoker.Invoke(() =>
                    {
                        if (_document.Supported && _authenticationContext.Authenticated)
                        {
                            EditorialUnitsView view = _context.Resolve<EditorialUnitsView>();
                            view.ShowDialog();
                        }
                    }, null, 3);
                });
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
