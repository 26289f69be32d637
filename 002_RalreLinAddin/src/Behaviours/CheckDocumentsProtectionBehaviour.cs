/*
 * Records, for each active Word window handle, whether the add-in last saw that window's document
 * as protected, and rechecks on every selection change. When a document becomes protected, the
 * links task pane is hidden and DocumentProtectedMessage is broadcast. When it stops being
 * protected, invalid links are removed and RefreshRibbonMessage is sent. The _isProtected
 * dictionary makes each change of state act once per window instead of on every selection change.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.Word;
using RalreLin.Word.Logic;
using NetOffice.WordApi;

namespace RalreLin.Addin.Behaviours
{
    internal class CheckDocumentsProtectionBehaviour : Behaviour
    {
        private readonly IApplication _application;
        private readonly IRalreLinWindow _ralreLinWindow;
        private readonly ILinksRemovalLogic _linksRemovalLogic;
        private readonly IRalreLinDocument _ralreLinDocument;
        private readonly ITaskPanesManager _taskPanes;

        /// <summary>
        /// Read anew on each use, so each lookup and store uses whichever window is active at that
        /// moment.
        /// </summary>
        private int CurrentDocumentHwnd => _ralreLinWindow.ActiveWindowHandle.ToInt32();

        /// <summary>
        /// Window handle to the last-seen protection state; entries are added on the first
        /// selection change in a window and are not removed here.
        /// </summary>
        private readonly Dictionary<int, bool> _isProtected = new Dictionary<int, bool>();

        public CheckDocumentsProtectionBehaviour(IApplication application,
            IRalreLinDocument ralreLinDocument, IRalreLinWindow ralreLinWindow,
            ILinksRemovalLogic linksRemovalLogic,
            ITaskPanesManager taskPanes)
        {
            _application = application;
            _ralreLinDocument = ralreLinDocument;
            _ralreLinWindow = ralreLinWindow;
            _linksRemovalLogic = linksRemovalLogic;
            _taskPanes = taskPanes;
        }

        public override Priority Priority => Priority.Low;

        public override void Execute()
        {
            _application.Word.WindowSelectionChangeEvent += sel =>
            {
                // Seeding false before branching means the indexer reads in
                // IsCurrentDocumentProtected always find a key. A window whose document is already
                // protected when first seen therefore takes the "newly protected" path.
                if (!_isProtected.ContainsKey(CurrentDocumentHwnd))
                {
                   _isProtected.Add(CurrentDocumentHwnd, false); 
                }

                if (_ralreLinDocument.IsProtected)
                {
                    DisableRibbon();
                }
                else
                {
                    ActiveRibbon();
                }
            };
        }

        private void DisableRibbon()
        {
            // Repeats the caller's check, so the method does nothing when it is reached for an
            // unprotected document.
            if (!_ralreLinDocument.IsProtected) return;
         
            // Already recorded as protected: only true is stored again, so the pane is not hidden
            // again and the message is not resent on later selection changes.
            if (IsCurrentDocumentProtected())
            {
                SetCurrentDocumentProtected(true);
            }
            else
            {
                _taskPanes.HideAll<LinksTaskPaneViewModel>(_ralreLinDocument.CurrentDocument.Document.ActiveWindow);
                Messenger.Default.Send(new DocumentProtectedMessage());
                SetCurrentDocumentProtected(true);
            }
        }

        private void ActiveRibbon()
        {
            if (_ralreLinDocument.IsProtected) return;
            
            // Only a recorded change from protected to unprotected triggers the cleanup; a window
            // never seen as protected does nothing.
            if (IsCurrentDocumentProtected())
            {
                _linksRemovalLogic.RemoveInvalidLinks();
                Messenger.Default.Send(new RefreshRibbonMessage());
                SetCurrentDocumentProtected(false);
            }
        }

        private bool IsCurrentDocumentProtected()
        {
            return _isProtected[CurrentDocumentHwnd];
        }
        
        private void SetCurrentDocumentProtected(bool value)
        {
             _isProtected[CurrentDocumentHwnd] = value;
        }
    }
}
