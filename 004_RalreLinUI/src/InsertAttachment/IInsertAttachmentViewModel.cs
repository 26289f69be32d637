/*
 * Contract for a dialog view model exposing only two parameterless RelayCommands plus
 * IDataErrorInfo validation.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.UI.Utils;
using System.ComponentModel;

namespace RalreLin.UI.InsertAttachment
{
    public interface IInsertAttachmentViewModel : IViewModelBase, IDataErrorInfo
    {
        RelayCommand InsertAttachmentCommand { get; }
        RelayCommand SelectFileCommand { get; }
    }
}
