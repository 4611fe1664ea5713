/*
 * User control that shows a list of Variable items in its grid and limits typing in that grid to
 * numbers. Each non-null list assigned to ItemsSource is pushed straight into the grid's
 * ItemsSource. Assigning null leaves the previous list on screen. The grid's data context is the
 * control itself, so bindings inside the grid resolve against ItemsSource and OffsetValue.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using HelperLibrary;
using Syncfusion.Windows.Shared;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for ListParamsView.xaml
    /// </summary>
    public partial class ListParamsView : UserControl
    {
        #region Setup DependencyProperties

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(List<Variable>), typeof(ListParamsView), new PropertyMetadata(null, OnItemsSourceChanged));

        public List<Variable> ItemsSource
        {
            get => (List<Variable>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            {
                if (e.NewValue != null) (d as ListParamsView).grid.ItemsSource = e.NewValue as List<Variable>;
            }
        }

        public static readonly DependencyProperty OffsetValueProperty = DependencyProperty.Register("OffsetValue", typeof(int), typeof(ListParamsView), new PropertyMetadata(0));

        public int OffsetValue
        {
            get => (int)GetValue(OffsetValueProperty);
            set => SetValue(OffsetValueProperty, value);
        }

        #endregion

        public ListParamsView()
        {
            InitializeComponent();
            // Bindings declared inside the grid read this control's own properties, such as
            // OffsetValue, rather than an outside data context.
            grid.DataContext = this;
        }

        /// <summary>
        /// Return turns an empty text box into "0" and drops keyboard focus. Every key, Return
        /// included, is then passed to the numeric-only input filter.
        /// </summary>
        private void OnPreviewTextInput(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var txtBox = sender as TextBox;
                if (txtBox.Text == "") txtBox.Text = "0";
                Keyboard.ClearFocus();
            }

            InputRestriction.AllowNumericInputOnly(sender, e);
        }
    }
}
