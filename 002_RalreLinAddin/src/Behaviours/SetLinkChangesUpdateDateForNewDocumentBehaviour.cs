/*
 * Stamps each newly created document with a link-changes update date of DateTime.Now, in local
 * time, through the date logic. The handler is a bare lambda, so it has no BehaviourEventHandler
 * wrapping and no execution log.
 */
using RalreLin.Word;
using RalreLin.Word.Logic;
using NetOffice.WordApi;
using System;

namespace RalreLin.Addin.Behaviours
{
    class SetLinkChangesUpdateDateForNewDocumentBehaviour : Behaviour
    {
        private readonly IRalreLinDocument _document;
        private readonly IDateLogic _dateLogic;

        public override Priority Priority => Priority.Normal;

        public SetLinkChangesUpdateDateForNewDocumentBehaviour(IRalreLinDocument document, IDateLogic dateLogic)
        {
            _document = document;
            _dateLogic = dateLogic;
        }

        public override void Execute()
        {
            _document.DocumentCreated += (Document doc) => _dateLogic.SetLinkChangesUpdateDate(DateTime.Now);
        }
    }
}
