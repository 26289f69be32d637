using RalreLin.UI.Properties;
using RalreLin.Word.Logic;

namespace RalreLin.UI.Utils
{
    public class LongActionFactory : ILongActionFactory
    {
        /// <summary>
        /// Without a message the dialog shows the general wait text.
        /// </summary>
        public LongAction Create(int delay = 1500, string message = null, IProgressReporter progressReporter = null)
        {
            return new LongAction(delay, message ?? Resources.WaitView_Wait, progressReporter);
        }
    }
}
