using System.Reflection;
using Castle.DynamicProxy;
using RalreLin.Common.Services;

namespace RalreLin.Common.Statistics
{
    /// <summary>
    /// Records the action named by the [Statistics] attribute of the called method, on the
    /// target class or on the proxied method, before the call runs. Calls of methods without the
    /// attribute pass through.
    /// </summary>
    public class StatisticsInterceptor : IInterceptor
    {
        private readonly IStatisticsService _statisticsService;

        public StatisticsInterceptor(IStatisticsService statisticsService)
        {
            _statisticsService = statisticsService;
        }

        public void Intercept(IInvocation invocation)
        {
            var attribute = (invocation.MethodInvocationTarget ?? invocation.Method).GetCustomAttribute<StatisticsAttribute>()
                            ?? invocation.Method.GetCustomAttribute<StatisticsAttribute>();

            if (attribute != null)
            {
                _statisticsService.ActionMade(attribute);
            }

            invocation.Proceed();
        }
    }
}
