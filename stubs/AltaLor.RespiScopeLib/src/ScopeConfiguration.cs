// Stand-in for the RespiScope stethoscope library's scope finder (AltaLor.RespiScopeLib): a scope
// plugged in over USB shows as a removable drive.
namespace AltaLor.RespiScopeLib
{
    public static class ScopeConfiguration
    {
        public static DriveInfo[] LocateScopes()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Removable).ToArray();
        }
    }
}
