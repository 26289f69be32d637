/*
 * Castle DynamicProxy interceptor that times calls to methods marked with LogTimeAttribute. It
 * logs the elapsed milliseconds at Debug level to the target type's logger.
 */
using System.Diagnostics;
using Castle.Core.Internal;
using Castle.DynamicProxy;
using log4net;

namespace RalreLin.Common.Logging
{
    /// <summary>
    /// Logger do sprawdzania czasu pracy funkcji. Należy to flagnąć atrybutem [LogTime]
    /// </summary>
    [DebuggerStepThrough]
    public class TimeLogger : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            // MethodInvocationTarget is the method on the target class, so the attribute must be
            // on the implementation, not only on an interface declaration.
            var attribute = invocation.MethodInvocationTarget.GetAttribute<LogTimeAttribute>();
            Stopwatch stopWatch = null;

            if (attribute != null)
            {
                stopWatch = Stopwatch.StartNew();
            }

            // If the call throws, the code after Proceed does not run and no time is logged.
            invocation.Proceed();

            if (stopWatch != null)
            {
                stopWatch.Stop();
                ILog log = Logger.GetLoggerInstance(invocation.TargetType);
                log.Debug(invocation.Method.Name + " took " + stopWatch.ElapsedMilliseconds + " ms.");
            }
        }
    }
}
