/*
 * Empty marker message whose type alone requests a ribbon refresh.
 */
namespace RalreLin.UI.Messages
{
    public class RefreshRibbonMessage
    {
    }
}
