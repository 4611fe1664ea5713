using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Plugin_ASLBreathEffort
{
    /// <summary>
    /// Interaction logic for BreathEffort.xaml
    /// </summary>
    public partial class BreathEffort : UserControl
	{
		public InteractiveControlViewModel ViewModel { get; internal set; }
		/// <summary>
		/// Index 0 holds the simple panel's models and index 1 the advanced panel's.
		/// </summary>
		public Dictionary<string, RadialSliderProperties>[] ControlModels = new Dictionary<string, RadialSliderProperties>[2];
		public BreathEffort()
		{
			// Same as passing false.
			CtorActions();
		}
		/// <summary> Create interactive breath simulation
		/// </summary>
		/// <param name="LaerdalEnvironment">
		/// Is this simulation being generated inside the Laerdal sim environment (or is this being user tested).
		/// When false the system opens outside pipes to allow them to communicate.
		/// </param>
		public BreathEffort(bool LaerdalEnvironment = false) 
		{
			CtorActions(LaerdalEnvironment);
		}
		private void CtorActions(bool LaerdalEnvironment = false)
		{
			// The named child panels exist only after InitializeComponent, so the model
			// dictionaries are read after it.
			InitializeComponent();

			ControlModels[0] = simple.ControlModels;
			ControlModels[1] = advanced.ControlModels;

			ViewModel = new InteractiveControlViewModel(ControlModels, LaerdalEnvironment);
			// Lets the view model clean up when the dispatcher shuts down.
			Dispatcher.ShutdownStarted += ViewModel.EndViewModel;

			// XAML bindings resolve against this control, so ViewModel is reachable as a path.
			DataContext = this;

			if (InteractiveControlViewModel.ISLMODE)
			{
				BPCSlider.Visibility = Visibility.Hidden;
				BPCLabel.Visibility = Visibility.Hidden;
			}
		}
	}

	/// <summary>
	/// Inverse of BooleanToVisibilityConverter. True gives Collapsed; false, null or non-bool
	/// values give Visible.
	/// </summary>
	public class BooleanToNotVisibilityConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(
			object value, 
			Type targetType, 
			object parameter, 
			System.Globalization.CultureInfo culture)
		{
			bool b = false;
			if (value is bool)
			{
				b = (bool)value;
			}
			else if (value is bool?)
			{
				bool? n = (bool?)value;
				b = n.HasValue ? n.Value : false;
			}

			return b ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
		}
		public object ConvertBack(
			object value,
			Type targetType,
			object parameter,
			System.Globalization.CultureInfo culture) 
		{
			// The binding is one-way only.
			throw new NotSupportedException();
		}
	}
}
