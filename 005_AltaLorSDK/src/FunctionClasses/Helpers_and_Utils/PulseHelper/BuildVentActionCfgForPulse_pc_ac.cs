namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper;

using Pulse.CDM;
using AltaLor.SDK.DataModels.VirtualVentilator.VentModes;
using AltaLor.SDK.DataModels.VirtualVentilator.VentSettings;

/// <summary>
/// The static class `BuildVentActionCfgForPulse` generates and configures ventilator actions for Pulse based on the provided `ModeOfVentilationItem` and `VentSettingsData`.
/// It provides methods to create ventilator actions for different modes, such as volume-assist controlled mode (vc-ac).
/// </summary>
/// <remarks>
/// The main purpose of this class is to serve as a helper in configuring and setting parameters for mechanical ventilator actions. It encapsulates the logic for extracting information from input data, configuring and setting ventilator parameters, and handling special cases or ranges within Pulse.
/// By using this class, developers can efficiently generate and customize ventilator actions for different modes without needing to write extensive boilerplate code for each mode. The class abstracts the complexities of setting up ventilator actions, allowing developers to focus on high-level configuration and customization.
/// </remarks>
public static partial class BuildVentActionCfgForPulse
{
	/// <summary>
	/// 	Generates the ventilator action configuration for the assist-controlled pressure-controlled (ac-pc) mode
	/// </summary>
	/// <param name="targetMode"> The `targetMode` parameter represents the mode of ventilation that we are targeting. It is an object of type `ModeOfVentilationItem` </param>
	/// <param name="updatedVentSettingsData"> The `updatedVentSettingsData` parameter is an instance of the `VentSettingsData` class. It contains the updated ventilator settings data, </param>
	/// <returns> The method is returning an instance of the `SEMechanicalVentilatorPressureControl` class. </returns>
	public static SEMechanicalVentilatorPressureControl GenerateVentAction_ac_pc(ModeOfVentilationItem targetMode,
		VentSettingsData updatedVentSettingsData)
	{
		// The variable name says volume control, but this is a pressure-control action in
		// assisted-control mode.
		SEMechanicalVentilatorPressureControl mechanicalventilatorvolumecontrolTmp = new();
		mechanicalventilatorvolumecontrolTmp.SetConnection(eSwitch.On);
		mechanicalventilatorvolumecontrolTmp.SetMode(eMechanicalVentilator_PressureControlMode.AssistedControl);

		// Take the breath period from this call's rate, so the inspiratory time check does not depend on setting order.
		if (targetMode.listOfVentSettings.Contains(nameof(VentSettingParameters.respirationRate)))
		{
			_TotalPeriod = 60 / updatedVentSettingsData.GetVentSettingValueAndUnits(nameof(VentSettingParameters.respirationRate)).Item1;
		}

		foreach (string ventSetting in targetMode.listOfVentSettings)
		{
			(double, Unit) valueAndUnits = updatedVentSettingsData.GetVentSettingValueAndUnits(ventSetting);

			// Configure the item ..
			if (Enum.TryParse(ventSetting, out VentSettingParameters paramSetting))
			{
				switch (paramSetting)
				{
					case VentSettingParameters.fractionInspiredOxygen:
						mechanicalventilatorvolumecontrolTmp.GetFractionInspiredOxygen().SetValue(valueAndUnits.Item1);
						PeripheralHelper.Fio2 = valueAndUnits.Item1;
						break;
					case VentSettingParameters.inspiratoryTime:
						// Same clamp as the volume-control mode, using the shared _TotalPeriod.
						// Example: a 2 s period clamps 2.4 s to 1.99 s.
						if (_TotalPeriod <= valueAndUnits.Item1)
						{
							// Just force a value that is close to the total period
							double rounded = Math.Round(_TotalPeriod, 2);
							valueAndUnits.Item1 = rounded - 0.01;
						}
						mechanicalventilatorvolumecontrolTmp.GetInspiratoryPeriod().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as TimeUnit);
						// Kept apart from the volume-control inspiratory time, so each mode's rate
						// and slope checks use their own value.
						_Itime_acpc = valueAndUnits.Item1;
						break;
					case VentSettingParameters.peakInspiratoryPressure:
						// The PIP should not be lower than the PEEP??
						if (valueAndUnits.Item1 < _PEEPCurrentValue)
						{
							valueAndUnits.Item1 = _PEEPCurrentValue;
						}
						mechanicalventilatorvolumecontrolTmp.GetInspiratoryPressure().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as PressureUnit);
						break;
					case VentSettingParameters.respirationRate:
						// Breath period in seconds. Example: 12 breaths per minute gives 5 s.
						_TotalPeriod = 60 / valueAndUnits.Item1;
						// Example: an inspiratory time of 1.99 s gives 30.15 breaths, floored to
						// 30, so the period becomes 2 s.
						if (_TotalPeriod <= _Itime_acpc)
						{
							// Just force a value that is close to the inspiratory time
							var bpm = 60 / _Itime_acpc;
							var floorBpm = Math.Floor(bpm);
							valueAndUnits.Item1 = floorBpm;
							_TotalPeriod = 60 / floorBpm;
						}
						mechanicalventilatorvolumecontrolTmp.GetRespirationRate().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as FrequencyUnit);
						break;
					case VentSettingParameters.positiveEndExpiredPressure:
						mechanicalventilatorvolumecontrolTmp.GetPositiveEndExpiredPressure().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as PressureUnit);
						// Stored so the PIP check can keep PIP at or above PEEP.
						_PEEPCurrentValue = valueAndUnits.Item1;
						break;
					case VentSettingParameters.slope:

						// The Rise Time must also not be greater than the inspiratory period
						if (valueAndUnits.Item1 > _Itime_acpc)
						{
							valueAndUnits.Item1 = _Itime_acpc;
						}

						mechanicalventilatorvolumecontrolTmp.GetSlope().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as TimeUnit);
						break;
					case VentSettingParameters.inspirationPatientTriggerPressure:
						mechanicalventilatorvolumecontrolTmp.GetInspirationPatientTriggerPressure().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as PressureUnit);
						break;
					case VentSettingParameters.inspirationPatientTriggerFlow:
						mechanicalventilatorvolumecontrolTmp.GetInspirationPatientTriggerFlow().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as VolumePerTimeUnit);
						break;
					case VentSettingParameters.inspirationWaveform:
						// Optional. Used by DynamicCompliance. ENUM!
						mechanicalventilatorvolumecontrolTmp.SetInspirationWaveform(eDriverWaveform.AscendingRamp);
						break;
					default:
						throw new ArgumentException(ventSetting);
				}
			}
		}

		return mechanicalventilatorvolumecontrolTmp;
	}
}
