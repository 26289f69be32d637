/*
 * Contract for running an action with an optional error callback that defaults to null.
 */
using System;

namespace RalreLin.UI.Utils
{
    public interface IDocumentProtectedInvoker
    {
        void Invoke(Action action, Action errorAction = null);
    }
}
