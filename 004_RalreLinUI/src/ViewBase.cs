using System;
using System.Windows;
using System.Windows.Interop;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using RalreLin.UI.Messages;
using RalreLin.Word;

namespace RalreLin.UI
{
    /// <summary>
    /// Base for the add-in's windows: owned by Word's active window, bound to its view model,
    /// closed when the view model asks for it.
    /// </summary>
    public class ViewBase : Window
    {
        private readonly IComponentContext _context;
        private readonly IViewModelBase _viewModel;
        private bool _isDialog;

        public ViewBase(IApplication application, IRalreLinWindow window, IViewModelBase viewModel)
            : this(null, application, window, viewModel)
        {
        }

        /// <summary>
        /// Views that open other windows through OpenWindowMessage need the context, which resolves
        /// those windows.
        /// </summary>
        public ViewBase(IComponentContext context, IApplication application, IRalreLinWindow window, IViewModelBase viewModel)
        {
            _context = context;
            _viewModel = viewModel;
            DataContext = viewModel;

            new WindowInteropHelper(this).Owner = window.ActiveWindowHandle;

            viewModel.RequestClose += OnRequestClose;
            viewModel.RequestVisibility += visibility => Visibility = visibility;
            Closed += (sender, args) => _viewModel.Close();
        }

        /// <summary>
        /// Shows the window modally when its view model allows it; otherwise the view model is
        /// closed at once and false is returned.
        /// </summary>
        public new bool? ShowDialog()
        {
            if (!_viewModel.CanShowView)
            {
                _viewModel.Close();
                return false;
            }

            _isDialog = true;
            return base.ShowDialog();
        }

        /// <summary>
        /// Closes the window from any thread, through the thread that owns it.
        /// </summary>
        public void ForceClose()
        {
            Dispatcher.Invoke(Close);
        }

        /// <summary>
        /// A close request with event args ends a dialog with true; one with null args (a cancel)
        /// leaves the result false.
        /// </summary>
        private void OnRequestClose(object sender, EventArgs args)
        {
            if (args != null && _isDialog && IsVisible)
            {
                DialogResult = true;
                return;
            }

            Close();
        }

        /// <summary>
        /// With false, the registration ends when this window closes. With true, it ends when the
        /// first window opened through it closes.
        /// </summary>
        protected void RegisterOpenWindowMessage(bool unregisterOnChildClose = false)
        {
            if (!unregisterOnChildClose)
            {
                Closed += (sender, args) => Messenger.Default.Unregister<OpenWindowMessage>(this);
            }

            Messenger.Default.Register<OpenWindowMessage>(this, message => OpenWindow(message, unregisterOnChildClose), false);
        }

        private void OpenWindow(OpenWindowMessage message, bool unregisterOnChildClose)
        {
            var window = (ViewBase)_context.Resolve(message.ViewType);

            if (unregisterOnChildClose)
            {
                window.Closed += (sender, args) => Messenger.Default.Unregister<OpenWindowMessage>(this);
            }

            if (message.Argument != null)
            {
                ((ViewModelBase)window.DataContext).SetMessageArgument(message.Argument);
            }

            window.ShowDialog();
        }

        /// <summary>
        /// Answers OpenDialogMessage with a file dialog owned by this window; SelectedFilename is
        /// set only when the user confirms.
        /// </summary>
        protected void RegisterOpenDialogMessage()
        {
            Closed += (sender, args) => Messenger.Default.Unregister<OpenDialogMessage>(this);
            Messenger.Default.Register<OpenDialogMessage>(this, OpenDialog);
        }

        private void OpenDialog(OpenDialogMessage message)
        {
            var dialog = (FileDialog)Activator.CreateInstance(message.DialogType);
            if (message.InitialDirectory != null) dialog.InitialDirectory = message.InitialDirectory;
            if (message.WindowTitle != null) dialog.Title = message.WindowTitle;
            if (message.Filter != null) dialog.Filter = message.Filter;
            if (message.DefaultExt != null) dialog.DefaultExt = message.DefaultExt;

            if (dialog.ShowDialog(this) == true)
            {
                message.SelectedFilename = dialog.FileName;
            }
        }
    }
}
