/*
 * Contract for a link-checking view model. UseDocumentRange is its only settable member;
 * everything else is read-only state for binding. That state covers cancellation and completion
 * flags, a step counter, and counts of correct, possible, legal-act and judgment links, each with
 * matching form strings. It also holds progress text, a large-document flag, and four
 * RelayCommands.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.UI.Utils;
using System.ComponentModel;

namespace RalreLin.UI.Links
{
    public interface ILinksViewModel : IViewModelBase, IDataErrorInfo
    {
        bool UseDocumentRange { get; set; }

        bool CancellationEnabled { get; }

        bool Done { get; }

        int Step { get; }

        int CorrectLinksCount { get; }

        int PossibleLinksCount { get; }

        string LegalActsForm { get; }

        string LegalActsLinksForm { get; }

        int LegalActLinksCount { get; }

        string JudgmentsForm { get; }

        string JudgmentsLinksForm { get; }

        int JudgmentLinksCount { get; }

        string ProgressInfo { get; }

        bool DocumentIsBig { get; }

        RelayCommand StartCheckingCommand { get; }

        RelayCommand ShowLinksCommand { get; }

        RelayCommand CancelCommand { get; }

        RelayCommand CloseCommand { get; }
    }
}
