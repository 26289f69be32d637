/*
 * Single-method contract, with no arguments or result, for focusing the content.
 */
namespace RalreLin.UI.Utils
{
    public interface IUiHelpers
    {
        void FocusContent();
    }
}
