/*
 * Selects and shows a link in the links task pane when a content control tagged with type Links is
 * entered. All of this runs inside a SuspendedEventsScope. A control whose link part type is
 * EditorialUnit is a target, matched by the link's own control tag. Any other link control is
 * matched by the tag of the link's signature control. Both cases search Links first and then
 * IncorrectLinks. A matched target, or a valid signature match, is selected and the pane is shown.
 * A signature control that matches no link is deleted.
 */
using RalreLin.Common.Extensions;
using RalreLin.UI;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.Word;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Keys;
using RalreLin.Word.Utils;
using System.Linq;

namespace RalreLin.Addin.Behaviours
{
	/// <summary>
	/// Bahaviour to show links taks pane on link content control entering
	/// </summary>
	internal class ShowLinksTaskPaneOnLinkContentControlEnterBehaviour : Behaviour
	{
		private readonly IRalreLinDocument _document;
		private readonly ITaskPanesManager _taskPanes;

		public ShowLinksTaskPaneOnLinkContentControlEnterBehaviour(
			IRalreLinDocument document,
			ITaskPanesManager taskPanes)
		{
			_document = document;
			_taskPanes = taskPanes;
		}

		public override Priority Priority
		{
			get
			{
				return Priority.Normal;
			}
		}

		public override void Execute()
		{
			_document.ContentControlEntered += new BehaviourEventHandler<NetOffice.WordApi.Document, NetOffice.WordApi.ContentControl>(
				(doc, control) =>
				{
					using (new SuspendedEventsScope(_document))
					{
						// Controls without a parseable tag, or whose tag type is not Links, are
						// ignored.
						if (!TagData.TryParse(control.Tag, out TagData tag) || tag.Type != ContentControlType.Links)
						{
							return;
						}

						LogExecution("ContentControlEntered");

						var isTarget = tag[TagDataKeys.LinkPartType] == LinkPartType.EditorialUnit.GetDescription();
						var vm = _taskPanes.GetViewModel<LinksTaskPaneViewModel>();
						if (isTarget)
						{
							var link = vm.Links.FirstOrDefault(l => l.ContentControl.Tag.Equals(control.Tag)) ??
									   vm.IncorrectLinks.FirstOrDefault(l => l.ContentControl.Tag.Equals(control.Tag));
							vm.ChangeSelectedLink(link);

							_taskPanes.Show<LinksTaskPaneViewModel>();
						}
						else
						{
							var link = vm.Links.FirstOrDefault(l => l.Signature.ContentControl.Tag.Equals(control.Tag)) ??
									   vm.IncorrectLinks.FirstOrDefault(l => l.Signature.ContentControl.Tag.Equals(control.Tag));

							// A link that is found but whose type is not Valid is neither selected
							// nor shown, and its control is kept.
							if (link != null)
							{
								if (link.Type == Common.Links.DocumentLinkType.Valid)
								{
									vm.ChangeSelectedLink(link);

									_taskPanes.Show<LinksTaskPaneViewModel>();
								}
							}
							else
							{
                                // The control matches no link in either list, so it is removed
                                // with SafeDelete, and then UndoClear is called on the document.
                                control.SafeDelete();
								_document.UndoClear();
							}
						}
					}
				},
				Logger, _document).Handler;
		}
	}
}
