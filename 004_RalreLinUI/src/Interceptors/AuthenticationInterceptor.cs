using Castle.DynamicProxy;
using RalreLin.UI.Utils;

namespace RalreLin.UI.Interceptors
{
    /// <summary>
    /// Invokes the intercepted method through the authenticated invoker.
    /// </summary>
    /// <remarks>
    /// This class is not decorated with attribute for AOP, because it's decorated as interceptor at runtime.
    /// </remarks>
    internal class AuthenticationInterceptor : IInterceptor
    {
        private readonly IAuthenticatedInvoker _authenticatedInvoker;

        public AuthenticationInterceptor(IAuthenticatedInvoker authenticatedInvoker)
        {
            _authenticatedInvoker = authenticatedInvoker;
        }

        /// <summary>
        /// Every intercepted call runs inside the authenticated invoker; no error callback is
        /// passed.
        /// </summary>
        public void Intercept(IInvocation invocation)
        {
            _authenticatedInvoker.Invoke(invocation.Proceed, null, 1);
        }
    }
}
