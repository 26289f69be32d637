/*
 * Before every save, writes the links into the document XML through the links logic. Unlike the
 * invalid-link cleanup, it does not first check whether links are loaded or whether the document
 * has unsaved changes.
 */
using RalreLin.Word;
using RalreLin.Word.Logic;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    using Common.Logging;
    using Word.Logic.Links;

    class SaveLinksToCustomXmlOnDocumentSaveBehaviour : Behaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly ILinksLogic _linksLogic;

        public override Priority Priority => Priority.Normal;

        public SaveLinksToCustomXmlOnDocumentSaveBehaviour(IRalreLinDocument document, ILinksLogic linksLogic)
        {
            _document = document;
            _linksLogic = linksLogic;
        }

        public override void Execute()
        {
            _document.DocumentBeforeSave += new BehaviourEventHandler<Document>(doc =>
            {
                LogExecution("DocumentBeforeSave");

                _linksLogic.SaveLinksToDocumentXml();
            }, Logger, _document, false).Handler;
        }
    }
}
