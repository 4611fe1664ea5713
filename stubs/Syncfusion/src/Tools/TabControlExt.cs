// Stand-in for Syncfusion's TabControlExt / TabItemExt (Syncfusion.Windows.Tools.Controls): the plain
// WPF tab control and tab item, the control making TabItemExt containers for its items.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class TabControlExt : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new TabItemExt();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItemExt;
    }

    public class TabItemExt : TabItem
    {
    }
}
