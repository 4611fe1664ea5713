// Stand-in for Syncfusion's Carousel (Syncfusion.Windows.Tools.Controls): an items control that shows
// its items in a row, the selected one full size and the others shrunk and faded. A click selects an
// item; SelectedItem / SelectedIndex follow each other and a change raises SelectionChanged with the
// old and new item.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.Windows.Tools.Controls
{
    public class Carousel : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(Carousel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(Carousel),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));

        static Carousel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(Carousel), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        private bool syncing;

        public Carousel()
        {
            ItemContainerGenerator.StatusChanged += (s, e) => UpdateContainers();
        }

        /// <summary>Raised after SelectedItem changes; e.OldValue / e.NewValue are the items.</summary>
        public event PropertyChangedCallback SelectionChanged;

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var carousel = (Carousel)d;
            carousel.syncing = true;
            carousel.SetCurrentValue(SelectedIndexProperty, carousel.Items.IndexOf(e.NewValue));
            carousel.syncing = false;
            carousel.UpdateContainers();
            carousel.SelectionChanged?.Invoke(carousel, e);
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var carousel = (Carousel)d;
            if (carousel.syncing) return;
            int index = (int)e.NewValue;
            object item = index >= 0 && index < carousel.Items.Count ? carousel.Items[index] : null;
            if (!Equals(item, carousel.SelectedItem))
            {
                carousel.SetCurrentValue(SelectedItemProperty, item);
            }
        }

        /// <summary>
        /// Keeps the selection on its item when the items change; a removed item gives way to the
        /// item now at the selected index, if any (as when the items arrive after the index).
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            int index = SelectedItem == null ? -1 : Items.IndexOf(SelectedItem);
            if (index >= 0)
            {
                SetCurrentValue(SelectedIndexProperty, index);
            }
            else
            {
                int wanted = SelectedIndex;
                SetCurrentValue(SelectedItemProperty, wanted >= 0 && wanted < Items.Count ? Items[wanted] : null);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Text runs are not visuals; their logical parents lead to the visual that holds them.
            var source = e.OriginalSource as DependencyObject;
            while (source != null && !(source is Visual))
            {
                source = LogicalTreeHelper.GetParent(source);
            }
            var container = source == null ? null : ContainerFromElement(this, source);
            if (container != null)
            {
                SetCurrentValue(SelectedItemProperty, ItemContainerGenerator.ItemFromContainer(container));
            }
        }

        private void UpdateContainers()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container)
                {
                    bool selected = i == SelectedIndex;
                    double scale = selected ? 1.0 : 0.7;
                    container.LayoutTransform = new ScaleTransform(scale, scale);
                    container.Opacity = selected ? 1.0 : 0.6;
                    container.VerticalAlignment = VerticalAlignment.Center;
                    if (selected) container.BringIntoView();
                }
            }
        }
    }
}
