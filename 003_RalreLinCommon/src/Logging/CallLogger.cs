/*
 * Castle DynamicProxy interceptor that writes each intercepted method's name at Debug level to the
 * target type's logger, skipping accessors. It then lets the call continue.
 */
using System.Diagnostics;
using System.Linq;
using Castle.DynamicProxy;
using log4net;

namespace RalreLin.Common.Logging
{
    [DebuggerStepThrough]
    public class CallLogger : IInterceptor
    {
        private static string[] _prefixes = new [] {"add_", "remove_", "get_", "set_"};

        public void Intercept(IInvocation invocation)
        {
            ILog log = Logger.GetLoggerInstance(invocation.TargetType);
            string method = invocation.Method.Name;
            
            // The prefixes are tested with Contains, not StartsWith. Any method name containing
            // "get_", "set_", "add_" or "remove_" anywhere is skipped.
            bool logMethod = _prefixes.All(p => !method.Contains(p));

            if (logMethod)
            {
                log.Debug(method + ".");
            }

            // The call always proceeds, whether or not it was logged.
            invocation.Proceed();
        }
    }
}
