/*
 * Base class for add-in behaviours: each one declares a Priority and an Execute that wires its
 * handlers, and gets a log4net logger named for its concrete type.
 */
namespace RalreLin.Addin.Behaviours
{
    abstract class Behaviour
    {
        protected readonly log4net.ILog Logger;

        public abstract Priority Priority { get; }

        public abstract void Execute();

        protected Behaviour()
        {
            Logger = Common.Logging.Logger.GetLoggerInstance(GetType());
        }

        protected void LogExecution(string eventName = null)
        {
            Logger.Debug(eventName);
        }
    }
}
