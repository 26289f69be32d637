/*
 * Contract for the bibliography search view: a search phrase and busy flag, the result count text,
 * and the result list with its selected entry and that entry's display fields. It also has
 * commands to search, move the selection, insert the entry and show it in Lex.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using RalreLin.Common.Services.LexApi;

namespace RalreLin.UI.BibliographyManagement
{
    public interface IBibliographyManagementViewModel : IViewModelBase
    {
        bool SearchingProcessInProgress { get; set; }
        string SearchPhrase { get; set; }
        string SearchResultCountCaption { get; }

        List<BibliographyEntry> BibliographyItems { get; }
        BibliographyEntry SelectedBibliographyItem { get; set; }
        string SelectedBibliographyItemTitle { get; }
        string SelectedBibliographyItemAuthors { get; }
        string SelectedBibliographyItemPublisher { get; }

        RelayCommand InsertCommand { get; }
        RelayCommand ShowInLexCommand { get; }

        RelayCommand SearchBibliographyCommand { get; }
        RelayCommand SelectNextBibliographyEntryCommand { get; }
        RelayCommand SelectPreviousBibliographyEntryCommand { get; }
    }
}
