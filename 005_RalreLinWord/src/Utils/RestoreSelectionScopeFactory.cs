/*
 * Builds a new RestoreSelectionScope over the held application on each Create call, so the
 * selection is recorded at the moment Create runs.
 */
using RalreLin.Word;
using RalreLin.Word.Utils;

namespace RalreLin.Word.Utils
{
    public class RestoreSelectionScopeFactory : IRestoreSelectionScopeFactory
    {
        private readonly IApplication _application;

        public RestoreSelectionScopeFactory(IApplication application)
        {
            _application = application;
        }

        public RestoreSelectionScope Create()
        {
            return new RestoreSelectionScope(_application);
        }
    }
}
