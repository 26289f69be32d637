/*
 * Holds one check result: codes below 1000 are critical and stop start-up, while 1000 and above
 * are warnings.
 */
namespace RalreLin.Addin.RuntimeChecks
{
    class RuntimeError
    {
        public bool Critical => (int)Code < 1000;

        public RuntimeErrorCode Code { get; private set; }
        public string Description { get; private set; }

        public RuntimeError(RuntimeErrorCode code, string description)
        {
            Code = code;
            Description = description;
        }
    }
}
