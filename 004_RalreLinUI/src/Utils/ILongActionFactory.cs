/*
 * Contract for creating a LongAction; delay defaults to 1500, and message and progress reporter
 * default to null.
 */
using RalreLin.Word.Logic;

namespace RalreLin.UI.Utils
{
    public interface ILongActionFactory
    {
        LongAction Create(int delay = 1500, string message = null, IProgressReporter progressReporter = null);
    }
}
