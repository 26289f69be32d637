/*
 * Contract for a view model that lists AmbiguousSignature items in an observable collection. It
 * has cancel and finish commands, and ShowInLexCommand, which takes a string that the view
 * supplies as the command parameter.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.Common.Links;
using RalreLin.UI.Utils;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RalreLin.UI.Links
{
    public interface IAmbiguousLinksViewModel : IViewModelBase, IDataErrorInfo
    {
        ObservableCollection<AmbiguousSignature> Signatures { get; }

        RelayCommand CancelAmbiguousLinksCommand { get; }

        RelayCommand FinishAmbiguousLinksCommand { get; }

        RelayCommand<string> ShowInLexCommand { get; }
    }
}
