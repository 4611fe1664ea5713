/*
 * Twelve ventilator setting keys, numbered 0 to 11 in declared order, so reordering the members
 * changes the integer value of each one.
 */
using AltaLor.SDK.DataModels.VirtualVentilator.VentModes;

namespace AltaLor.SDK.DataModels.VirtualVentilator.VentSettings{
    public enum VentSettingParameters{
        tidalVolume,
        inspiratoryTime,
        respirationRate,
        positiveEndExpiredPressure,
        flow,
        fractionInspiredOxygen,
        peakInspiratoryPressure,
        deltaPressureSupport,
        slope,
        inspirationPatientTriggerFlow,
        inspirationPatientTriggerPressure,
        inspirationWaveform
    }
}
