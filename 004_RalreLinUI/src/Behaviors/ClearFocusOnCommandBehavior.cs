/*
 * Variant of CommandOnKeyBehavior that also clears keyboard focus after the command runs. Its
 * override replaces the base handler. It marks the matching key as handled even when the command
 * is missing or cannot run.
 */
using System.Windows.Input;

namespace RalreLin.UI.Behaviors
{
    internal class ClearFocusOnCommandBehavior : CommandOnKeyBehavior
    {
        protected override void OnAttached()
        {
            AssociatedObject.PreviewKeyDown += (sender, args) =>
            {
                if (args.Key != Key)
                {
                    return;
                }

                if (Command != null && Command.CanExecute(CommandParameter))
                {
                    Command.Execute(CommandParameter);
                    Keyboard.ClearFocus();
                }

                args.Handled = true;
            };
        }
    }
}
