/*
 * On each content-control entry, parses the control's tag and acts only for autonumbering
 * controls: it selects the control's range, collapses the selection to its end and moves one
 * character on. Exceptions are caught and logged inside the handler, and the BehaviourEventHandler
 * wrapper limits it to supported documents.
 */
using RalreLin.Word;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Utils;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;

namespace RalreLin.Addin.Behaviours
{
    /// <summary>
    /// When entering an autonumbering content control, the cursor is moved just past it so it
    /// cannot be edited.
    /// </summary>
    internal class LeaveContentControlOnEnterBehaviour : Behaviour
    {
        private readonly IApplication _application;
        private readonly IRalreLinDocument _document;

        public LeaveContentControlOnEnterBehaviour(IApplication application, IRalreLinDocument document)
        {
            _document = document;
            _application = application;
        }

        public override Priority Priority => Priority.High;

        public override void Execute()
        {
            _document.ContentControlEntered += new BehaviourEventHandler<Document, ContentControl>(
                (doc, control) =>
                {
                    try
                    {
                        // A tag that fails to parse, or a control of any other type, returns
                        // without touching the selection.
                        if (!TagData.TryParse(control.Tag, out var tag) ||
                            tag.Type != ContentControlType.Autonumbering) return;

                        // The using disposes the Selection wrapper once the move is done.
                        using (var selection = _application.Selection)
                        {
                            // If the selection is already outside every content control, nothing
                            // is moved.
                            if (selection.InContentControl())
                            {
                                control.Range.Select();
                                selection.Collapse(WdCollapseDirection.wdCollapseEnd);
                                // The collapse leaves the cursor at the control's end, and the
                                // one-character move then carries it past the control.
                                selection.Move(WdUnits.wdCharacter, 1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged here and not rethrown, so ExceptionHandler in
                        // TryExecute never sees them.
                        Logger.Error(ex.Message, ex);
                    }
                }, Logger, _document).Handler;
        }
    }
}
