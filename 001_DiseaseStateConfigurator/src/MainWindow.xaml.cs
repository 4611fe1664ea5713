/*
 * Code-behind that hands the window's grids and menus to a MainWindowViewModel and forwards load,
 * close and selection events to it. Also holds a one-way converter that shows the module name for
 * a variable ID.
 */
using ASLFileHandler;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace DiseaseStateConfigurator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        MainWindowViewModel view;
        /// <summary>
        /// The same view model is the DataContext of all four named elements, and its CloseEvent
        /// closes this window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            view = new MainWindowViewModel(this);
            controlGrid.DataContext = view;
            typeContext.DataContext = view;
            stateContext.DataContext = view;
            paramContext.DataContext = view;
            view.CloseEvent += Close;
            patientTypeDataGrid.MouseRightButtonUp += view.DataGridContext;
        }
        /// <summary>
        /// Connect, which reads the window's CollectionViewSource resources and loads the database,
        /// runs once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            view.Connect();
        }

        private void Close(object sender, EventArgs e)
        {
            // With no arguments this resolves to Window.Close, not to this handler.
            Close();
        }

        private void patientTypeDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            view.PatientTypes_SelectionChanged(sender, e);
        }
    }

    /// <summary>
    /// The ConverterParameter must be a CollectionViewSource whose Source is an
    /// ObservableCollection&lt;Variable&gt;. A value of 7 finds the variable with VariableID 7 and
    /// returns its Module.Name; an ID with no match falls back to the first variable's module.
    /// </summary>
    public class IDToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            int val  = System.Convert.ToInt32(value);

            string temp;
            var variables = (parameter as CollectionViewSource).Source as ObservableCollection<Variable>;
            try
            {
                temp = variables.First(v => v.VariableID == val).Module.Name;
            }
            catch
            {
                temp = variables.First().Module.Name;
            }
            return temp;
            
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
