/*
 * Lays out the resistance panel for the four combinations of the handler's OneCompartment and
 * InEqualsOut flags. It resizes grid rows and columns and relabels the first resistance field. A
 * change to either flag rebuilds the layout on the UI thread; before the first change the XAML
 * defines it. For example, two compartments with separate in and out resistances give columns 0,
 * 2, 3 and 4 the weights 20, 30, 30 and 0, and rows 1, 2 and 3 the heights 0, 40 and 40.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Documents;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for ResistanceView.xaml
    /// </summary>
    public partial class ResistanceView : UserControl
    {

        LungModelHandler lung_model_handler;

        public ResistanceView(LungModelHandler Handler)
        {
            this.lung_model_handler = Handler;
            InitializeComponent();
            layoutRoot.DataContext = lung_model_handler;

            lung_model_handler.PropertyChanged += LungModelHandler_PropertyChanged;
        }


        private void LungModelHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OneCompartment" || e.PropertyName == "InEqualsOut")
            {
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    // Column 4 shows only for one compartment with equal resistances. The
                    // InEqualsOut branch below sets it again to the same result; otherwise this 0
                    // stands.
                    layoutRoot.ColumnDefinitions[4].Width = lung_model_handler.OneCompartment && lung_model_handler.InEqualsOut
                    ? new GridLength(20, GridUnitType.Star) : new GridLength(0);

                    if (lung_model_handler.OneCompartment)
                    {
                        layoutRoot.ColumnDefinitions[2].Width = new GridLength(0);
                        layoutRoot.ColumnDefinitions[3].Width = new GridLength(0);
                        // The label is rebuilt from three runs so the 2 in cmH2O is drawn as a
                        // subscript at size 9. One compartment reads Resistance and two
                        // compartments read Trachea.
                        TrachLabel.Inlines.Clear();
                        TrachLabel.Inlines.Add(new Run("Resistance\n(cmH"));
                        TrachLabel.Inlines.Add(new Run("2")
                        {
                            BaselineAlignment = BaselineAlignment.Subscript,
                            FontSize = 9
                        });
                        TrachLabel.Inlines.Add(new Run("O/L/s)"));
                    }

                    else if (!lung_model_handler.OneCompartment)
                    {
                        // Two compartments show columns 2 and 3 at star weight 30 each.
                        layoutRoot.ColumnDefinitions[2].Width = new GridLength(30, GridUnitType.Star);
                        layoutRoot.ColumnDefinitions[3].Width = new GridLength(30, GridUnitType.Star);
                        TrachLabel.Inlines.Clear();
                        TrachLabel.Inlines.Add(new Run("Trachea\n(cmH"));
                        TrachLabel.Inlines.Add(new Run("2")
                        {
                            BaselineAlignment = BaselineAlignment.Subscript,
                            FontSize = 9
                        });
                        TrachLabel.Inlines.Add(new Run("O/L/s)"));
                    }


                    // Equal resistances use a single row of weight 80 and hide column 0. Separate
                    // resistances hide row 1, show rows 2 and 3 at 40 each, and show column 0 at
                    // 20.
                    if (lung_model_handler.InEqualsOut)
                    {
                        layoutRoot.RowDefinitions[1].Height = new GridLength(80, GridUnitType.Star);
                        layoutRoot.RowDefinitions[2].Height = new GridLength(0);
                        layoutRoot.RowDefinitions[3].Height = new GridLength(0);

                        layoutRoot.ColumnDefinitions[0].Width = new GridLength(0);
                        layoutRoot.ColumnDefinitions[4].Width = lung_model_handler.OneCompartment
                        ? new GridLength(20, GridUnitType.Star) : new GridLength(0);
                    }
                    else
                    {
                        layoutRoot.RowDefinitions[1].Height = new GridLength(0);
                        layoutRoot.RowDefinitions[2].Height = new GridLength(40, GridUnitType.Star);
                        layoutRoot.RowDefinitions[3].Height = new GridLength(40, GridUnitType.Star);
                        layoutRoot.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Star);

                    }
                }
                else
                {
                    // When the event arrives from another thread, the method reruns synchronously
                    // on the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { LungModelHandler_PropertyChanged(sender, e); });
                }
            }

        }

    }
}
