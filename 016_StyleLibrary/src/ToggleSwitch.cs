/*
 * Extends CheckBox with two string dependency properties, ToggledText and UntoggledText, whose
 * defaults are "Toggled" and "Untoggled".
 */
using System.Windows;
using System.Windows.Controls;

namespace StyleLibrary
{
    public class ToggleSwitch : CheckBox
    {
        public static readonly DependencyProperty ToggledTextProperty =
            DependencyProperty.Register("ToggledText", typeof(string), typeof(ToggleSwitch), new PropertyMetadata("Toggled"));

        public static readonly DependencyProperty UntoggledTextProperty =
            DependencyProperty.Register("UntoggledText", typeof(string), typeof (ToggleSwitch), new PropertyMetadata("Untoggled"));

        public string ToggledText
        {
            get => (string)this.GetValue(ToggledTextProperty);
            set => SetValue(ToggledTextProperty, value);
        }

        public string UntoggledText
        {
            get => (string)this.GetValue(UntoggledTextProperty); 
            set => this.SetValue(UntoggledTextProperty, value);
        }

        static ToggleSwitch()
        {
            // Overriding the default style key makes WPF look up a default style keyed by
            // ToggleSwitch instead of reusing CheckBox's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }
    }
}
