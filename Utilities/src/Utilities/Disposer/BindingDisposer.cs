/*
 * Walks an element tree through content, items, decorator children and panel children, and clears
 * all data bindings on each element it reaches, children before their parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Utilities.Disposer
{
    public class BindingDisposer
    {
        public void ClearBindingsRecursive(DependencyObject dependencyObject)
        {
            // Items that are not dependency objects, such as plain data items, arrive here as null
            // and end the recursion.
            if (dependencyObject == null)
            {
                return;
            }
            else if (dependencyObject is ContentControl contentControl)
            {
                ClearBindingsRecursive(contentControl.Content as DependencyObject);
            }
            else if (dependencyObject is ItemsControl itemsControl)
            {
                foreach (var item in itemsControl.Items)
                {
                    ClearBindingsRecursive(item as DependencyObject);
                }
            }
            else if (dependencyObject is Decorator decorator)
            {
                ClearBindingsRecursive(decorator.Child);
            }
            else if (dependencyObject is Panel panel)
            {
                foreach (var child in panel.Children)
                {
                    ClearBindingsRecursive(child as DependencyObject);
                }
            }
            // Runs after the branch above for every non-null node, so a parent's bindings are
            // cleared after its descendants' bindings.
            BindingOperations.ClearAllBindings(dependencyObject);
        }
    }
}
