/*
 * Makes a button close the window that contains it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalreLin.UI.Behaviors
{
    internal class CloseParentWindowBehavior : Microsoft.Xaml.Behaviors.Behavior<Button>
    {
        protected override void OnAttached()
        {
            // The window is looked up once, at attach time; if the button is not in a window yet,
            // no click handler is added.
            Window parent = Window.GetWindow(AssociatedObject);

            if (parent == null)
            {
                return;
            }

            AssociatedObject.Click += (sender, e) =>
            {
                parent.Close();
            };
        }
    }
}
