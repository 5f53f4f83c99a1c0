/*
 * Keeps the selected item of a Selector scrolled into view by handling SelectionChanged while the
 * behavior is attached. OnAttached subscribes and OnDetaching unsubscribes, so the handler is
 * active only for as long as the behavior is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using ListBox = System.Windows.Controls.ListBox;

namespace CamEasy.Helpers
{

    public class SelectorBringSelectedItemIntoViewBehavior : Behavior<Selector>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject != null)
                AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
                AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;

            base.OnDetaching();
        }

        private void AssociatedObject_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var listBox = sender as Selector;
            var item = listBox?.SelectedItem;

            // Marking the routed event handled stops it from bubbling to parent elements, even
            // when nothing is selected.
            e.Handled = true;

            if (listBox != null && item != null)
            {
                // An item that is itself a FrameworkElement is used directly. For data items, the
                // generated container is looked up, and it is null when no container exists yet,
                // as with a virtualized row off screen. In that case only a ListBox or a DataGrid
                // scrolls to the item, and other selectors do nothing.
                var listBoxItem = item as FrameworkElement ?? listBox.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

                if (listBoxItem == null)
                {
                    if (listBox is ListBox)
                    {
                        var listBoxControl = listBox as System.Windows.Controls.ListBox;
                        if (listBoxControl != null)
                        {
                            listBoxControl.ScrollIntoView(item);
                        }
                    }
                    else if (listBox is System.Windows.Controls.DataGrid)
                    {
                        var dataGrid = listBox as System.Windows.Controls.DataGrid;
                        if (dataGrid != null)
                        {
                            dataGrid.ScrollIntoView(item);
                        }
                    }
                }


                listBoxItem?.BringIntoView();
            }
        }
    }
}
