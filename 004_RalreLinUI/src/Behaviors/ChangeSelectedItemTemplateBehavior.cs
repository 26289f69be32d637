/*
 * Lets a ListView show one data template for its selected item and another for every other item.
 * The behavior owns a ListItemDataTemplateSelector and copies the two template properties and the
 * current selection into it. It publishes that selector through the two-way Target property so it
 * can be bound elsewhere. ApplySelector runs after each template change, selection change and
 * load, and offers the selector only once both templates are set.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalreLin.UI.Behaviors
{
    internal class ChangeSelectedItemTemplateBehavior : Microsoft.Xaml.Behaviors.Behavior<ListView>
    {
        /// <summary>
        /// Its change callback copies the template into the selector and republishes it.
        /// </summary>
        public static readonly DependencyProperty SelectedItemDataTemplateProperty =
            DependencyProperty.Register("SelectedItemDataTemplate", typeof(DataTemplate), typeof(ChangeSelectedItemTemplateBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSelectedItemDataTemplateChanged, OnCoerceSelectedItemDataTemplate));

        public static readonly DependencyProperty DefaultDataTemplateProperty =
            DependencyProperty.Register("DefaultDataTemplate", typeof(DataTemplate), typeof(ChangeSelectedItemTemplateBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDefaultDataTemplateChanged, OnCoerceDefaultDataTemplate));

        /// <summary>
        /// Binds two-way by default, so a binding on Target carries the selector out without naming
        /// a mode.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(DataTemplateSelector), typeof(ChangeSelectedItemTemplateBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTargetChanged, OnCoerceTarget));

        public DataTemplate SelectedItemDataTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemDataTemplateProperty); }
            set { SetValue(SelectedItemDataTemplateProperty, value); }
        }

        private static object OnCoerceSelectedItemDataTemplate(DependencyObject o, object basevalue)
        {
            return ((ChangeSelectedItemTemplateBehavior)o).OnCoerceSelectedItemDataTemplate(basevalue);
        }

        /// <summary>
        /// Coercion hooks here return the value unchanged; a subclass can override them to adjust
        /// the value before it is stored.
        /// </summary>
        protected virtual object OnCoerceSelectedItemDataTemplate(object newValue)
        {
            return newValue;
        }

        private static void OnSelectedItemDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ChangeSelectedItemTemplateBehavior b)
            {
                b.OnSelectedItemDataTemplateChanged((DataTemplate)e.OldValue, (DataTemplate)e.NewValue);
            }
        }

        /// <summary>
        /// Reads the property rather than newValue; inside the callback both hold the same
        /// effective value.
        /// </summary>
        protected virtual void OnSelectedItemDataTemplateChanged(DataTemplate oldValue, DataTemplate newValue)
        {
            _templateSelector.SelectedItemDataTemplate = SelectedItemDataTemplate;
            ApplySelector();
        }

        #region DefaultDataTemplate propety.

        public DataTemplate DefaultDataTemplate
        {
            get { return (DataTemplate)GetValue(DefaultDataTemplateProperty); }
            set
            {
                SetValue(DefaultDataTemplateProperty, value);
                // Bindings set the value without going through this setter, so
                // OnDefaultDataTemplateChanged is what keeps the selector in step in that case.
                _templateSelector.DefaultDataTemplate = value;
            }
        }

        private static object OnCoerceDefaultDataTemplate(DependencyObject o, object basevalue)
        {
            return ((ChangeSelectedItemTemplateBehavior)o).OnCoerceDefaultDataTemplate(basevalue);
        }

        protected virtual object OnCoerceDefaultDataTemplate(object newValue)
        {
            return newValue;
        }

        private static void OnDefaultDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ChangeSelectedItemTemplateBehavior b)
            {
                b.OnDefaultDataTemplateChanged((DataTemplate)e.OldValue, (DataTemplate)e.NewValue);
            }
        }

        /// <summary>
        /// Same path as for the selected-item template: update the selector, then republish.
        /// </summary>
        protected virtual void OnDefaultDataTemplateChanged(DataTemplate oldValue, DataTemplate newValue)
        {
            _templateSelector.DefaultDataTemplate = DefaultDataTemplate;
            ApplySelector();
        }

        #endregion

        #region Target property.

        public DataTemplateSelector Target
        {
            get { return (DataTemplateSelector)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        private static object OnCoerceTarget(DependencyObject o, object basevalue)
        {
            return ((ChangeSelectedItemTemplateBehavior)o).OnCoerceTarget(basevalue);
        }

        #region Target virtual properties.

        protected virtual object OnCoerceTarget(object newValue)
        {
            return newValue;
        }

        private static void OnTargetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ChangeSelectedItemTemplateBehavior b)
            {
                b.OnTargetChanged((DataTemplateSelector)e.OldValue, (DataTemplateSelector)e.NewValue);
            }
        }

        /// <summary>
        /// ApplySelector's own writes to Target also arrive in this callback.
        /// </summary>
        protected virtual void OnTargetChanged(DataTemplateSelector oldValue, DataTemplateSelector newValue)
        {
            if (Target != newValue)
            {
                ApplySelector();
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// One selector per behavior for its whole lifetime; ApplySelector republishes this same
        /// object each time.
        /// </summary>
        private readonly ListItemDataTemplateSelector _templateSelector;

        public ChangeSelectedItemTemplateBehavior()
        {
            _templateSelector = new ListItemDataTemplateSelector();
        }

        protected override void OnAttached()
        {
            // The selector is told the current item before republishing, so SelectTemplate gives
            // SelectedItemDataTemplate to the new selection and DefaultDataTemplate to the item
            // that lost it.
            AssociatedObject.SelectionChanged += (s, e) =>
            {
                _templateSelector.SelectedItem = AssociatedObject.SelectedItem;
                ApplySelector();
            };

            // Republishes on Loaded as well, so Target is set even if no template or selection
            // change follows attachment.
            AssociatedObject.Loaded += (s, e) => ApplySelector();
        }

        private void ApplySelector()
        {
            // The same selector instance is assigned each time, and setting a dependency property
            // to its current value raises no change. Clearing it first makes each call raise a
            // change for anything bound to Target.
            Target = null;

            // With either template missing, Target stays null and no selector is offered.
            if (_templateSelector.DefaultDataTemplate == null
            || _templateSelector.SelectedItemDataTemplate == null)
            {
                return;
            }

            Target = _templateSelector;
        }
    }
}
