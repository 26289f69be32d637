/*
 * Runs every registered IRuntimeCheck in the order the container supplies them and concatenates
 * their errors; the result is empty when no check finds anything.
 */
using System.Collections.Generic;

namespace RalreLin.Addin.RuntimeChecks
{
    class RuntimeChecks
    {
        private readonly IEnumerable<IRuntimeCheck> _runtimeChecks;

        public RuntimeChecks(IEnumerable<IRuntimeCheck> runtimeChecks)
        {
            _runtimeChecks = runtimeChecks;
        }

        public List<RuntimeError> CheckForErrors()
        {
            var result = new List<RuntimeError>();

            foreach (var check in _runtimeChecks)
            {
                result.AddRange(check.Check());
            }

            return result;
        }
    }
}
