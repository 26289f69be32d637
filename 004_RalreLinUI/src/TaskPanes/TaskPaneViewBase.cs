/*
 * Base class for task pane WPF views. It makes the given view model the data context, applies the
 * shared TaskPaneStyle, and can open modal windows when asked through the MVVM Light messenger. A
 * derived view calls RegisterOpenWindowMessage. After that, each OpenWindowMessage resolves a
 * window from the component context, hands the message argument to that window's view model and
 * shows the window modally. The registration ends either when Dispose raises Disposed or when a
 * window opened by a message closes.
 */
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;
using RalreLin.UI.Utils;
using System;
using System.Windows.Controls;

namespace RalreLin.UI.TaskPanes
{
    public abstract class TaskPaneViewBase : UserControl, IDisposable
    {
        /// <summary>
        /// Dispose raises this event and does nothing else. TaskPanesManager.RemoveTaskPanes
        /// disposes views in this way.
        /// </summary>
        public event Action Disposed;

        public void Dispose()
        {
            Disposed?.Invoke();
        }

        private readonly IComponentContext _context;

        private const string StyleName = "TaskPaneStyle";

        public TaskPaneViewBase(IComponentContext context, ITaskPaneViewModelBase viewModel)
        {
            _context = context;
            DataContext = viewModel;

            new Styler().ApplyGlobalStyle(this, StyleName);
        }

        public TaskPaneViewBase(ITaskPaneViewModelBase viewModel)
        {
            DataContext = viewModel;

            new Styler().ApplyGlobalStyle(this, StyleName);
        }

        /// <summary>
        /// With false, unregistration is tied to Dispose. With true, it waits for the first window
        /// opened through a message, so closing that window stops all later messages to this view.
        /// </summary>
        protected void RegisterOpenWindowMessage(bool unregisterOnChildClose = false)
        {
            if (!unregisterOnChildClose)
            {
                Disposed += UnregisterMessage;

                Messenger.Default.Register<OpenWindowMessage>(this,
                                                              message => OpenWindowMessage(message, false),
                                                              false);
            }
            else
            {
                Messenger.Default.Register<OpenWindowMessage>(this,
                                                              message => OpenWindowMessage(message, true),
                                                              false);
            }
        }

        /// <summary>
        /// The view type is resolved from the context stored by the two-argument constructor.
        /// ShowDialog blocks until the window closes.
        /// </summary>
        private void OpenWindowMessage(OpenWindowMessage message, bool unregisterOnChildClose)
        {
            var window = (ViewBase)_context.Resolve(message.ViewType);

            if (unregisterOnChildClose)
            {
                window.Closed += (sender, args) => UnregisterMessage();
            }

            if (message.Argument != null)
            {
                ((ViewModelBase)window.DataContext).SetMessageArgument(message.Argument);
            }

            window.ShowDialog();
        }

        /// <summary>
        /// Removes every messenger registration held by this view, not only OpenWindowMessage.
        /// </summary>
        private void UnregisterMessage()
        {
            Messenger.Default.Unregister(this);
        }
    }
}
