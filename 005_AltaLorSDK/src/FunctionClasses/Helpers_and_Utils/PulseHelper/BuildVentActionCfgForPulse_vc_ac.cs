namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper;

using Pulse;
using Pulse.CDM;
using AltaLor.SDK.DataModels.VirtualVentilator.VentModes;
using AltaLor.SDK.DataModels.VirtualVentilator.VentSettings;
using AltaLor.SDK.DataModels.VirtualVentilator.SampleData.Healthy_VC_AC;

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
	/// Holds the last PEEP set by the pressure-control builder, so a later peak inspiratory
	/// pressure in the same or a later call can be raised to at least this value.
	/// </summary>
	private static double _PEEPCurrentValue = 0;

	/// <summary>
	/// Shared across calls and modes: each call takes _TotalPeriod from its own rate before the
	/// settings are applied, and the inspiratory-time cases read it.
	/// </summary>
	private static double _Itime_acvc = 0, _Itime_acpc = 0, _TotalPeriod = 0;

	/// <summary>
	/// 	Generates a ventilator action configuration for Pulse based on the provided `ModeOfVentilationItem` and `VentSettingsData`.
	/// </summary>
	/// <param name="targetMode"> The `targetMode` parameter represents the mode of ventilation that the generated ventilator action should be configured for. </param>
	/// <param name="updatedVentSettingsData"> The updatedVentSettingsData parameter is an object that represents the updated ventilator settings data. It contains the settings and values for various ventilator parameters. </param>
	/// <returns> The method is returning a `SEMechanicalVentilatorVolumeControl` object. </returns>
	public static SEMechanicalVentilatorVolumeControl GenerateVentAction_vc_ac(ModeOfVentilationItem targetMode,
		VentSettingsData updatedVentSettingsData)
	{
		SEMechanicalVentilatorVolumeControl mechanicalventilatorvolumecontrolTmp = new();
		mechanicalventilatorvolumecontrolTmp.SetConnection(eSwitch.On);
		mechanicalventilatorvolumecontrolTmp.SetMode(eMechanicalVentilator_VolumeControlMode.AssistedControl);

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
					case VentSettingParameters.tidalVolume:
						mechanicalventilatorvolumecontrolTmp.GetTidalVolume().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as VolumeUnit);
						break;
					case VentSettingParameters.inspiratoryTime:
						// Keeps the inspiratory time below the breath period. Example: 20 breaths
						// per minute gives a 3 s period, so an inspiratory time of 3.5 s becomes
						// 2.99 s. When no rate was seen yet, _TotalPeriod is 0 and the
						// clamp is skipped.
						if (_TotalPeriod > 0 && _TotalPeriod <= valueAndUnits.Item1)
						{
							// Just force a value that is close to the total period
							double rounded = Math.Round(_TotalPeriod, 2);
							valueAndUnits.Item1 = rounded - 0.01;
						}
						mechanicalventilatorvolumecontrolTmp.GetInspiratoryPeriod().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as TimeUnit);
						// Stored so a rate or slope processed later can be checked against this
						// inspiratory time.
						_Itime_acvc = valueAndUnits.Item1;
						break;
					case VentSettingParameters.respirationRate:
						// Breath period in seconds. A rate of 0 gives infinity here, which skips
						// the clamp.
						_TotalPeriod = 60 / valueAndUnits.Item1;
						// If the period would not exceed the inspiratory time, the rate is lowered
						// to the whole breaths per minute that fit. Example: an inspiratory time
						// of 2.5 s gives 24, so the period becomes 2.5 s.
						if (_TotalPeriod <= _Itime_acvc)
						{
							// Just force a value that is close to the inspiratory time
							var bpm = 60 / _Itime_acvc;
							var floorBpm = Math.Floor(bpm);
							valueAndUnits.Item1 = floorBpm;
							_TotalPeriod = 60 / floorBpm;
						}
						mechanicalventilatorvolumecontrolTmp.GetRespirationRate().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as FrequencyUnit);
						break;
					case VentSettingParameters.positiveEndExpiredPressure:
						mechanicalventilatorvolumecontrolTmp.GetPositiveEndExpiredPressure().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as PressureUnit);
						break;
					case VentSettingParameters.flow:
						mechanicalventilatorvolumecontrolTmp.GetFlow().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as VolumePerTimeUnit);
						break;
					case VentSettingParameters.fractionInspiredOxygen:
						mechanicalventilatorvolumecontrolTmp.GetFractionInspiredOxygen().SetValue(valueAndUnits.Item1);
						// Also publishes FiO2 to PeripheralHelper so it matches the value sent to
						// the engine.
						PeripheralHelper.Fio2 = valueAndUnits.Item1;
						break;
					case VentSettingParameters.inspirationPatientTriggerPressure:
						mechanicalventilatorvolumecontrolTmp.GetInspirationPatientTriggerPressure().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as PressureUnit);
						break;
					case VentSettingParameters.inspirationPatientTriggerFlow:
						mechanicalventilatorvolumecontrolTmp.GetInspirationPatientTriggerFlow()
							.SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as VolumePerTimeUnit);
						break;
					case VentSettingParameters.inspirationWaveform:
						// Optional. Used by DynamicCompliance. ENUM!
						mechanicalventilatorvolumecontrolTmp.SetInspirationWaveform(valueAndUnits.Item1 == 1 ? eDriverWaveform.Square : eDriverWaveform.DescendingRamp);
						break;
					case VentSettingParameters.slope:
						// The Rise Time must also not be greater than the inspiratory period
						if (valueAndUnits.Item1 > _Itime_acvc)
						{
							valueAndUnits.Item1 = _Itime_acvc;
						}

						mechanicalventilatorvolumecontrolTmp.GetSlope().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as TimeUnit);
						break;
					default:
						// Reached only for names that parse as VentSettingParameters but have no
						// case here. Names that do not parse are skipped without error.
						throw new ArgumentException(ventSetting);
				}
			}
		}

		// With sample data enabled, the settings built above are discarded and fixed test values
		// are returned instead.
		if (PulseManager.Pulse_UseSampleData) return TestCode.GenerateTest_normal_VC_AC();
		return mechanicalventilatorvolumecontrolTmp;
	}
}

