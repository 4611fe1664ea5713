namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing
{
    /// <summary>
    /// Numbered as the volume conversion setting (SettingsControl.ConditionsEnum); its ambient
    /// setting (AM = 3) is None, since measured volumes are already at ambient conditions.
    /// </summary>
    public enum VolumeConversionFactor : ushort { BTPS = 0, STPD, SPD_T20, None, ATPD };
}
