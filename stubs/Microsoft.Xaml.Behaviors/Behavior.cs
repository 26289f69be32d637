// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served here): the behaviour base class that the
// RalreLin views attach to their elements through Interaction.Behaviors.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A behaviour attached to one element. It is a Freezable so that bindings in XAML reach the
    /// element's DataContext once the behaviour sits in the element's behaviour collection.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        private DependencyObject _associatedObject;

        protected DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return _associatedObject;
            }
        }

        /// <summary>
        /// Attaches the behaviour to an element and calls OnAttached.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (_associatedObject == dependencyObject)
            {
                return;
            }
            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        /// <summary>
        /// Calls OnDetaching and leaves the element.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// A behaviour for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
