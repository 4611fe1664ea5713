// Stand-in for PeltaBex, the connector program between the plug-ins and the lung device. It serves
// the plug-ins' named pipes with PipeConnector's wire format, keeps the module variables of a VR3
// file, the session state and, given a serial port, the device on it.
// Usage: PeltaBex VR3FILE [PORT]; it prints "ready" once the pipes are served and runs until killed.
namespace PeltaBex
{
    internal static class Program
    {
        private static readonly string[] PipeNames = { "ALSMonitor", "ASLLungModel", "ASLBreathEffort", "SessionControl", "QuickChoice" };

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PeltaBex VR3FILE [PORT]");
                return 1;
            }
            var connector = new Connector(Path.GetFullPath(args[0]), args.Length > 1 ? args[1] : null);
            foreach (string name in PipeNames)
            {
                connector.Serve(name);
            }
            Console.WriteLine("ready");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
