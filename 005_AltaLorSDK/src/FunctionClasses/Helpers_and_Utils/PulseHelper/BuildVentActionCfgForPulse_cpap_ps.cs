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
	/// 	Generates the ventilator action configuration for the CPAP to be combined with the (P6) pressure support (see SOP)
	/// </summary>
	/// <param name="targetMode"> The `targetMode` parameter represents the mode of ventilation that we are targeting. It is an object of type `ModeOfVentilationItem` </param>
	/// <param name="updatedVentSettingsData"> The `updatedVentSettingsData` parameter is an instance of the `VentSettingsData` class. It contains the updated ventilator settings data, </param>
	/// <returns> The method is returning an instance of the `SEMechanicalVentilatorContinuousPositiveAirwayPressure` class. </returns>
	public static SEMechanicalVentilatorContinuousPositiveAirwayPressure GenerateVentAction_cpap_plus_ps(ModeOfVentilationItem targetMode,
		VentSettingsData updatedVentSettingsData)
	{
		// No mode is set and no timing values are cross-checked here. The slope is passed through
		// unclamped.
		SEMechanicalVentilatorContinuousPositiveAirwayPressure mechanicalventilatorcontinuouspositiveairwaypressureTmp = new();
		mechanicalventilatorcontinuouspositiveairwaypressureTmp.SetConnection(eSwitch.On);

		// Settings are applied in list order, and the last occurrence of a duplicate wins. Names
		// that do not parse as VentSettingParameters are skipped.
		foreach (string ventSetting in targetMode.listOfVentSettings)
		{
			(double, Unit) valueAndUnits = updatedVentSettingsData.GetVentSettingValueAndUnits(ventSetting);

			// Configure the item ..
			if (Enum.TryParse(ventSetting, out VentSettingParameters paramSetting))
			{
				switch (paramSetting)
				{
					case VentSettingParameters.fractionInspiredOxygen:
						mechanicalventilatorcontinuouspositiveairwaypressureTmp.GetFractionInspiredOxygen().SetValue(valueAndUnits.Item1);
						// FiO2 is mirrored to PeripheralHelper here, as in the other modes.
						PeripheralHelper.Fio2 = valueAndUnits.Item1;
						break;
					case VentSettingParameters.deltaPressureSupport:
						mechanicalventilatorcontinuouspositiveairwaypressureTmp.GetDeltaPressureSupport().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as PressureUnit);
						break;
					case VentSettingParameters.positiveEndExpiredPressure:
						mechanicalventilatorcontinuouspositiveairwaypressureTmp.GetPositiveEndExpiredPressure().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as PressureUnit);
						break;
					case VentSettingParameters.slope:
						mechanicalventilatorcontinuouspositiveairwaypressureTmp.GetSlope().SetValue(valueAndUnits.Item1, valueAndUnits.Item2 as TimeUnit);
						break;
					default:
						// Any parsed setting other than these four, such as a rate or an
						// inspiratory time, throws.
						throw new ArgumentException(ventSetting);
				}
			}
		}

		return mechanicalventilatorcontinuouspositiveairwaypressureTmp;
	}
}
