/*
 * Button behavior that toggles a tile. On click it walks up to the enclosing TileViewControl,
 * takes the container at the control's selected index, and switches it between Normal and
 * Maximized. A tile in any other state, such as Minimized, is set to Normal. The click handler is
 * attached in OnAttached and removed in OnDetaching.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Syncfusion.Windows.Shared;

namespace Plugin_ASLLungModel
{
    public class StateChangeBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            this.AssociatedObject.Click += new RoutedEventHandler(AssociatedObject_Click);
            base.OnAttached();
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            TileViewControl tileViewControl = Helper.FindParent<TileViewControl>(sender as DependencyObject);
            // The tile toggled is whichever one is selected, not necessarily the one holding the
            // button.
            TileViewItem selectedItem = tileViewControl.ItemContainerGenerator.ContainerFromIndex(tileViewControl.SelectedIndex) as TileViewItem;
            if (selectedItem.TileViewItemState == TileViewItemState.Normal)
            {
                selectedItem.TileViewItemState = TileViewItemState.Maximized;
            }
            else
            {
                selectedItem.TileViewItemState = TileViewItemState.Normal;
            }
        }

        protected override void OnDetaching()
        {
            // Removing a freshly built delegate works because delegates compare equal by target
            // and method.
            this.AssociatedObject.Click -= new RoutedEventHandler(AssociatedObject_Click);
            base.OnDetaching();
        }
    }
}
