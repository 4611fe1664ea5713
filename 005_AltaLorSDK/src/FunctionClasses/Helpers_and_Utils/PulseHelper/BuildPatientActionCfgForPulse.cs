/*
 * Copies patient respiratory-mechanics values from a PulsePatientActionDTO onto a Pulse
 * SERespiratoryMechanics object. There is one method each for airway resistances, left and right
 * compliance curves, muscle pressures and muscle timing. Each value arrives as a (magnitude, unit)
 * tuple. When PulseManager.Pulse_UseSampleData is set, the magnitude is replaced by a healthy
 * sample setting or by 0.0, and the DTO's unit is kept. Except in the compliance method, a value
 * is written only when it passes its guard, so a skipped field keeps whatever the mechanics object
 * already held.
 */
using Pulse.CDM;
using Pulse;
using AltaLor.SDK.DataModels.VirtualVentilator.SampleData.Healthy_VC_AC;
using AltaLor.SDK.DTO;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper
{
    // Inside the namespace, so it wins over the namespace AltaLor.SDK.Settings.
    using Settings = AltaLor.SDK.DataModels.VirtualVentilator.SampleData.Healthy_VC_AC.Settings;

    public static class BuildPatientActionCfgForPulse
    {
        /// <summary>
        /// All six resistances follow one pattern: take the DTO tuple, swap in the sample magnitude
        /// in sample mode, and write only a magnitude above zero. A 0 or negative entry therefore
        /// leaves that resistance on mechanics unchanged.
        /// </summary>
        public static void BuildPatientRespiratoryActionResistance(SERespiratoryMechanics mechanics, PulsePatientActionDTO patientAction)
        {
            // The sample settings are loaded on every call, even when Pulse_UseSampleData is false
            // and they go unused.
            Settings healthySettings = new Healthy_VC_AC_ImportedData().GetPatientSettings();

            (double,PressureTimePerVolumeUnit) upperInspiratoryResistance = patientAction.Resistance.UpperInspiratoryResistance;
            // The tuple is a value-type copy, so overwriting Item1 changes only this local and not
            // patientAction; Item2, the unit, still comes from the DTO.
            if (PulseManager.Pulse_UseSampleData) upperInspiratoryResistance.Item1 = healthySettings.UpperInspiratoryResistance.ScalarPressureTimePerVolume.Value;
            // The magnitude and the unit are written together by SetValue, so the sample magnitude
            // is paired with whatever unit the DTO supplied.
            if (upperInspiratoryResistance.Item1 > 0) mechanics.GetUpperInspiratoryResistance().SetValue(upperInspiratoryResistance.Item1, upperInspiratoryResistance.Item2);

            (double, PressureTimePerVolumeUnit) upperExpiratoryResistance = patientAction.Resistance.UpperExpiratoryResistance;
            if (PulseManager.Pulse_UseSampleData) upperExpiratoryResistance.Item1 = healthySettings.UpperExpiratoryResistance.ScalarPressureTimePerVolume.Value;
            if (upperExpiratoryResistance.Item1 > 0) mechanics.GetUpperExpiratoryResistance().SetValue(upperExpiratoryResistance.Item1, upperExpiratoryResistance.Item2);

            (double, PressureTimePerVolumeUnit) leftInspiratoryResistance = patientAction.Resistance.LeftInspiratoryResistance;
            if (PulseManager.Pulse_UseSampleData) leftInspiratoryResistance.Item1 = healthySettings.LeftInspiratoryResistance.ScalarPressureTimePerVolume.Value;
            if (leftInspiratoryResistance.Item1 > 0) mechanics.GetLeftInspiratoryResistance().SetValue(leftInspiratoryResistance.Item1, leftInspiratoryResistance.Item2);

            (double, PressureTimePerVolumeUnit) leftExpiratoryResistance = patientAction.Resistance.LeftExpiratoryResistance;
            if (PulseManager.Pulse_UseSampleData) leftExpiratoryResistance.Item1 = healthySettings.LeftExpiratoryResistance.ScalarPressureTimePerVolume.Value;
            if (leftExpiratoryResistance.Item1 > 0) mechanics.GetLeftExpiratoryResistance().SetValue(leftExpiratoryResistance.Item1, leftExpiratoryResistance.Item2);

            (double, PressureTimePerVolumeUnit) rightInspiratoryResistance = patientAction.Resistance.RightInspiratoryResistance;
            if (PulseManager.Pulse_UseSampleData) rightInspiratoryResistance.Item1 = healthySettings.RightInspiratoryResistance.ScalarPressureTimePerVolume.Value;
            if (rightInspiratoryResistance.Item1 > 0) mechanics.GetRightInspiratoryResistance().SetValue(rightInspiratoryResistance.Item1, rightInspiratoryResistance.Item2);

            (double, PressureTimePerVolumeUnit) rightExpiratoryResistance = patientAction.Resistance.RightExpiratoryResistance;
            if (PulseManager.Pulse_UseSampleData) rightExpiratoryResistance.Item1 = healthySettings.RightExpiratoryResistance.ScalarPressureTimePerVolume.Value;
            if (rightExpiratoryResistance.Item1 > 0) mechanics.GetRightExpiratoryResistance().SetValue(rightExpiratoryResistance.Item1, rightExpiratoryResistance.Item2);
        }

        /// <summary>
        /// Unlike the other methods, nothing here is guarded. AddConstantSegment is called on both
        /// curves on every call, and zero compliances or volumes are written as given.
        /// </summary>
        public static void BuildPatientRespiratoryActionCompliance(SERespiratoryMechanics mechanics, PulsePatientActionDTO patientAction)
        {
            Settings healthySettings = new Healthy_VC_AC_ImportedData().GetPatientSettings();
            #region Left Compliance
            (double, VolumeUnit) leftBeginVolume = patientAction.Compliance.LeftBeginVolume;
            (double, VolumeUnit) leftEndVolume = patientAction.Compliance.LeftEndVolume;
            (double, VolumePerPressureUnit) leftCompliance = patientAction.Compliance.LeftCompliance;
            // Sample mode replaces only the compliance, taken from the first segment of the
            // sample's left curve; the begin and end volumes still come from the DTO.
            if (PulseManager.Pulse_UseSampleData) leftCompliance.Item1 = healthySettings.LeftComplianceCurve.Segment[0].ConstantSegment.Compliance.ScalarVolumePerPressure.Value;

            // The left and right curves are built the same way, each from its own three DTO
            // tuples.
            SECurve leftComplianceCurve = mechanics.GetLeftComplianceCurve();
            SESegmentConstant temp1 = leftComplianceCurve.AddConstantSegment();
            temp1.GetBeginVolume().SetValue(leftBeginVolume.Item1, leftBeginVolume.Item2);
            temp1.GetEndVolume().SetValue(leftEndVolume.Item1, leftEndVolume.Item2);
            temp1.GetCompliance().SetValue(leftCompliance.Item1, leftCompliance.Item2);
            #endregion

            #region Right Compliance
            (double, VolumeUnit) rightBeginVolume = patientAction.Compliance.RightBeginVolume;
            (double, VolumeUnit) rightEndVolume = patientAction.Compliance.RightEndVolume;
            (double, VolumePerPressureUnit) rightCompliance = patientAction.Compliance.RightCompliance;
            if (PulseManager.Pulse_UseSampleData) rightCompliance.Item1 = healthySettings.RightComplianceCurve.Segment[0].ConstantSegment.Compliance.ScalarVolumePerPressure.Value;

            SECurve rightComplianceCurve = mechanics.GetRightComplianceCurve();
            SESegmentConstant temp2 = rightComplianceCurve.AddConstantSegment();
            temp2.GetBeginVolume().SetValue(rightBeginVolume.Item1, rightBeginVolume.Item2);
            temp2.GetEndVolume().SetValue(rightEndVolume.Item1, rightEndVolume.Item2);
            temp2.GetCompliance().SetValue(rightCompliance.Item1, rightCompliance.Item2);
        }
        #endregion
        /// <summary>
        /// Both pressures are guarded with != 0.0 rather than &gt; 0, so negative magnitudes are
        /// passed through; only exactly zero is skipped.
        /// </summary>
        public static void BuildPatientRespiratoryActionMusclePressure(SERespiratoryMechanics mechanics, PulsePatientActionDTO patientAction)
        {
            Settings healthySettings = new Healthy_VC_AC_ImportedData().GetPatientSettings();

            (double, PressureUnit) inspiratoryPeakPressure = patientAction.MusclePressure.InspiratoryPeakPressure;
            if (PulseManager.Pulse_UseSampleData) inspiratoryPeakPressure.Item1 = healthySettings.InspiratoryPeakPressure.ScalarPressure.Value;
            if (inspiratoryPeakPressure.Item1 != 0.0) mechanics.GetInspiratoryPeakPressure().SetValue(inspiratoryPeakPressure.Item1, inspiratoryPeakPressure.Item2);

            (double, PressureUnit) expiratoryPeakPressure = patientAction.MusclePressure.ExpiratoryPeakPressure;
            // In sample mode the expiratory peak is forced to 0.0, which the guard below then
            // skips, so the mechanics keeps its previous expiratory peak pressure.
            if (PulseManager.Pulse_UseSampleData) expiratoryPeakPressure.Item1 = 0.0;
            if (expiratoryPeakPressure.Item1 != 0.0) mechanics.GetExpiratoryPeakPressure().SetValue(expiratoryPeakPressure.Item1, expiratoryPeakPressure.Item2);
        }

        /// <summary>
        /// In sample mode only inspiratory rise, inspiratory release and inspiratory-to-expiratory
        /// pause take sample values. The other five are forced to 0.0 and therefore not written.
        /// Outside sample mode, any time with a magnitude above zero is copied with its DTO unit.
        /// </summary>
        public static void BuildPatientRespiratoryActionMuscleTimeData(SERespiratoryMechanics mechanics, PulsePatientActionDTO patientAction)
        {
            Settings healthySettings = new Healthy_VC_AC_ImportedData().GetPatientSettings();
            #region MuscleTimeData         

            (double, TimeUnit) inspiratoryRiseTime = patientAction.Time.InspiratoryRiseTime;
            if (PulseManager.Pulse_UseSampleData) inspiratoryRiseTime.Item1 = healthySettings.InspiratoryRiseTime.ScalarTime.Value;
            if (inspiratoryRiseTime.Item1 > 0) mechanics.GetInspiratoryRiseTime().SetValue(inspiratoryRiseTime.Item1, inspiratoryRiseTime.Item2);

            (double, TimeUnit) inspiratoryHoldTime = patientAction.Time.InspiratoryHoldTime;
            // Forcing 0.0 here means the hold time is skipped by the > 0 guard rather than written
            // as zero.
            if (PulseManager.Pulse_UseSampleData) inspiratoryHoldTime.Item1 = 0.0;
            if (inspiratoryHoldTime.Item1 > 0) mechanics.GetInspiratoryHoldTime().SetValue(inspiratoryHoldTime.Item1, inspiratoryHoldTime.Item2);

            (double, TimeUnit) inspiratoryReleaseTime = patientAction.Time.InspiratoryReleaseTime;
            if (PulseManager.Pulse_UseSampleData) inspiratoryReleaseTime.Item1 = healthySettings.InspiratoryReleaseTime.ScalarTime.Value;
            if (inspiratoryReleaseTime.Item1 > 0) mechanics.GetInspiratoryReleaseTime().SetValue(inspiratoryReleaseTime.Item1, inspiratoryReleaseTime.Item2);

            (double, TimeUnit) InspiratoryToExpiratoryPauseTime = patientAction.Time.InspiratoryToExpiratoryPauseTime;
            if (PulseManager.Pulse_UseSampleData) InspiratoryToExpiratoryPauseTime.Item1 = healthySettings.InspiratoryToExpiratoryPauseTime.ScalarTime.Value;
            if (InspiratoryToExpiratoryPauseTime.Item1 > 0) mechanics.GetInspiratoryToExpiratoryPauseTime().SetValue(InspiratoryToExpiratoryPauseTime.Item1, InspiratoryToExpiratoryPauseTime.Item2);

            (double, TimeUnit) expiratoryRiseTime = patientAction.Time.ExpiratoryRiseTime;
            if (PulseManager.Pulse_UseSampleData) expiratoryRiseTime.Item1 = 0.0;
            if (expiratoryRiseTime.Item1 > 0) mechanics.GetExpiratoryRiseTime().SetValue(expiratoryRiseTime.Item1, expiratoryRiseTime.Item2);

            (double, TimeUnit) expiratoryHoldTime = patientAction.Time.ExpiratoryHoldTime;
            if (PulseManager.Pulse_UseSampleData) expiratoryHoldTime.Item1 = 0.0;
            if (expiratoryHoldTime.Item1 > 0) mechanics.GetExpiratoryHoldTime().SetValue(expiratoryHoldTime.Item1, expiratoryHoldTime.Item2);

            (double, TimeUnit) expiratoryReleaseTime = patientAction.Time.ExpiratoryReleaseTime;
            if (PulseManager.Pulse_UseSampleData) expiratoryReleaseTime.Item1 = 0.0;
            if (expiratoryReleaseTime.Item1 > 0) mechanics.GetExpiratoryReleaseTime().SetValue(expiratoryReleaseTime.Item1, expiratoryReleaseTime.Item2);

            (double, TimeUnit) residueTime = patientAction.Time.ResidueTime;
            if (PulseManager.Pulse_UseSampleData) residueTime.Item1 = 0.0;
            if (residueTime.Item1 > 0) mechanics.GetResidueTime().SetValue(residueTime.Item1, residueTime.Item2);
        }
        #endregion
    }
}
