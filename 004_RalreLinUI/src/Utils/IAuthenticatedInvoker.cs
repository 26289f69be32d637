/*
 * Contract for running an action with an optional error callback and a retry count that defaults
 * to three.
 */
using System;

namespace RalreLin.UI.Utils
{
    public interface IAuthenticatedInvoker
    {
        void Invoke(Action action, Action errorAction = null, int retryCount = 3);
    }
}
