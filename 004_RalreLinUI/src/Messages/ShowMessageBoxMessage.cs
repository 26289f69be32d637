/*
 * Messenger payload for a message box, holding text, title, buttons, icon and a settable Result.
 */
using System.Windows;
using RalreLin.UI.Properties;

namespace RalreLin.UI.Messages
{
    public class ShowMessageBoxMessage
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public MessageBoxButton Buttons { get; set; }
        public MessageBoxImage Icon { get; set; }
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// The defaults give an informational OK box titled with the Name resource and empty text.
        /// Senders set only what differs, as the editorial units view model does with Message and
        /// Icon.
        /// </summary>
        public ShowMessageBoxMessage()
        {
            Icon = MessageBoxImage.Asterisk;
            Buttons = MessageBoxButton.OK;
            Title = Resources.Name;
            Message = string.Empty;
        }

        public void MakeErrorMessage(string message)
        {
            Message = message;
            Icon = MessageBoxImage.Error;
        }

        /// <summary>
        /// Switches the buttons to Yes/No and leaves Title as it was set.
        /// </summary>
        public void MakeQuestionMessage(string message)
        {
            Message = message;
            Icon = MessageBoxImage.Question;
            Buttons = MessageBoxButton.YesNo;
        }
    }
}
