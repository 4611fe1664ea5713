/*
 * Applies user ventilator and patient interactions to a Pulse engine, each under a lock object
 * supplied by the caller. A new mode's settings become a mode-specific ventilator action, which is
 * sent to the engine, written to a text file and kept in a static field. Standby calls later
 * resend that stored action with its connection switched off or on. Patient respiratory mechanics
 * go to the engine as one replacing configuration. The hold methods use a shared connection flag
 * to decide whether to hold, run the engine until it reports the hold state, and return the
 * rounded plateau pressure as JSON.
 */
using Pulse;
using AltaLor.SDK.DataModels.VirtualVentilator.VentModes;
using AltaLor.SDK.DataModels.VirtualVentilator.VentSettings;
using AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;
using AltaLor.SDK.DTO;
using Pulse.CDM;
using static Pulse.CDM.SEDataRequest;
using System.Text.Json;
using Newtonsoft.Json;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper
{   
    /// <summary>
    /// Methods to apply the standard interaction that a user might have with the system
    /// </summary>
    public static class PulseInput
    {
        /// <summary>
        /// The last action sent for each mode, kept so that SetStandbyMode can resend it. These
        /// fields are static, so every engine passed to this class shares them.
        /// </summary>
        static SEMechanicalVentilatorVolumeControl mv_VolumeControl;
        static SEMechanicalVentilatorPressureControl mv_PressureControl;
        static SEMechanicalVentilatorContinuousPositiveAirwayPressure mv_CPAP;
        /// <summary>
        /// Connection state carried by the last ventilator mode action sent to the engine.
        /// </summary>
        static bool mv_Connected;
        /// <summary>
        /// Takes in a ventilator setting and sets it in Pulse. May throw an exception if the provided mode is not supported (yet bad practice)
        /// </summary>
        /// <param name="targetModeObject">The ventilation mode to apply</param>
        /// <param name="updatedVentSettingsData">The ventilator settings to apply for the mode</param>
        /// <exception cref="System.ArgumentException"></exception>
        public static void UserNewVentAction(Pulse.PulseEngine pulseEngine, object pulseLock, ModeOfVentilationItem targetModeObject, VentSettingsData updatedVentSettingsData)
        {
            // Every engine call in this class runs inside pulseLock, so it cannot interleave with
            // other code that takes the same lock on this engine.
            lock(pulseLock)
            {
                // Only three mode ids are handled. Any other id throws ArgumentException with the
                // id as its message, and nothing is sent to the engine.
                switch (targetModeObject._id)
                {
                    case ModeOfVentilationParameter.vc_ac:
                        //Volume control mode
                        SEMechanicalVentilatorVolumeControl vc = BuildVentActionCfgForPulse.GenerateVentAction_vc_ac(targetModeObject, updatedVentSettingsData);
                        pulseEngine.ProcessAction(vc);
                        // Switching to a new mode leaves the other modes' stored actions in place,
                        // so a later standby call for an old mode can still resend that mode's
                        // action.
                        mv_VolumeControl = vc;
                        // Sending any mode action marks the ventilator connected, and the hold
                        // methods check this flag.
                        mv_Connected = true;
                        // Each mode change overwrites the same file in the working directory,
                        // whichever mode it is.
                        File.WriteAllText("PulseLastVentAction.txt", vc.ToString());
                        break;
                    case ModeOfVentilationParameter.ac_pc:
                        //Pressure control mode
                        SEMechanicalVentilatorPressureControl pc = BuildVentActionCfgForPulse.GenerateVentAction_ac_pc(targetModeObject, updatedVentSettingsData);
                        pulseEngine.ProcessAction(pc);
                        mv_PressureControl = pc;
                        mv_Connected = true;
                        File.WriteAllText("PulseLastVentAction.txt", pc.ToString());
                        break;
                    case ModeOfVentilationParameter.cpap_plus_ps:
                        //CPAP and pressure support control mode
                        SEMechanicalVentilatorContinuousPositiveAirwayPressure cpap = BuildVentActionCfgForPulse.GenerateVentAction_cpap_plus_ps(targetModeObject, updatedVentSettingsData);
                        pulseEngine.ProcessAction(cpap);
                        mv_CPAP = cpap;
                        mv_Connected = true;
                        File.WriteAllText("PulseLastVentAction.txt", cpap.ToString());
                        break;
                    default:
                        throw new ArgumentException(targetModeObject._id.ToString());
                }
            }
            
        }

        public static void UserNewPatientAction(Pulse.PulseEngine pulseEngine, object pulseLock, PulsePatientActionDTO patientAction)
        {
            lock (pulseLock)
            {
                SERespiratoryMechanicsConfiguration patientResMechCfg = new SERespiratoryMechanicsConfiguration();
                // Replace makes this configuration replace the engine's current respiratory
                // mechanics settings rather than merge with them.
                patientResMechCfg.SetMergeType(eMergeType.Replace);

                var sERMW = patientResMechCfg.GetSettings();
                sERMW.SetActive(eSwitch.On);
                // The Zero default type is used for values the builders below do not set.
                sERMW.SetDefaultType(eDefaultType.Zero);

                // Each builder fills one group of values from the DTO into the same settings
                // object. The complete configuration is processed only after all four have run.
                BuildPatientActionCfgForPulse.BuildPatientRespiratoryActionResistance(sERMW, patientAction);
                BuildPatientActionCfgForPulse.BuildPatientRespiratoryActionCompliance(sERMW, patientAction);
                BuildPatientActionCfgForPulse.BuildPatientRespiratoryActionMusclePressure(sERMW, patientAction);
                BuildPatientActionCfgForPulse.BuildPatientRespiratoryActionMuscleTimeData(sERMW, patientAction);

                pulseEngine.ProcessAction(patientResMechCfg);
                // Like the ventilator action, the last patient action overwrites a single text
                // file.
                File.WriteAllText("PulseLastPatientAction.txt", patientResMechCfg.ToString());
            }
        }

        /// <summary>
        /// Set the mode to be turned off.
        /// </summary>
        /// <param name="pulseEngine"></param>
        /// <param name="ventMode"></param>
        /// <param name="isStandby"></param>
        /// <exception cref="ArgumentException"></exception>
        public static void SetStandbyMode(Pulse.PulseEngine pulseEngine, object pulseLock, string ventMode, bool isStandby)
        {
            lock (pulseLock)
            {
                // Here the mode is matched by name as a string, whereas UserNewVentAction switches
                // on the enum id.
                switch (ventMode)
                {
                    case "vc_ac":
                        // If no action was ever sent for this mode, nothing is sent and
                        // mv_Connected keeps its value.
                        if (mv_VolumeControl != null)
                        {
                            if (isStandby)
                            {
                                // This changes the stored action itself, so any later resend of it
                                // carries this connection state.
                                mv_VolumeControl.SetConnection(eSwitch.Off);
                            }
                            else
                            {
                                mv_VolumeControl.SetConnection(eSwitch.On);
                            }
                            pulseEngine.ProcessAction(mv_VolumeControl);
                            // A single flag serves all modes, so putting any mode with a stored
                            // action on standby makes both hold methods return "Hold not
                            // performed".
                            mv_Connected = !isStandby;
                        }
                        break;
                    case "ac_pc":
                        if (mv_PressureControl != null)
                        {
                            if (isStandby)
                            {
                                mv_PressureControl.SetConnection(eSwitch.Off);
                            }
                            else
                            {
                                mv_PressureControl.SetConnection(eSwitch.On);
                            }
                            pulseEngine.ProcessAction(mv_PressureControl);
                            mv_Connected = !isStandby;
                        }
                        break;
                    case "cpap_plus_ps":
                        if (mv_CPAP != null)
                        {
                            if (isStandby)
                            {
                                mv_CPAP.SetConnection(eSwitch.Off);
                            }
                            else
                            {
                                mv_CPAP.SetConnection(eSwitch.On);
                            }
                            pulseEngine.ProcessAction(mv_CPAP);
                            mv_Connected = !isStandby;
                        }
                        break;
                    default:
                        // An unknown name throws, but a known mode with no stored action does
                        // nothing at all.
                        throw new ArgumentException(ventMode);
                }
            }
        }


        /// <summary>
        /// Returns a serialized HoldOutput. After a hold it holds the rounded plateau pressure and
        /// an empty message; when no hold is requested or mv_Connected is false, it holds pressure
        /// 0 and "Hold not performed".
        /// </summary>
        public static string PerformInspiratoryHold(Pulse.PulseEngine pulseEngine, object pulseLock, bool performInspiratoryHold)
        {
            lock (pulseLock)
            {
                HoldOutput output = new HoldOutput();
                if (performInspiratoryHold)
                {
                    // mv_Connected starts false, so a hold is refused until a mode action has been
                    // sent.
                    if (!mv_Connected)
                    {
                        return JsonConvert.SerializeObject(new HoldOutput { pressureValue = 0, message = "Hold not performed" });
                    }
                    double[] corePulseOutput = pulseEngine.PullData();
                    // PullData returns doubles, so BreathState is cast to int and then to the
                    // enum, and the enum names are compared.
                    string currentState = Enum.GetName(typeof(eBreathState), (eBreathState)(int)corePulseOutput[(int)eData.BreathState]);
                    string desiredState = Enum.GetName(typeof(eBreathState), eBreathState.InspiratoryHold);

                    SEMechanicalVentilatorHold hold = new SEMechanicalVentilatorHold();
                    hold.SetAppliedRespiratoryCycle(eAppliedRespiratoryCycle.Inspiratory);
                    hold.SetState(eSwitch.On);
                    // The hold is requested first. The loop then simulates 1 s per step until the
                    // engine reports InspiratoryHold.
                    pulseEngine.ProcessAction(hold);

                    while (currentState != desiredState)
                    {
                        pulseEngine.AdvanceTime_s(1.0);
                        corePulseOutput = pulseEngine.PullData();
                        currentState = Enum.GetName(typeof(eBreathState), (eBreathState)(int)corePulseOutput[(int)eData.BreathState]);
                    }

                    // The hold lasts another 3 simulated seconds and is then released. The
                    // pressure is read from the data pulled after the release is processed.
                    pulseEngine.AdvanceTime_s(3.0);
                    hold.SetState(eSwitch.Off);
                    pulseEngine.ProcessAction(hold);
                    corePulseOutput = pulseEngine.PullData();
                    double pressureValue = corePulseOutput[(int)eData.PlateauPressure_cmH2O];
                    // Rounds to a whole number with midpoints away from zero: 22.5 becomes 23 and
                    // 22.4 becomes 22.
                    pressureValue = Math.Round(pressureValue, MidpointRounding.AwayFromZero);
                    output = new HoldOutput { pressureValue = pressureValue, message = "" };
                }
                else
                {
                    
                    output = new HoldOutput { pressureValue = 0, message = "Hold not performed" };

                }
                return JsonConvert.SerializeObject(output); ;
            }
        }

        /// <summary>
        /// Follows the same steps as PerformInspiratoryHold, using the expiratory cycle and waiting
        /// for ExpiratoryHold, and it also reports PlateauPressure_cmH2O.
        /// </summary>
        public static string PerformExpiratoryHold(Pulse.PulseEngine pulseEngine, object pulseLock, bool performExpiratoryHold)
        {
            lock (pulseLock)
            {   
                HoldOutput output = new HoldOutput();
                if (performExpiratoryHold)
                {
                    if (!mv_Connected)
                    {
                        // When disconnected, this method returns the same message as the
                        // inspiratory method.
                        return JsonConvert.SerializeObject(new HoldOutput { pressureValue = 0, message = "Hold not performed" });
                    }
                    double[] corePulseOutput = pulseEngine.PullData();
                    string currentState = Enum.GetName(typeof(eBreathState), (eBreathState)(int)corePulseOutput[(int)eData.BreathState]);
                    string desiredState = Enum.GetName(typeof(eBreathState), eBreathState.ExpiratoryHold);

                    SEMechanicalVentilatorHold hold = new SEMechanicalVentilatorHold();
                    hold.SetAppliedRespiratoryCycle(eAppliedRespiratoryCycle.Expiratory);
                    hold.SetState(eSwitch.On);
                    pulseEngine.ProcessAction(hold);

                    while (currentState != desiredState)
                    {
                        pulseEngine.AdvanceTime_s(1.0);
                        corePulseOutput = pulseEngine.PullData();
                        currentState = Enum.GetName(typeof(eBreathState), (eBreathState)(int)corePulseOutput[(int)eData.BreathState]);
                    }

                    pulseEngine.AdvanceTime_s(3.0);
                    hold.SetState(eSwitch.Off);
                    pulseEngine.ProcessAction(hold);
                    corePulseOutput = pulseEngine.PullData();
                    double pressureValue = corePulseOutput[(int)eData.PlateauPressure_cmH2O];
                    pressureValue = Math.Round(pressureValue, MidpointRounding.AwayFromZero);
                    output = new HoldOutput { pressureValue = pressureValue, message = "" };
                }
                else
                {

                    // When no hold is requested, the pressure is still 0, but the message differs
                    // from the one for the disconnected case.
                    output = new HoldOutput { pressureValue = 0, message = "Cannot perform Hold during Patient Initated Breath" };
                }
                return JsonConvert.SerializeObject(output);
            }
        }

    }
}
