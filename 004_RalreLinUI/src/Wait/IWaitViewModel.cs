/*
 * Contract for a wait dialog view model with a settable message, a flag that turns progress
 * reporting on, and an integer progress value.
 */
using RalreLin.UI.Utils;
using System.ComponentModel;

namespace RalreLin.UI.Wait
{
    public interface IWaitViewModel : IViewModelBase, IDataErrorInfo
    {
        string Message { get; set; }

        bool ReportProgress { get; set; }

        int Progress { get; set; }
    }
}
