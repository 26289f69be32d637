using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace RalreLin.UI
{
    /// <summary>
    /// Message box in front of Word: it is owned by a hidden window that Word's main window owns,
    /// so it cannot fall behind Word.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, Properties.Resources.Name, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var owner = new Window
            {
                Width = 0,
                Height = 0,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true
            };
            new WindowInteropHelper(owner).Owner = Process.GetCurrentProcess().MainWindowHandle;

            try
            {
                owner.Show();
                return System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon);
            }
            finally
            {
                owner.Close();
            }
        }
    }
}
