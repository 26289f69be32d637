/*
 * Messenger payload for a wait dialog, with text, a Finish flag, a ReportProgress flag and a
 * progress reporter.
 */
using RalreLin.Word.Logic;

namespace RalreLin.UI.Messages
{
    public class WaitDialogMessage
    {
        public bool Finish { get; set; }
        public string Message { get; set; }
        public bool ReportProgress { get; set; }
        public IProgressReporter ProgressReporter { get; set; }
    }
}
