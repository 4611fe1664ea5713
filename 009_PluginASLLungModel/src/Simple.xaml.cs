/*
 * Code-behind for a view whose XAML binds to its own LungModelHandler dependency property: the
 * constructor points the layout root's data context at the control itself and zeroes the slider
 * offsets.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for Simple.xaml
    /// </summary>
    public partial class Simple
    {
        public LungModelHandler LungModelHandler
        {
            get { return (LungModelHandler)GetValue(LungModelHandlerProperty); }
            set { SetValue(LungModelHandlerProperty, value); }
        }

        public static readonly DependencyProperty LungModelHandlerProperty =
            DependencyProperty.Register("LungModelHandler", typeof(LungModelHandler), typeof(Simple),
                new PropertyMetadata(null));
        public Simple()
        {
            InitializeComponent();
            layoutRoot.DataContext = this;
            compliance.viewmodel.Offset = 0;
            // The resistance slider offset is zeroed only in ISL mode; otherwise it is left
            // untouched.
            if (RadialSliderProperties.ISLMODE) resistance.viewmodel.Offset = 0;
        }
    }
}
