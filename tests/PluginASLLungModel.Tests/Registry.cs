// Test stand-in for the Windows registry, which .NET leaves null on Linux: the plug-in reads the
// device mode (HKCU\Software\AltaLor Medical\ALMSupport, "Mode") through these members. The key
// holds no values, as on a machine where the mode was never set, so each read gets its default.
namespace Microsoft.Win32
{
    internal static class Registry
    {
        public static readonly RegistryKey CurrentUser = new RegistryKey();
    }

    internal sealed class RegistryKey : IDisposable
    {
        public RegistryKey CreateSubKey(string Subkey, bool Writable) => new RegistryKey();

        public object GetValue(string Name, object DefaultValue) => DefaultValue;

        public void Dispose() { }
    }
}
