/*
 * Contract for a dialog view model exposing only IDataErrorInfo and a single RelayCommand,
 * ConvertToDocxCommmand.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.UI.Utils;
using System.ComponentModel;

namespace RalreLin.UI.UnsupportedDocument
{
    public interface IUnsupportedDocumentViewModel : IViewModelBase, IDataErrorInfo
    {
        RelayCommand ConvertToDocxCommmand { get; }
    }
}
