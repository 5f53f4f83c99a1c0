/*
 * Tears down an element tree depth-first. It recurses into each element's content, items,
 * decorator child or panel children first, then detaches them from their parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Utilities.Disposer
{
    public class ControlDisposer
    {
        public void RemoveControlsRecursive(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                return;
            }
            else if (dependencyObject is ContentControl contentControl)
            {
                RemoveControlsRecursive(contentControl.Content as DependencyObject);
                contentControl.Content = null;
            }
            else if (dependencyObject is ItemsControl itemsControl)
            {
                // Items cannot be removed one by one while ItemsSource is set, so a bound control
                // is emptied by clearing ItemsSource after the loop.
                var isBound = itemsControl.ItemsSource != null;

                // Counting down keeps the lower indexes valid while items are removed.
                for (int i = itemsControl.Items.Count - 1; i >= 0; i--)
                {
                    var itemsControlItem = itemsControl.Items[i];
                    RemoveControlsRecursive(itemsControlItem as DependencyObject);
                    if (!isBound)
                    {
                        itemsControl.Items.Remove(itemsControlItem);
                    }
                }

                if (isBound)
                {
                    itemsControl.ItemsSource = null;
                }
            }
            else if (dependencyObject is Decorator decorator)
            {
                RemoveControlsRecursive(decorator.Child);
                decorator.Child = null;
            }
            else if (dependencyObject is Panel panel)
            {
                // Panels use the same reverse order, so removing a child does not shift the
                // children still to visit.
                for (int i = panel.Children.Count - 1; i >= 0; i--)
                {
                    var child = panel.Children[i];
                    RemoveControlsRecursive(child);
                    panel.Children.Remove(child);
                }
            }
        }
    }
}
