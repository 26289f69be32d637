/*
 * Contract for the links task pane view model. It holds an observable collection of DocumentLink
 * items with a settable SelectedLink, plus many RelayCommands bound to the pane's buttons and
 * menus. Commands typed with Change or Thesis receive that item as the command parameter; all the
 * others take no parameter.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.Common.Links;
using RalreLin.Common.Services.LexApi;
using System.Collections.ObjectModel;

namespace RalreLin.UI.TaskPanes.Links
{
	public interface ILinksTaskPaneViewModel : ITaskPaneViewModelBase
	{
		/// <summary>
		/// Settable, unlike Links, so a selection made in the list can flow back into the view
		/// model.
		/// </summary>
		DocumentLink SelectedLink { get; set; }
		ObservableCollection<DocumentLink> Links { get; }

		RelayCommand MoveCursorToSelectionCommand { get; }

		RelayCommand AcknowledgeAllChangesCommand { get; }
		RelayCommand ShowMoreChangesCommand { get; }
		RelayCommand CollapseChangesCommand { get; }
		RelayCommand<Change> AcknowledgeChangeCommand { get; }

		RelayCommand CreateHyperlinkToDocumentCommand { get; }

		/// <summary>
		/// The three thesis commands share a Thesis parameter and differ by destination: document
		/// body, footnote, or a new document.
		/// </summary>
		RelayCommand<Thesis> InsertThesisIntoDocumentCommand { get; }
		RelayCommand<Thesis> InsertThesisIntoFootnoteCommand { get; }
		RelayCommand<Thesis> InsertThesisAsNewDocumentCommand { get; }

		RelayCommand InsertTextAsNewDocumentCommand { get; }

		RelayCommand InsertTextOfEditorialUnitIntoFootnoteCommand { get; }
		RelayCommand InsertTextOfEditorialUnitIntoDocumentCommand { get; }
		RelayCommand InsertTextOfEditorialUnitAsNewDocumentCommand { get; }

		/// <summary>
		/// The four signature commands cover each pairing of target (content or footnote) with
		/// variant (changes or postscript).
		/// </summary>
		RelayCommand InsertSignatureIntoContentWithChangesCommand { get; }
		RelayCommand InsertSignatureIntoContentWithPostscriptCommand { get; }
		RelayCommand InsertSignatureIntoFootnoteWithChangesCommand { get; }
		RelayCommand InsertSignatureIntoFootnoteWithPostscriptCommand { get; }

		RelayCommand InsertMetadataIntoContentCommand { get; }

		RelayCommand ShowDocumentInLexCommand { get; }

		RelayCommand GotoSelectedLinkCommand { get; }

		RelayCommand RemoveLinkCommand { get; }

		/// <summary>
		/// The two send commands differ only by file format, DOCX or PDF.
		/// </summary>
		RelayCommand SendDocxDocumentByEmailCommand { get; }
		RelayCommand SendPdfDocumentByEmailCommand { get; }

		void ReloadData();
		/// <summary>
		/// moveCursor is optional and defaults to true when omitted.
		/// </summary>
		void ChangeSelectedLink(DocumentLink link, bool moveCursor = true);

		/// <summary>
		/// These three commands let the view report context menu focus and click events to the view
		/// model.
		/// </summary>
		RelayCommand ContextMenuGotFocusCommand { get; }
		RelayCommand ContextMenuLostFocusCommand { get; }
		RelayCommand ContextMenuClickCommand { get; }
	}
}
