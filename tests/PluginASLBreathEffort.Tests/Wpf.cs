// Test stand-ins for the WPF types 010's view model names, so its source runs on Linux: the rate
// dial's control (a UserControl in the plug-in, which Simple's constructor hands over; here none is
// made) and the message box; and the WPF namespaces its usings name.
namespace System.Windows
{
    internal static class MessageBox
    {
        public static void Show(string Text) => Console.WriteLine(Text);
    }
}

namespace System.Windows.Media.Effects { }

namespace System.Windows.Controls { }

namespace Plugin_ASLBreathEffort
{
    public class RadialSlider
    {
        public RadialSliderProperties viewmodel;
    }
}
