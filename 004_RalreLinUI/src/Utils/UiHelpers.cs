using RalreLin.Word;

namespace RalreLin.UI.Utils
{
    public class UiHelpers : IUiHelpers
    {
        private readonly IApplication _application;

        public UiHelpers(IApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Gives the keyboard focus to Word's active document window, away from the task pane.
        /// </summary>
        public void FocusContent()
        {
            _application.Window.SetFocus();
        }
    }
}
