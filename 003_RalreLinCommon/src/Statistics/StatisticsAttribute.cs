using System;

namespace RalreLin.Common.Statistics
{
    /// <summary>
    /// Marks a method whose calls StatisticsInterceptor records as an action of Category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class StatisticsAttribute : Attribute
    {
        public string Category { get; }
        public string Action { get; }

        public StatisticsAttribute(string category, string action)
        {
            Category = category;
            Action = action;
        }
    }
}
