/*
 * Code-behind for the about window. It hands its collaborators to ViewBase and loads the XAML. It
 * also closes the view when Escape is pressed.
 */
using System.Windows.Input;
using RalreLin.Word;

namespace RalreLin.UI.About
{
    public partial class AboutView : ViewBase
    {
        public AboutView(IApplication application, IRalreLinWindow window, IAboutViewModel viewModel)
            : base(application, window, viewModel)
        {
            InitializeComponent();

            // PreviewKeyDown tunnels from the window down, so Escape reaches this handler before
            // the focused child control sees it.
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };
        }
    }
}
