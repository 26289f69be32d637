using RalreLin.Common.Statistics;
using log4net;

namespace RalreLin.Common.Services
{
    /// <summary>
    /// Writes page views and actions to the add-in's log, under the logger named "Statistics".
    /// No statistics leave the computer.
    /// </summary>
    public class StatisticsService : IStatisticsService
    {
        private static readonly ILog Log = Logging.Logger.GetLoggerInstance("Statistics");

        public void PageView(string pageName)
        {
            Log.InfoFormat("Page view: {0}", pageName);
        }

        public void ActionMade(string category, string action)
        {
            Log.InfoFormat("Action: {0} / {1}", category, action);
        }

        public void ActionMade(StatisticsAttribute attribute)
        {
            ActionMade(attribute.Category, attribute.Action);
        }
    }
}
