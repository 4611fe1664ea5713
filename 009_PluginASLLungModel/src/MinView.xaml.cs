using System.Windows.Controls;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for MinView.xaml
    /// </summary>
    public partial class MinView : UserControl
    {
        /// <summary>
        /// A tile's small view; like MaxView it only shows what is placed in its content presenter.
        /// </summary>
        public MinView()
        {
            InitializeComponent();
        }
    }
}
