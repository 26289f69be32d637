/*
 * Minimal contract for task pane view models: a flag for whether the view may be shown, and a
 * visibility-change notification.
 */
using RalreLin.UI.Utils;

namespace RalreLin.UI.TaskPanes
{
    public interface ITaskPaneViewModelBase
    {
        bool CanShowView { get; }
        void IsVisibleChanged();
    }
}
