using RalreLin.Common.Statistics;

namespace RalreLin.Common.Services
{
    /// <summary>
    /// Usage statistics: which screens are shown and which actions are taken.
    /// </summary>
    public interface IStatisticsService
    {
        void PageView(string pageName);

        void ActionMade(string category, string action);

        void ActionMade(StatisticsAttribute attribute);
    }
}
