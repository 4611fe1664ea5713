/*
 * Three ventilation modes, numbered 0 to 2 in declared order.
 */
namespace AltaLor.SDK.DataModels.VirtualVentilator.VentModes{
    public enum ModeOfVentilationParameter {
        vc_ac,
        ac_pc,
        cpap_plus_ps
    }
}
