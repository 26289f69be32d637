/*
 * Before a content control is deleted, reads its tag and, for autonumbering controls only, has the
 * autonumbering logic refresh the numbering, passing in the control that is about to go.
 */
using RalreLin.Common.Logging;
using RalreLin.Word;
using RalreLin.Word.Enums;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    class RefreshAutonumberingAfterControlDeletedBehaviour : Behaviour
    {
        private readonly Word.IRalreLinDocument _document;
        private readonly Word.Logic.IAutonumberingLogic _autonumberingLogic;

        public override Priority Priority => Priority.Normal;

        public RefreshAutonumberingAfterControlDeletedBehaviour(Word.IRalreLinDocument document, IAutonumberingLogic autonumberingLogic)
        {
            _document = document;
            _autonumberingLogic = autonumberingLogic;
        }

        public override void Execute()
        {
            _document.ContentControlBeforeDelete += new BehaviourEventHandler<Document, ContentControl>((document, control) =>
            {
                // Controls with no parsable tag, or with any other type, are ignored, so only
                // autonumbering deletions trigger a refresh.
                if (!TagData.TryParse(control.Tag, out var tagData) || tagData.Type != ContentControlType.Autonumbering)
                {
                    return;
                }

                LogExecution("ContentControlBeforeDelete");
                _autonumberingLogic.RefreshAutonumberingAfterControlsDeleted(control);
            }, Logger, _document, false).Handler;
        }
    }
}
