// Stand-in for HorizontalToggleSwitch of the third-party ToggleSwitch WPF library: a button that
// flips a plain bool IsChecked on each click before running its Command, drawn as a sliding switch.
using System.Windows;
using System.Windows.Controls.Primitives;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace ToggleSwitch
{
    public class HorizontalToggleSwitch : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(HorizontalToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static HorizontalToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HorizontalToggleSwitch),
                new FrameworkPropertyMetadata(typeof(HorizontalToggleSwitch)));
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// Flips the state first, so Click handlers and the Command (with its CommandParameter)
        /// see the new value.
        /// </summary>
        protected override void OnClick()
        {
            SetCurrentValue(IsCheckedProperty, !IsChecked);
            base.OnClick();
        }
    }
}
