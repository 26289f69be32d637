using System;
using System.Threading;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;
using RalreLin.Word.Logic;

namespace RalreLin.UI.Utils
{
    /// <summary>
    /// Scope of an action that may take long. When the action is still running after the delay, a
    /// wait dialog is opened on a thread of its own (WaitDialogMessage), so the action keeps its
    /// thread; disposing the scope closes the dialog.
    /// </summary>
    public class LongAction : IDisposable
    {
        private readonly object _sync = new object();
        private readonly ManualResetEvent _finished = new ManualResetEvent(false);
        private readonly string _message;
        private readonly IProgressReporter _progressReporter;
        private Dispatcher _waitDispatcher;
        private bool _started;
        private bool _disposed;

        public LongAction(int delay, string message, IProgressReporter progressReporter)
        {
            _message = message;
            _progressReporter = progressReporter;

            var thread = new Thread(() => ShowWaitDialog(delay))
            {
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void ShowWaitDialog(int delay)
        {
            // The action finished within the delay: no dialog at all.
            if (_finished.WaitOne(delay))
            {
                return;
            }

            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _waitDispatcher = Dispatcher.CurrentDispatcher;
                _started = true;
            }

            // Blocks on this thread while the dialog is shown.
            Messenger.Default.Send(new WaitDialogMessage
            {
                Message = _message,
                ReportProgress = _progressReporter != null,
                ProgressReporter = _progressReporter
            });
        }

        /// <summary>
        /// The finish message is queued on the dialog's thread, where it runs once the dialog is up.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _finished.Set();
                if (!_started)
                {
                    return;
                }
            }

            _waitDispatcher.BeginInvoke(new Action(() => Messenger.Default.Send(new WaitDialogMessage
            {
                Finish = true,
                ReportProgress = _progressReporter != null,
                ProgressReporter = _progressReporter
            })));
        }
    }
}
