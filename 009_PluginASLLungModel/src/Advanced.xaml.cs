/*
 * Hosts a lung model handler on a WPF control and turns handler parameter changes into
 * property-change notifications. The control keeps the handler in a dependency property, so XAML
 * bindings can set it. AdvancedViewModel.Connect subscribes to four parameters of the
 * "(lung_model)" module. It then raises "Resistance" when r_trachea_in changes and "Compliance"
 * when c_left_s0_a1 changes. Changes to the other two subscribed parameters raise nothing here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ASLFileHandler;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for Advanced.xaml
    /// </summary>
    public partial class Advanced : UserControl
    {
        public static readonly DependencyProperty LungModelHandlerProperty =
            DependencyProperty.Register("LungModelHandler", typeof(LungModelHandler), typeof(Advanced), new PropertyMetadata(null));

        public LungModelHandler LungModelHandler
        {
            get { return (LungModelHandler)this.GetValue(LungModelHandlerProperty); }
            set { SetValue(LungModelHandlerProperty, value); }
        }


        public Advanced()
        {
            InitializeComponent();
        }

    }

    class AdvancedViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(PropertyChangedEventArgs e) { if (PropertyChanged != null) PropertyChanged(this, e); }

        LungModelHandler LungModelHandler;

        /// <summary>
        /// Handler must be non-null, and after Subscribe its Parameters must hold the
        /// "(lung_model)" module with these variables, because the indexers below read them
        /// directly. Each call adds new lambdas and removes no earlier ones.
        /// </summary>
        public void Connect(LungModelHandler Handler)
        {
            this.LungModelHandler = Handler;

            this.LungModelHandler.Parameters.Subscribe("(lung_model)", new string[] { "r_trachea_in", "r_trachea_out", "c_left_s0_a1", "c_right_s0_a1" }, true);

            this.LungModelHandler.Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].ValueChanged += (sender, e) =>
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Resistance"));
            };



            this.LungModelHandler.Parameters.Modules["(lung_model)"].Variables["c_left_s0_a1"].ValueChanged += (sender, e) =>
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Compliance"));
            };
        }
    }
}
