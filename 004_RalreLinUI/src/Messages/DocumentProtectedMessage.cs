/*
 * Messenger payload carrying a single settable flag for the document's protection state.
 */
namespace RalreLin.UI.Messages
{
    public class DocumentProtectedMessage
    {
        public bool IsProtected { get; set; }
    }
}
