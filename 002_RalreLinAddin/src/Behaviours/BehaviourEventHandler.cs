/*
 * Wraps a caller's delegate so that every call goes through TryExecute in the base class, which
 * skips it for an unsupported document unless the caller opted in, and which logs and handles any
 * exception instead of letting it reach the event source. Each class matches one delegate shape:
 * no arguments, one, two or three arguments, or a one-argument function. Callers subscribe the
 * wrapped delegate, read from the public Handler field, to document and window events.
 */
using log4net;
using RalreLin.Word;
using System;

namespace RalreLin.Addin.Behaviours
{
    internal class BehaviourEventHandler : BehaviourEventHandlerBase
    {
        public Action Handler;

        public BehaviourEventHandler(Action handler, ILog logger, IRalreLinDocument document, bool executeOnUnsupportedDoc = false)
        {
            // The lambda captures handler, logger, document and the flag, so document.Supported is
            // read again on every invocation rather than once at construction.
            Handler = () => TryExecute(handler, logger, document, executeOnUnsupportedDoc);
        }
    }

    internal class BehaviourEventHandler<T> : BehaviourEventHandlerBase
    {
        public Action<T> Handler;

        public BehaviourEventHandler(Action<T> handler, ILog logger, IRalreLinDocument document, bool executeOnUnsupportedDoc = false)
        {
            Handler = t => TryExecute(() => handler(t), logger, document, executeOnUnsupportedDoc);
        }
    }

    internal class BehaviourEventHandler<T1, T2> : BehaviourEventHandlerBase
    {
        public Action<T1, T2> Handler;

        public BehaviourEventHandler(Action<T1, T2> handler, ILog logger, IRalreLinDocument document, bool executeOnUnsupportedDoc = false)
        {
            Handler = (t1, t2) => TryExecute(() => handler(t1, t2), logger, document, executeOnUnsupportedDoc);
        }
    }

    internal class BehaviourEventHandler<T1, T2, T3> : BehaviourEventHandlerBase
    {
        public Action<T1, T2, T3> Handler;

        public BehaviourEventHandler(Action<T1, T2, T3> handler, ILog logger, IRalreLinDocument document, bool executeOnUnsupportedDoc = false)
        {
            Handler = (t1, t2, t3) => TryExecute(() => handler(t1, t2, t3), logger, document, executeOnUnsupportedDoc);
        }
    }

    internal class BehaviourEventHandlerForFunction<TI, TO> : BehaviourEventHandlerBase
    {
        public Func<TI, TO> Handler;

        public BehaviourEventHandlerForFunction(Func<TI, TO> handler, ILog logger, IRalreLinDocument document, bool executeOnUnsupportedDoc = false)
        {
            // Goes through the generic TryExecute<TO>, so a skipped call or a thrown exception
            // gives the caller default(TO), for example null for a reference type or false for
            // bool.
            Handler = t => TryExecute(() => handler(t), logger, document, executeOnUnsupportedDoc);
        }
    }
}
