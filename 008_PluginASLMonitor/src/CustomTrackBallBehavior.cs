using Syncfusion.UI.Xaml.Charts;

namespace Plugin_ASLMonitor
{
    /// <summary>
    /// The monitor chart's trackball. VentMon moves it with ShowTrackBall to the time the cursor
    /// label shows.
    /// </summary>
    public class CustomTrackBallBehavior : ChartTrackBallBehavior
    {
    }
}
