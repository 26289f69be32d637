using RalreLin.Word;

namespace RalreLin.UI.Wait
{
    /// <summary>
    /// Modal "please wait" window; the ribbon opens it on a WaitDialogMessage and closes it with
    /// ForceClose when the finishing message arrives.
    /// </summary>
    public partial class WaitView : ViewBase
    {
        public WaitView(IApplication application, IRalreLinWindow window, IWaitViewModel viewModel)
            : base(application, window, viewModel)
        {
            InitializeComponent();
        }
    }
}
