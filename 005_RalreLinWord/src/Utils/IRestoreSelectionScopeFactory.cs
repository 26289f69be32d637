/*
 * Creates RestoreSelectionScope instances, so callers obtain one without constructing it
 * themselves.
 */
namespace RalreLin.Word.Utils
{
    public interface IRestoreSelectionScopeFactory
    {
        RestoreSelectionScope Create();
    }
}
