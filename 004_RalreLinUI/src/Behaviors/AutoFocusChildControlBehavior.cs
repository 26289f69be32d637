/*
 * When the attached element has loaded, moves keyboard focus to the first descendant text box or
 * password box whose content is empty or whitespace.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalreLin.UI.Extensions;

namespace RalreLin.UI.Behaviors
{
    internal class AutoFocusChildControlBehavior : Microsoft.Xaml.Behaviors.Behavior<FrameworkElement>
    {
        /// <summary>
        /// Keyed by exact runtime type, so subclasses of TextBox or PasswordBox are skipped; each
        /// value tells whether a control of that type counts as empty.
        /// </summary>
        readonly Dictionary<System.Type, System.Func<object, bool>> _focusableElementsLookup = new Dictionary<System.Type, System.Func<object, bool>>
        {
            { typeof(TextBox), (o)=> string.IsNullOrWhiteSpace(((TextBox)o).Text) },
            { typeof(PasswordBox), (o)=> string.IsNullOrWhiteSpace(((PasswordBox)o).Password) },
        };

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += (o, e) => FocusOnFirstEmptyControl();
        }

        void FocusOnFirstEmptyControl()
        {
            // The order FindVisualChildren yields decides which empty control gets focus; if none
            // is empty, focus is left as it was.
            IEnumerable<UIElement> controls = AssociatedObject.FindVisualChildren<UIElement>();

            foreach (UIElement control in controls)
            {
                if (!_focusableElementsLookup.ContainsKey(control.GetType()))
                {
                    continue;
                }

                if (_focusableElementsLookup[control.GetType()].Invoke(control))
                {
                    control.Focus();
                    break;
                }
            }
        }
    }
}
