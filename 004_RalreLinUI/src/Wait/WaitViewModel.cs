/*
 * Holds what the wait window binds to: the text shown, whether a progress value is shown, and that
 * value. Each setter stores the field and then raises a change notification, so the bound view
 * rereads the property.
 */
namespace RalreLin.UI.Wait
{
    public class WaitViewModel : ViewModelBase, IWaitViewModel
    {
        private string _message;
        private bool _reportProgress;
        private int _progress;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public bool ReportProgress
        {
            get { return _reportProgress; }
            set
            {
                _reportProgress = value;
                RaisePropertyChanged(() => ReportProgress);
            }
        }

        public int Progress
        {
            get { return _progress; }
            // Raised on every set, even when the value is unchanged.
            set
            {
                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }
    }
}
