/*
 * Code-behind for a user control whose content is defined entirely in its XAML. The constructor
 * only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for MaxView.xaml
    /// </summary>
    public partial class MaxView : UserControl
    {

        public MaxView()
        {
            InitializeComponent();
        }

    }
}
