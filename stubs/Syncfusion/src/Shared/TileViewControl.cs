// Stand-in for Syncfusion's TileViewControl / TileViewItem (Syncfusion.Windows.Shared): a list box
// that lays its items out as equal tiles; a tile set to Maximized fills the control while the
// others are hidden, and back to Normal shows all tiles again.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Syncfusion.Windows.Shared
{
    public enum TileViewItemState
    {
        Normal,
        Maximized
    }

    public class TileViewControl : ListBox
    {
        static TileViewControl()
        {
            // Tiles share the whole control, so the list neither scrolls nor sizes to content.
            ItemsPanelProperty.OverrideMetadata(typeof(TileViewControl),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(UniformGrid)))));
            ScrollViewer.HorizontalScrollBarVisibilityProperty.OverrideMetadata(typeof(TileViewControl),
                new FrameworkPropertyMetadata(ScrollBarVisibility.Disabled));
            ScrollViewer.VerticalScrollBarVisibilityProperty.OverrideMetadata(typeof(TileViewControl),
                new FrameworkPropertyMetadata(ScrollBarVisibility.Disabled));
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(TileViewControl),
                new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(TileViewControl),
                new FrameworkPropertyMetadata(VerticalAlignment.Stretch));
        }

        protected override DependencyObject GetContainerForItemOverride() => new TileViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TileViewItem;

        internal void OnTileStateChanged(TileViewItem changed)
        {
            bool maximized = changed.TileViewItemState == TileViewItemState.Maximized;
            if (maximized)
            {
                // Only one tile is maximized at a time; the reset runs before the visibility pass
                // below, because each reset comes back here and shows every tile.
                foreach (var tile in Tiles())
                {
                    if (tile != changed) tile.SetCurrentValue(TileViewItem.TileViewItemStateProperty, TileViewItemState.Normal);
                }
            }
            foreach (var tile in Tiles())
            {
                tile.Visibility = maximized && tile != changed ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private IEnumerable<TileViewItem> Tiles()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (ItemContainerGenerator.ContainerFromIndex(i) is TileViewItem tile) yield return tile;
            }
        }
    }

    public class TileViewItem : ListBoxItem
    {
        public static readonly DependencyProperty TileViewItemStateProperty = DependencyProperty.Register(
            "TileViewItemState", typeof(TileViewItemState), typeof(TileViewItem),
            new FrameworkPropertyMetadata(TileViewItemState.Normal, OnTileViewItemStateChanged));

        public TileViewItemState TileViewItemState
        {
            get => (TileViewItemState)GetValue(TileViewItemStateProperty);
            set => SetValue(TileViewItemStateProperty, value);
        }

        private static void OnTileViewItemStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tile = (TileViewItem)d;
            (ItemsControl.ItemsControlFromItemContainer(tile) as TileViewControl)?.OnTileStateChanged(tile);
        }
    }
}
