/*
 * Builds the simple view's two dials and registers their models under the spont_breath variable
 * names they control, matching the names the view model subscribes to. The rate dial also becomes
 * the shared RateControl.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Plugin_ASLBreathEffort
{
    /// <summary>
    /// Interaction logic for Simple.xaml
    /// </summary>
    public partial class Simple : UserControl
    {
        public Dictionary<String, RadialSliderProperties> ControlModels;
        public Simple()
        {
            
            InitializeComponent();
            this.ControlModels = new Dictionary<string, RadialSliderProperties>();
            this.ControlModels.Add("breathing_rate", this.rate.DataContext as RadialSliderProperties);
            this.ControlModels.Add("spont_insp_pressure", this.effort.DataContext as RadialSliderProperties);
            InteractiveControlViewModel.RateControl = this.rate;
        }
    }
}
