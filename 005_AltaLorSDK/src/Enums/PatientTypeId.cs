namespace AltaLor.SDK.Enums
{
    /// <summary>
    /// Patient type ids of the stored lung models that are not an age group (see
    /// LungModelControl.PatientType for those).
    /// </summary>
    public enum PatientTypeId
    {
        Obstructive = 4,
        Custom = 5
    }
}
