// Test stand-in for the Windows registry, which .NET leaves unusable on Linux: the plug-ins read the
// device mode (HKCU\Software\AltaLor Medical\ALMSupport, "Mode") and 014 the connector's App Paths
// entry through these members. It holds no keys or values, as on a machine where the mode was never
// set and nothing is installed: each read gets its default ("ISL" for the mode), OpenSubKey gets null.
namespace Microsoft.Win32
{
    internal static class Registry
    {
        public static readonly RegistryKey CurrentUser = new RegistryKey();
        public static readonly RegistryKey LocalMachine = new RegistryKey();
    }

    internal sealed class RegistryKey : IDisposable
    {
        public RegistryKey CreateSubKey(string Subkey) => new RegistryKey();

        public RegistryKey CreateSubKey(string Subkey, bool Writable) => new RegistryKey();

        public RegistryKey OpenSubKey(string Name) => null;

        public object GetValue(string Name) => null;

        public object GetValue(string Name, object DefaultValue) => DefaultValue;

        public void Dispose() { }
    }
}
