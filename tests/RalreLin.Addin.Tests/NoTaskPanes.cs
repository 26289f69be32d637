using NetOffice.WordApi;
using RalreLin.UI.TaskPanes;

namespace RalreLin.Addin.Tests
{
    /// <summary>
    /// Stands in for TaskPanesManager, whose panes host WPF views that Mono lacks: Word here has
    /// no task panes, as when it has not handed the add-in its task pane factory.
    /// </summary>
    internal sealed class NoTaskPanes : ITaskPanesManager
    {
        public T GetViewModel<T>(Window window = null) where T : ITaskPaneViewModelBase => default;

        public bool IsVisible<T>() where T : ITaskPaneViewModelBase => false;

        public void Toggle<T>() where T : ITaskPaneViewModelBase
        {
        }

        public void Show<T>(Window window = null) where T : ITaskPaneViewModelBase
        {
        }

        public void Hide<T>(Window window = null) where T : ITaskPaneViewModelBase
        {
        }

        public void HideAll<T>(Window window = null) where T : ITaskPaneViewModelBase
        {
        }

        public void RemoveInvalidTaskPanesHACK()
        {
        }

        public void RemoveInvalidTaskPanes()
        {
        }

        public bool ContainsTaskPanes(Window window = null) => false;

        public void RemoveTaskPanes()
        {
        }

        public void RemoveTaskPanes(Window window)
        {
        }
    }
}
