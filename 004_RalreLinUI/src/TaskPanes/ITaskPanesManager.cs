/*
 * Contract for managing task panes in Word windows, keyed by a view model type T that must
 * implement ITaskPaneViewModelBase. GetViewModel, Show, Hide, HideAll and ContainsTaskPanes take
 * an optional Window that defaults to null, while IsVisible and Toggle take none. RemoveTaskPanes
 * has two overloads, one without a window and one taking a window.
 */
using NetOffice.WordApi;

namespace RalreLin.UI.TaskPanes
{
    public interface ITaskPanesManager
    {
        T GetViewModel<T>(Window window = null) where T : ITaskPaneViewModelBase;

        bool IsVisible<T>() where T : ITaskPaneViewModelBase;

        void Toggle<T>() where T : ITaskPaneViewModelBase;

        void Show<T>(Window window = null) where T : ITaskPaneViewModelBase;

        void Hide<T>(Window window = null) where T : ITaskPaneViewModelBase;

        void HideAll<T>(Window window = null) where T : ITaskPaneViewModelBase;

        void RemoveInvalidTaskPanesHACK();

        void RemoveInvalidTaskPanes();

        bool ContainsTaskPanes(Window window = null);

        void RemoveTaskPanes();

        void RemoveTaskPanes(Window window);
    }
}
