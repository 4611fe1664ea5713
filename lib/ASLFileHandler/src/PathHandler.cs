using System.Runtime.Versioning;
using Microsoft.Win32;

namespace ASLFileHandler
{
    /// <summary>
    /// The simulator's install folder, read from the App Paths entry for PeltaBex.exe; model files
    /// are looked up in its vars\scenarios folder.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class PathHandler
    {
        private static string path;

        /// <summary>
        /// Read from the registry by Init, or on first use when Init was not called.
        /// </summary>
        public static string Path
        {
            get
            {
                if (path == null)
                    Init();
                return path;
            }
        }

        public static void Init()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\PeltaBex.exe"))
                path = key.GetValue("PATH").ToString();
        }
    }
}
