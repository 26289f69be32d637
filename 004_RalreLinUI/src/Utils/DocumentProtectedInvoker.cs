/*
 * Sends a DocumentProtectedMessage on the default messenger so receivers can mark the document
 * protected. It then runs the error action if the document is protected and the main action
 * otherwise; with no error action, a protected document runs nothing.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;

namespace RalreLin.UI.Utils
{
    public class DocumentProtectedInvoker : IDocumentProtectedInvoker
    {
        public void Invoke(
            Action action, 
            Action errorAction = null)
        {
            CheckForDocumentIsProtected(action, errorAction);
        }

        private void CheckForDocumentIsProtected(Action action, Action errorAction)
        {
            var message = new DocumentProtectedMessage();
            Messenger.Default.Send(message);
            if (message.IsProtected) errorAction?.Invoke();
            else action.Invoke();
        }
    }
}
