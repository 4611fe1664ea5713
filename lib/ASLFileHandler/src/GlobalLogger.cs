using System.Globalization;

namespace ASLFileHandler
{
    /// <summary>
    /// The plug-ins' shared log: each call appends one line, "time [Source] Message", to
    /// ASLPlugins.log in the temp folder. A line that cannot be written (the file held by another
    /// process) is dropped, so logging never fails its caller.
    /// </summary>
    public static class GlobalLogger
    {
        private static readonly object sync = new object();

        public static string LogFile { get; } = Path.Combine(Path.GetTempPath(), "ASLPlugins.log");

        public static void Log(string Source, string Message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + Source + "] " + Message + Environment.NewLine;
            lock (sync)
            {
                try
                {
                    File.AppendAllText(LogFile, line);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            }
        }
    }
}
