/*
 * Restores saved links each time a document opens, unless the document is protected. Execute
 * subscribes a handler to DocumentOpened, and the handler calls RestoreSavedLinks. That method
 * runs the links logic inside a SuspendedEventsScope and then writes back the document's Saved
 * flag. If restoring throws InvalidOperationException, an error message box is shown and the
 * exception is not rethrown.
 */
using RalreLin.Addin.Properties;
using RalreLin.Common.Extensions;
using RalreLin.UI;
using RalreLin.Word;
using RalreLin.Word.Extensions;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using System;
using System.Windows;
using Res = RalreLin.UI.Properties.Resources;

namespace RalreLin.Addin.Behaviours
{
	/// <summary>
	/// Behaviour for displaying links on document open
	/// </summary>
	internal class ShowLinksOnDocumentOpenBehaviour : Behaviour
	{
		private readonly IRalreLinDocument _document;
		private readonly ILinksLogic _linksLogic;
		private readonly ILinksStyleLogic _linksStyleLogic;

		public override Priority Priority
		{
			get
			{
				return Priority.Normal;
			}
		}

		public ShowLinksOnDocumentOpenBehaviour(
			IRalreLinDocument document,
			ILinksLogic linksLogic,
			ILinksStyleLogic linksStyleLogic)
		{
			_document = document;
			_linksLogic = linksLogic;
			_linksStyleLogic = linksStyleLogic;
		}

		public override void Execute()
		{
			_document.DocumentOpened += new BehaviourEventHandler<NetOffice.WordApi.Document>(
				doc =>
				{
					LogExecution("DocumentOpened");

					// Protected documents are skipped: no restore runs and no message is shown.
					if (_document.IsProtected) return;

					RestoreSavedLinks();
				},
				Logger, _document).Handler;
		}

		private void RestoreSavedLinks()
		{
			try
			{
				// Saved is read before the restore and written back afterwards, so the edits made
				// by restoring leave the saved state as it was. An exception skips the write-back.
				var saved = _document.CurrentDocument.Document.Saved;
				using (new SuspendedEventsScope(_document))
				{
					_linksLogic.RestoreSavedLinks();
				}
				_document.CurrentDocument.Document.Saved = saved;

			}
			catch (InvalidOperationException)
			{
				UI.MessageBox.Show(Resources.RestoreLinksAndCheckForChangesOnDocumentOpenBehaviour_CantRestoreLinks, Res.Name, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
