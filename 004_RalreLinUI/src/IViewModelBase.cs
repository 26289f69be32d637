/*
 * Base contract for view models: validation through IDataErrorInfo, close and visibility requests
 * raised towards the view, and CanShowView.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace RalreLin.UI
{
    public interface IViewModelBase : IDataErrorInfo
    {
        event EventHandler RequestClose;
        event Action<Visibility> RequestVisibility;

        void Close();
        bool CanShowView { get; }
    }
}
