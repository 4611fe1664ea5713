// Stand-in for the Pulse physiology engine's enumerations (Pulse, Pulse.CDM): only the members
// the SDK names.
namespace Pulse
{
    public enum eModelType
    {
        HumanAdultVentilationMechanics
    }
}

namespace Pulse.CDM
{
    public enum eSwitch
    {
        Off,
        On
    }

    public enum ePatient_Sex
    {
        Male
    }

    // The SDK reads inhale and exhale states by these names (VentLoopsBuilder) and waits for the holds.
    public enum eBreathState
    {
        EquipmentInitiatedInhale,
        EquipmentInitiatedExhale,
        PatientInitiatedInhale,
        PatientInitiatedExhale,
        InspiratoryHold,
        ExpiratoryHold
    }

    public enum eMechanicalVentilator_VolumeControlMode
    {
        AssistedControl
    }

    public enum eMechanicalVentilator_PressureControlMode
    {
        AssistedControl
    }

    public enum eDriverWaveform
    {
        Square,
        DescendingRamp,
        AscendingRamp
    }

    public enum eAppliedRespiratoryCycle
    {
        Inspiratory,
        Expiratory
    }

    public enum eMergeType
    {
        Replace
    }

    public enum eDefaultType
    {
        Zero
    }
}
