using System.Windows.Controls;

namespace RalreLin.UI.Controls
{
    /// <summary>
    /// The search box at the top of the list windows; the views bind its Text to the filter and
    /// its key bindings to the list commands.
    /// </summary>
    public class SearchTextBox : TextBox
    {
    }
}
