/*
 * Contract for a view model exposing a read-only hyperlink string and one command that copies it
 * to the clipboard.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.UI.Utils;
using System.ComponentModel;

namespace RalreLin.UI.LinkOpenError
{
    public interface ILinkOpenErrorViewModel : IViewModelBase, IDataErrorInfo
    {
        string Hyperlink { get; }

        RelayCommand CopyLinkToClipboardCommand { get; }
	}
}
