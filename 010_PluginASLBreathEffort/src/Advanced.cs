/*
 * Hosts the advanced panel's radial sliders and a pressure-profile chart. The constructor stores
 * each slider's RadialSliderProperties view model under a variable key. Once the control has
 * loaded, SetParams finds the enclosing BreathEffort, binds the chart to its handler's profile and
 * subscribes UpdateGraph, so each recomputed profile is redrawn.
 */
using Syncfusion.UI.Xaml.Charts;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Plugin_ASLBreathEffort
{
	public partial class Advanced : UserControl
    {
		/// <summary>
		/// These keys are the same strings BreathEffortHandler.UpdateData switches on, so renaming
		/// one cuts that slider off from the handler.
		/// </summary>
		public Dictionary<string, RadialSliderProperties> ControlModels;

		public Advanced()
		{
			InitializeComponent();

			ControlModels = new Dictionary<string, RadialSliderProperties>();
			ControlModels.Add("breathing_rate", rate.DataContext as RadialSliderProperties);
			ControlModels.Add("spont_pause_percent", pause.DataContext as RadialSliderProperties);
			ControlModels.Add("spont_insp_pressure", insp_pressue.DataContext as RadialSliderProperties);
			ControlModels.Add("spont_exp_pressure", exp_pressure.DataContext as RadialSliderProperties);
			ControlModels.Add("insp_rise", insp_rise.DataContext as RadialSliderProperties);
			ControlModels.Add("insp_hold", insp_hold.DataContext as RadialSliderProperties);
			ControlModels.Add("insp_release", insp_release.DataContext as RadialSliderProperties);
			ControlModels.Add("exp_rise", exp_rise.DataContext as RadialSliderProperties);
			ControlModels.Add("exp_hold", exp_hold.DataContext as RadialSliderProperties);
			ControlModels.Add("exp_release", exp_release.DataContext as RadialSliderProperties);
			
			// In ISL mode the rate and inspiratory pressure sliders get higher upper limits.
			if (InteractiveControlViewModel.ISLMODE)
			{
				rate.MaxValue = 100;
				insp_pressue.MaxValue = 50;
			}

			// Waits for Loaded because the visual parent chain up to BreathEffort does not exist
			// yet during construction.
			Loaded += SetParams;
		}

		public void SetParams(object sender, System.EventArgs e)
		{
			DependencyObject parent = VisualTreeHelper.GetParent(this);
			if (parent is null)
			{
				return;
			}

			string name = parent.DependencyObjectType.Name;
			// Climbs the visual tree by runtime type name until the BreathEffort host is reached.
			while (name != "BreathEffort")
			{
				if (parent != null)
				{
					parent = VisualTreeHelper.GetParent(parent);
					name = parent.DependencyObjectType.Name;
				}
			}

			InteractiveControlViewModel controls = (parent as BreathEffort).ViewModel;
			pressure_profile.ItemsSource = controls.Effort.PressureProfile;

			controls.Effort.PropertyChanged += UpdateGraph;
		}

		public void UpdateGraph(object sender, System.EventArgs e)
		{
			BreathEffortHandler handler = sender as BreathEffortHandler;
			// Runs on the UI thread because PropertyChanged fires on whichever thread recomputed
			// the profile. Clearing ItemsSource first forces the chart to rebind.
			Dispatcher.Invoke(() =>
			{
				pressure_profile.ItemsSource = null;
				pressure_profile.ItemsSource = handler.PressureProfile;
			});
		}
	}

}
