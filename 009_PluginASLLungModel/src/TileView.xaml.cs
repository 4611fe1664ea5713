/*
 * User control whose layout root binds to a TileViewViewModel created in the constructor. A
 * non-null LungModelHandler assigned through the dependency property is passed to the view model's
 * Populate, and null is ignored. The callback fires only on change, so assigning the same handler
 * again does not repopulate.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace Plugin_ASLLungModel
{
    public partial class TileView : UserControl
    {
        private TileViewViewModel view_model;

        public TileView()
        {
            this.InitializeComponent();
            view_model = new TileViewViewModel();
            this.layoutRoot.DataContext = this.view_model;
        }

        public static readonly DependencyProperty LungModelHandlerProperty = DependencyProperty.Register("LungModelHandler", typeof(LungModelHandler), typeof(TileView), new PropertyMetadata(null, LungModelHandlerReceived));

        private static void LungModelHandlerReceived(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            {
                if (e.NewValue != null) (d as TileView).view_model.Populate(e.NewValue as LungModelHandler);
            }
        }

        public LungModelHandler LungModelHandler
        {
            get => (LungModelHandler)GetValue(LungModelHandlerProperty);
            set => SetValue(LungModelHandlerProperty, value);
        }
    }
}
