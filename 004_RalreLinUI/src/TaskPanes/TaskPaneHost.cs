using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using RalreLin.UI.TaskPanes;

namespace RalreLin.Addin.TaskPanes
{
    /// <summary>
    /// The control Word puts into a custom task pane (created by ProgId). It hosts the pane's WPF
    /// view, whose DataContext is the pane's view model.
    /// </summary>
    [ComVisible(true)]
    public class TaskPaneHost : UserControl
    {
        private readonly ElementHost _elementHost;

        public TaskPaneHost(TaskPaneViewBase child)
        {
            _elementHost = new ElementHost
            {
                Dock = DockStyle.Fill,
                Child = child
            };
            Controls.Add(_elementHost);
        }

        public TaskPaneViewBase Child => (TaskPaneViewBase)_elementHost.Child;
    }
}
