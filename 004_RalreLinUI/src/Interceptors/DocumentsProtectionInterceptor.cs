using System.Linq;
using Castle.DynamicProxy;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Messages;
using RalreLin.UI.Utils;
using NetOffice.OfficeApi;

namespace RalreLin.UI.Interceptors
{
    public class DocumentsProtectionInterceptor : IInterceptor
    {
        private readonly IDocumentProtectedInvoker _documentProtectedInvoker;

        public DocumentsProtectionInterceptor(IDocumentProtectedInvoker documentProtectedInvoker)
        {
            _documentProtectedInvoker = documentProtectedInvoker;
        }

        /// <summary>
        /// Prevents from clicking if the sender document is protected.
        /// </summary>
        /// <remarks>
        /// This class is not decorated with attribute for AOP, because it's decorated as interceptor at runtime.
        /// </remarks>
        public void Intercept(IInvocation invocation)
        {
            // The first argument is taken as the ribbon control. A hidden context proceeds
            // directly, while no sender or a visible context goes through the protected invoker.
            var sender = invocation.Arguments.FirstOrDefault();
            if (sender != null)
            {
                // Context is read dynamically, so Visible is bound at runtime; a sender that is
                // not an IRibbonControl throws InvalidCastException.
                if (!((dynamic)((IRibbonControl)sender).Context).Visible)
                {
                    invocation.Proceed();
                    return;                 
                }
            }

            _documentProtectedInvoker.Invoke(invocation.Proceed);
        }
    }
}
