/*
 * Lets the user drag the containing window by pressing the left button on the attached element. A
 * press records the grab point and the focused element, clears focus and captures the mouse. Moves
 * shift the window while capture lasts. Release drops capture and gives focus back to the saved
 * element.
 */
using System.Windows;
using System.Windows.Input;

namespace RalreLin.UI.Behaviors
{
    internal class DragParentWindowBehavior : Microsoft.Xaml.Behaviors.Behavior<UIElement>
    {
        private Point _mouseStartPosition;
        private IInputElement _focusedElement;
        private Window _parentWindow;

        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {
                // Looked up at each press, as the element may not be in a window yet when the
                // behavior is attached.
                _parentWindow = Window.GetWindow(AssociatedObject);

                if (_parentWindow == null)
                {
                    return;
                }

                _mouseStartPosition = e.GetPosition(_parentWindow);
                _focusedElement = FocusManager.GetFocusedElement(_parentWindow);
                Keyboard.ClearFocus();

                AssociatedObject.CaptureMouse();
            };

            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                AssociatedObject.ReleaseMouseCapture();
                Keyboard.Focus(_focusedElement);
            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                // GetPosition(null) is relative to the window's root, so this is how far the
                // pointer has strayed from its grab point. Adding it to Left and Top brings the
                // window back under the pointer. For example, a grab at (40, 10) and a move to
                // (55, 12) shift the window by (15, 2).
                var positionOffset = e.GetPosition(null) - _mouseStartPosition;

                // Moves without capture, such as hovering, are ignored; capture is only taken
                // after a press found a window, so _parentWindow is set here.
                if (!AssociatedObject.IsMouseCaptured)
                {
                    return;
                }

                _parentWindow.Left += positionOffset.X;
                _parentWindow.Top += positionOffset.Y;
            };
        }
    }
}
