
/*
 * Three breath kinds; MECHANICAL is first, so it equals 0 and is the default value.
 */
namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing{
    public enum BreathType { MECHANICAL, SPONTANEOUS, PATIENT_TRIGGERED } ;
}