/// <summary>
/// The class "TestCode" provides a method to generate test values for volume control and assist control modes.
/// </summary>
internal static class TestCode
{
	/// <summary>
	/// Builds a volume-control action from the imported healthy sample data, using unit strings
	/// parsed by the Pulse unit types. It sets no trigger, waveform or slope.
	/// </summary>
	public static SEMechanicalVentilatorVolumeControl GenerateTest_normal_VC_AC()
	{
		SEMechanicalVentilatorVolumeControl mechanicalventilatorvolumecontrolTmp = new();
		mechanicalventilatorvolumecontrolTmp.SetConnection(eSwitch.On);
		mechanicalventilatorvolumecontrolTmp.SetMode(eMechanicalVentilator_VolumeControlMode.AssistedControl);

		Healthy_VC_AC_ImportedData healthyData = new();
		Mechanicalventilatorvolumecontrol conditionalDataTest = healthyData.Get_normal_vc_ac_settings();

		mechanicalventilatorvolumecontrolTmp.GetTidalVolume().SetValue(conditionalDataTest.TidalVolume.ScalarVolume.Value,
			VolumeUnit.FromString(conditionalDataTest.TidalVolume.ScalarVolume.Unit));
		mechanicalventilatorvolumecontrolTmp.GetInspiratoryPeriod().SetValue(conditionalDataTest.InspiratoryPeriod.ScalarTime.Value,
			TimeUnit.FromString(conditionalDataTest.InspiratoryPeriod.ScalarTime.Unit));
		mechanicalventilatorvolumecontrolTmp.GetRespirationRate().SetValue(conditionalDataTest.RespirationRate.ScalarFrequency.Value,
			FrequencyUnit.FromString(conditionalDataTest.RespirationRate.ScalarFrequency.Unit));
		mechanicalventilatorvolumecontrolTmp.GetPositiveEndExpiredPressure().SetValue(conditionalDataTest.PositiveEndExpiredPressure.ScalarPressure.Value,
			PressureUnit.FromString(conditionalDataTest.PositiveEndExpiredPressure.ScalarPressure.Unit));
		mechanicalventilatorvolumecontrolTmp.GetFlow().SetValue(conditionalDataTest.Flow.ScalarVolumePerTime.Value,
			VolumePerTimeUnit.FromString(conditionalDataTest.Flow.ScalarVolumePerTime.Unit));
		mechanicalventilatorvolumecontrolTmp.GetFractionInspiredOxygen().SetValue(conditionalDataTest.FractionInspiredOxygen.Scalar0To1.Value);

		return mechanicalventilatorvolumecontrolTmp;
	}
}
