/*
 * Runs a bound command when a chosen key is pressed on the attached element. Key, Command and
 * CommandParameter are dependency properties so XAML can bind them. The handler reads all three at
 * each key press, so later binding updates take effect.
 */
using System.Windows;
using System.Windows.Input;

namespace RalreLin.UI.Behaviors
{
    internal class CommandOnKeyBehavior : Microsoft.Xaml.Behaviors.Behavior<UIElement>
    {
        /// <summary>
        /// Defaults to Key.None and binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(Key), typeof(CommandOnKeyBehavior),
                new FrameworkPropertyMetadata(Key.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandOnKeyBehavior),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandOnKeyBehavior),
                new FrameworkPropertyMetadata(null));

        public Key Key
        {
            get { return (Key)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void OnAttached()
        {
            // PreviewKeyDown tunnels from the root down, so this handler sees the key before the
            // focused child control does.
            AssociatedObject.PreviewKeyDown += (sender, args) =>
            {
                if (args.Key != Key)
                {
                    return;
                }

                // A missing or disabled command returns without marking the key handled, so the
                // key then reaches the focused control as usual.
                if (Command == null || !Command.CanExecute(CommandParameter))
                {
                    return;
                }

                Command.Execute(CommandParameter);
                // Handled only after the command has run, which stops the key from also acting on
                // the focused control.
                args.Handled = true;
            };
        }
    }
}
