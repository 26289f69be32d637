/*
 * Refreshes attachment paths each time a document is about to be saved. Execute subscribes a
 * handler to DocumentBeforeSave that logs the event and calls UpdateAttachmentsPaths. The priority
 * is Highest, which is 0, the lowest value in Priority.
 */
using RalreLin.Word;
using RalreLin.Word.Logic;

namespace RalreLin.Addin.Behaviours
{
	/// <summary>
	/// Updates attachment paths before save
	/// </summary>
	internal class UpdateAttachmentsPathBeforeSaveBehaviour : Behaviour
	{
		private readonly IRalreLinDocument _document;
		private readonly IAttachmentsLogic _attachmentsLogic;

		public UpdateAttachmentsPathBeforeSaveBehaviour(
			IRalreLinDocument document,
			IAttachmentsLogic attachmentsLogic)
		{
			_document = document;
			_attachmentsLogic = attachmentsLogic;
		}

		public override Priority Priority
		{
			get
			{
				return Priority.Highest;
			}
		}

		public override void Execute()
		{
			_document.DocumentBeforeSave += new BehaviourEventHandler<NetOffice.WordApi.Document>(document =>
			{
				LogExecution("DocumentBeforeSave");

				_attachmentsLogic.UpdateAttachmentsPaths();
			}, Logger, _document).Handler;
		}
	}
}
