/*
 * Window for saving a custom disease state. The constructor builds a SaveCustomViewModel from the
 * database entities, patient type, state and parameter handler, binds it to layoutRoot, and closes
 * the window when the view model raises Close. It also records the state's image source as it was
 * on opening.
 */
using DiseaseStateDB;
using PipeConnector.ClientDataHandler;
using System;
using System.Windows;
using System.Windows.Controls;




namespace Plugin_ASLQuickChoice
{
    /// <summary>
    /// Interaction logic for SaveCustom.xaml
    /// </summary>
    public partial class SaveCustom : Window
    {


        private string previousImage = "";
        private SaveCustomViewModel view_model;

        public SaveCustom(DiseaseStateEntities Entities, PatientTypes Type, States DiseaseState, ParameterHandler ParamHandler, SeverityHandler Severity)
        {
            InitializeComponent();

            view_model = new SaveCustomViewModel(Entities,Type,DiseaseState,  ParamHandler);
            view_model.Close += (sender, e) => Close();

            layoutRoot.DataContext = view_model;

            previousImage = view_model.DiseaseState.ImageSource;

        }



        /// <summary>
        /// Moves keyboard focus to the button that raised the event; any other sender is ignored.
        /// </summary>
        private void DefaultEnter(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Button)
            {
                (sender as Button).Focus();
            }
        }

    }
}
