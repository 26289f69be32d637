/*
 * Read-only contract the about view binds to: display texts, some paired with the link target
 * behind them, such as the help-desk e-mail and webpage.
 */
namespace RalreLin.UI.About
{
    public interface IAboutViewModel : IViewModelBase
    {
        string ApplicationName { get; }
        string Build { get; }
        string Copyright { get; }
        string HelpDeskEmail { get; }
        string HelpDeskEmailUrl { get; }
        string HelpDeskWebpage { get; }
        string HelpDeskWebpageUrl { get; }
        string ApplicationWebpage { get; }
        string PhoneNumber { get; }
        string ApplicationWebpageUrl { get; }
    }
}
