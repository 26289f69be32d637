/*
 * Template selector that gives the item that is the same object as SelectedItem one template and
 * every other item the default. ChangeSelectedItemTemplateBehavior fills its three properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalreLin.UI.Behaviors
{
    internal class ListItemDataTemplateSelector : DataTemplateSelector
    {
        public object SelectedItem { get; set; }

        public DataTemplate SelectedItemDataTemplate { get; set; }

        public DataTemplate DefaultDataTemplate { get; set; }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (SelectedItem == item)
            {
                return SelectedItemDataTemplate;
            }

            return DefaultDataTemplate;
        }
    }
}
