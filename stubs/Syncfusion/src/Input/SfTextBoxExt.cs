// Stand-in for Syncfusion's SfTextBoxExt (Syncfusion.Windows.Controls.Input): a text box with
// auto-completion. As the text changes, SelectedItem becomes the first item of AutoCompleteSource
// whose text (the SearchItemPath property, else ToString) starts with the typed text, ignoring case,
// or null when none does; TextChanged handlers see the new SelectedItem.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Controls.Input
{
    public class SfTextBoxExt : TextBox
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(SfTextBoxExt),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AutoCompleteSourceProperty = DependencyProperty.Register(
            "AutoCompleteSource", typeof(IEnumerable), typeof(SfTextBoxExt), new PropertyMetadata(null));

        public static readonly DependencyProperty SearchItemPathProperty = DependencyProperty.Register(
            "SearchItemPath", typeof(string), typeof(SfTextBoxExt), new PropertyMetadata(null));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public IEnumerable AutoCompleteSource
        {
            get => (IEnumerable)GetValue(AutoCompleteSourceProperty);
            set => SetValue(AutoCompleteSourceProperty, value);
        }

        public string SearchItemPath
        {
            get => (string)GetValue(SearchItemPathProperty);
            set => SetValue(SearchItemPathProperty, value);
        }

        /// <summary>
        /// No suggestion drop-down opens in this stub: the first match becomes SelectedItem as the
        /// text changes. Syncfusion's SfTextBoxExt lists matching suggestions in a popup.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            SetCurrentValue(SelectedItemProperty, FindSuggestion(Text));
            base.OnTextChanged(e);
        }

        private object FindSuggestion(string text)
        {
            if (string.IsNullOrEmpty(text) || AutoCompleteSource == null)
            {
                return null;
            }
            foreach (object item in AutoCompleteSource)
            {
                if (ItemText(item).StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        private string ItemText(object item)
        {
            if (item == null) return "";
            var property = string.IsNullOrEmpty(SearchItemPath) ? null : item.GetType().GetProperty(SearchItemPath);
            object value = property == null ? item : property.GetValue(item);
            return value?.ToString() ?? "";
        }
    }
}
