/*
 * Plain data holder for one tile: a name, whether it can slide, and the framework elements for its
 * minimized and maximized views and their content.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Plugin_ASLLungModel
{
    public class ApplicationTile
    {
        public bool CanSlide { get; set; }
        public string Name { get; set; }
        public FrameworkElement MinView { get; set; }
        public FrameworkElement MinViewContent { get; set; }
        public FrameworkElement MaxView { get; set; }
        public FrameworkElement MaxViewContent { get; set; }
    }
}
