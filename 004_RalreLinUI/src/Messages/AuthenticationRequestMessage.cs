/*
 * Authentication prompt message with mutable state: an attempt counter and a canceled flag, each
 * changed only through its own method.
 */
namespace RalreLin.UI.Messages
{
    public class AuthenticationRequestMessage
    {
        public bool Canceled { get; private set; }
        public int Attempts { get; private set; }

        public void Attempt()
        {
            Attempts++;
        }

        public void Cancel()
        {
            Canceled = true;
        }
    }
}
