/*
 * Castle DynamicProxy interceptor that runs after each intercepted call. It clears the document's
 * undo history when the target class is marked UndoClear and the method is not marked EnableUndo.
 */
using Castle.Core.Internal;
using Castle.DynamicProxy;
using System;
using System.Diagnostics;

namespace RalreLin.Word.Interceptors
{
    [AttributeUsage(AttributeTargets.Method)]
    internal class EnableUndoAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal class UndoClearAttribute : Attribute
    {
    }

    [DebuggerStepThrough]
    public class UndoClearInterceptor : IInterceptor
    {
        private readonly IRalreLinDocument _document;

        public UndoClearInterceptor(IRalreLinDocument document)
        {
            _document = document;
        }

        public void Intercept(IInvocation invocation)
        {
            try
            {
                // The check runs in finally, so undo history is cleared even when the call throws.
                invocation.Proceed();
            }
            finally
            {
                var clearAttribute = invocation.TargetType.GetAttribute<UndoClearAttribute>();
                // The attribute is read from the implementing method on the target, not from the
                // interface method.
                var enableUndoAttribute = invocation.MethodInvocationTarget.GetAttribute<EnableUndoAttribute>();

                if (clearAttribute != null && enableUndoAttribute == null)
                {
                    _document.UndoClear();
                }
            }
        }
    }
}
