/*
 * Shows compliance settings bound to a lung model handler. It switches between one compliance
 * column and a left/right pair whenever the handler's OneCompartment flag changes, doing that work
 * on the UI thread. Until the first change, the column widths come from the XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ASLFileHandler;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for ComplianceView.xaml
    /// </summary>
    public partial class ComplianceView : UserControl
    {
        LungModelHandler lung_model_handler;

        public ComplianceView(LungModelHandler Handler)
        {
            this.lung_model_handler = Handler;
            InitializeComponent();
            layoutRoot.DataContext = lung_model_handler;

            lung_model_handler.PropertyChanged += LungModelHandler_PropertyChanged;

            // Zeroing the three offsets may throw. If it does, the error message is logged with
            // the tag "LM XX" and construction continues.
            try
            {
                compliance.viewmodel.Offset = 0;
                cLeft.viewmodel.Offset = 0;
                cRight.viewmodel.Offset = 0;
            }
            catch (Exception e)
            {
                ASLFileHandler.GlobalLogger.Log("LM XX", e.Message);
            }
        }

        private void LungModelHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OneCompartment")
            {
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    // One compartment gives column 0 all the width and collapses the left and
                    // right columns. Two compartments collapse column 0 and split the rest equally
                    // at weight 50 each.
                    if (lung_model_handler.OneCompartment)
                    {
                        layoutRoot.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        layoutRoot.ColumnDefinitions[1].Width = new GridLength(0);
                        layoutRoot.ColumnDefinitions[2].Width = new GridLength(0);

                    }
                    else
                    {
                        layoutRoot.ColumnDefinitions[0].Width = new GridLength(0);
                        layoutRoot.ColumnDefinitions[1].Width = new GridLength(50, GridUnitType.Star);
                        layoutRoot.ColumnDefinitions[2].Width = new GridLength(50, GridUnitType.Star);
                    }

                }
                else
                {
                    // Invoke blocks the raising thread until this method has rerun on the UI
                    // thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { LungModelHandler_PropertyChanged(sender, e);});
                }
            }
            
        }
    }
}
