/*
 * Converts lung-model and spontaneous-breathing parameter lists, whose values are stored as
 * strings with unit labels, into one PulsePatientActionDTO for the Pulse engine.
 * BuildPatientActionDTO fills a new DTO in four passes: airway resistances, left and right
 * compliances, respiratory muscle pressures, then muscle timing. Each pass looks parameters up by
 * fixed names, parses the text to double and writes it in a fixed Pulse unit. Timing percentages
 * are turned into seconds using the breath period from the breathing rate, and the time left over
 * in the breath becomes the residue time. An unparsable value, a negative inspiratory pressure or
 * a unit label that fails its check raises ArgumentException.
 */
using AltaLor.SDK.DataModels;
using AltaLor.SDK.DTO;
using Pulse.CDM;
using static AltaLor.SDK.DataModels.LungModelData;
using static AltaLor.SDK.DataModels.SpontBreathData;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper;

public static class ExtractPatientActionForPulse
{
	/// <summary>
	/// Builds a complete patient action used by the Pulse module.
	/// </summary>
	/// <param name="lungModelData">The lung model data containing the settings.</param>
	/// <param name="spontBreathData">The spontaneous breath data containing the settings.</param>
	/// <returns>A complete patient action with all relevant settings.</returns>
	public static PulsePatientActionDTO BuildPatientActionDTO(LungModelData lungModelData, SpontBreathData spontBreathData)
	{
		// The four builders write separate parts of this DTO (Resistance, Compliance,
		// MusclePressure, Time). Their order matters only because an exception in an earlier
		// builder stops the later ones, and the half-filled DTO is never returned.
		PulsePatientActionDTO patientAction = new PulsePatientActionDTO();

		BuildPatientRespiratoryActionResistance(patientAction, lungModelData);
		BuildPatientRespiratoryActionCompliance(patientAction, lungModelData);
		BuildPatientRespiratoryActionMusclePressure(patientAction, spontBreathData);
		BuildPatientRespiratoryActionMuscleTimeData(patientAction, spontBreathData);
		return patientAction;
	}

	/// <summary>
	/// Looks up a lung-model entry by id through GetLungModelItemById and returns its name, parsed
	/// value and unit label. The label is passed on as text and not converted. double.TryParse
	/// without a culture argument uses the current culture's number format.
	/// </summary>
	private static (string, double, string) ExtractRelevantInfoFromVr3Param(List<LungModelParam> dataModel, string vr3Name)
	{
		(string, double, string) extractedInfoForPulse = new();
		var currentLungModelItem = GetLungModelItemById(dataModel, vr3Name);

		extractedInfoForPulse.Item1 = currentLungModelItem.Name;
		// A failed parse throws.
		if (!double.TryParse(currentLungModelItem.Value, out extractedInfoForPulse.Item2))
			throw new ArgumentException(currentLungModelItem.Value);
		extractedInfoForPulse.Item3 = currentLungModelItem.Unit;
		return extractedInfoForPulse;
	}

	/// <summary>
	/// Same as the id-based lookup, but it finds the entry through GetLungModelItemByNameId. The
	/// compliances are looked up this way, by their names such as "Left Compliance".
	/// </summary>
	private static (string, double, string) ExtractRelevantInfoFromNameIdParam(List<LungModelParam> dataModel, string vr3Name)
	{
		(string, double, string) extractedInfoForPulse = new();
		var currentLungModelItem = GetLungModelItemByNameId(dataModel, vr3Name);

		extractedInfoForPulse.Item1 = currentLungModelItem.Name;
		if (!double.TryParse(currentLungModelItem.Value, out extractedInfoForPulse.Item2))
			throw new ArgumentException(currentLungModelItem.Value);
		extractedInfoForPulse.Item3 = currentLungModelItem.Unit;
		return extractedInfoForPulse;
	}

	/// <summary>
	/// Sets the resistances for the lung components.
	/// </summary>
	/// <param name="patientAction">The patient action to set the resistance on.</param>
	/// <param name="lungModelData">The lung model data containing the resistance parameters.</param>
	private static void BuildPatientRespiratoryActionResistance(PulsePatientActionDTO patientAction, LungModelData lungModelData)
	{
		// All six airway resistances are found by id and written in cmH2O·s/L. The entry's unit
		// label is never checked here, so each number is taken as that unit whatever its label
		// says.
		string currentVr3Parameter = "";
		(string ParameterName, double extractedvalue, string unit) extractedInfoForPulse;
		var currentLungModel = lungModelData.LungModel;
		PressureTimePerVolumeUnit desiredPressureTimePerVolumeUnit = PressureTimePerVolumeUnit.cmH2O_s_Per_L;

		currentVr3Parameter = "r_trachea_in";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentLungModel, currentVr3Parameter);
		patientAction.Resistance.UpperInspiratoryResistance = new(extractedInfoForPulse.Item2, desiredPressureTimePerVolumeUnit);
 
		currentVr3Parameter = "r_trachea_out";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentLungModel, currentVr3Parameter);
		patientAction.Resistance.UpperExpiratoryResistance = new(extractedInfoForPulse.Item2,
			desiredPressureTimePerVolumeUnit);


		currentVr3Parameter = "r_left_in";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentLungModel, currentVr3Parameter);
		patientAction.Resistance.LeftInspiratoryResistance = new(extractedInfoForPulse.Item2,
			desiredPressureTimePerVolumeUnit);

		currentVr3Parameter = "r_left_out";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentLungModel, currentVr3Parameter);
		patientAction.Resistance.LeftExpiratoryResistance = new(extractedInfoForPulse.Item2,
			desiredPressureTimePerVolumeUnit);


		currentVr3Parameter = "r_right_in";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentLungModel, currentVr3Parameter);
		patientAction.Resistance.RightInspiratoryResistance = new(extractedInfoForPulse.Item2,
			desiredPressureTimePerVolumeUnit);

		currentVr3Parameter = "r_right_out";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentLungModel, currentVr3Parameter);
		patientAction.Resistance.RightExpiratoryResistance = new(extractedInfoForPulse.Item2,
			desiredPressureTimePerVolumeUnit);
	}

	/// <summary>
	/// Sets the compliances for the lung components.
	/// </summary>
	/// <param name="patientAction">The patient action to set the compliances on.</param>
	/// <param name="lungModelData">The lung model data containing the compliance parameters.</param>
	private static void BuildPatientRespiratoryActionCompliance(PulsePatientActionDTO patientAction, LungModelData lungModelData)
	{
		string currentVr3Parameter = "";
		(string ParameterName, double extractedValue, string unit) extractedInfoForPulse;
		var currentLungModel = lungModelData.LungModel;
		VolumeUnit diseredVolumeUnit = VolumeUnit.mL;
		VolumePerPressureUnit desiredVolumePerPressureUnit = VolumePerPressureUnit.mL_Per_cmH2O;

		// Volume of compliance where the first point of the volume modifiation curve is applied
		// The set compliance is therefore applied from negative infinity.
		// Hack: Use infinity for Begin and End Volume.
		currentVr3Parameter = "Left Compliance";
		// The parsed value goes to Pulse in mL/cmH2O, and the entry's own unit label is not
		// checked.
		extractedInfoForPulse = ExtractRelevantInfoFromNameIdParam(currentLungModel, currentVr3Parameter);
		patientAction.Compliance.LeftBeginVolume = new(double.NegativeInfinity, diseredVolumeUnit);
		patientAction.Compliance.LeftEndVolume = new(double.PositiveInfinity, diseredVolumeUnit);
		patientAction.Compliance.LeftCompliance =new(extractedInfoForPulse.extractedValue, desiredVolumePerPressureUnit);


		// Volume of compliance where the first point of the volume modifiation curve is applied
		currentVr3Parameter = "Right Compliance";
		extractedInfoForPulse = ExtractRelevantInfoFromNameIdParam(currentLungModel, currentVr3Parameter);
		// The right lung gets the same open volume range as the left, so both lungs receive one
		// constant compliance over all volumes.
		patientAction.Compliance.RightBeginVolume = new(double.NegativeInfinity, diseredVolumeUnit);
		patientAction.Compliance.RightEndVolume = new(double.PositiveInfinity, diseredVolumeUnit);
		patientAction.Compliance.RightCompliance  = new(extractedInfoForPulse.extractedValue, desiredVolumePerPressureUnit);
	}

	/// <summary>
	/// Sets the spontaneous breathing pressures for the patient.
	/// </summary>
	/// <param name="patientAction">The patient action to set the pressures on.</param>
	/// <param name="spontBreathData">The spontaneous breath data containing the pressure parameters.</param>
	private static void BuildPatientRespiratoryActionMusclePressure(PulsePatientActionDTO patientAction, SpontBreathData spontBreathData)
	{
		string currentVr3Parameter = "";
		(string ParameterName, double extractedValue, string unit) extractedInfoForPulse;
		var currentSpontBreath = spontBreathData.SpontBreath;

		PressureUnit desiredPressureUnit = PressureUnit.cmH2O;

		// spont_insp_pressure must be a non-negative magnitude. For example, 8 is written as -8
		// cmH2O, 0 becomes -0, and any negative value throws instead of being passed through.
		currentVr3Parameter = "spont_insp_pressure";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);

		if (extractedInfoForPulse.extractedValue >= 0)
		{
			double correctedValue = extractedInfoForPulse.extractedValue * -1;
			// -1 because it will be converted within Pulse for the pleural cavity inspiration pressure
			// Hint: This is very interesting: 
			// while PIP is THE counter-argument to the WIP, when it comes to the spontaneously generated negative pressure,
			// it is used as a simple -1 conversion since the pleural cavity "treats" pressures differently.
			patientAction.MusclePressure.InspiratoryPeakPressure = new(correctedValue, desiredPressureUnit);
		} else if (extractedInfoForPulse.extractedValue < 0)
		{
			throw new ArgumentException(extractedInfoForPulse.extractedValue.ToString());
		}


		currentVr3Parameter = "spont_exp_pressure";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		// The expiratory peak pressure is written as read, with no sign change and no range check,
		// in cmH2O.
		patientAction.MusclePressure.ExpiratoryPeakPressure = new(extractedInfoForPulse.extractedValue, desiredPressureUnit);
	}

	/// <summary>
	/// Overload for spontaneous-breath entries, found by id through GetSpontBreathItemById. It
	/// parses the value the same way as the lung-model helpers and returns the name, value and unit
	/// label.
	/// </summary>
	private static (string, double, string) ExtractRelevantInfoFromVr3Param(List<SpontBreathParam> dataModel, string vr3Name)
	{
		(string, double, string) extractedInfoForPulse = new();
		var currentSpontBreathItem = GetSpontBreathItemById(dataModel, vr3Name);

		extractedInfoForPulse.Item1 = currentSpontBreathItem.Name;
		// An unparsable value throws.
		if (!double.TryParse(currentSpontBreathItem.Value, out extractedInfoForPulse.Item2))
			throw new ArgumentException(currentSpontBreathItem.Value);
		extractedInfoForPulse.Item3 = currentSpontBreathItem.Unit;
		return extractedInfoForPulse;
	}

	/// <summary>
	/// Converts breathing_rate from breaths per minute to seconds per breath. For example, 15 BPM
	/// gives (1/15)*60 = 4 s. Every percentage-based timing in the muscle time data is scaled by
	/// this period.
	/// </summary>
	private static double GetBreathTimeInSeconds(List<SpontBreathParam> dataModel)
	{
		// Get the breath time
		string currentVr3Parameter = "breathing_rate";
		(string ParameterName, double extractedValue, string unit) extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(dataModel, currentVr3Parameter);

		// Calculate 60BPM / value
		if (extractedInfoForPulse.unit.Contains("BPM"))
			return (1 / extractedInfoForPulse.extractedValue) * 60;
		// Contains is an ordinal, case-sensitive check, so a label without the exact text "BPM"
		// (for example "bpm") ends up here and throws.
		throw new ArgumentException(extractedInfoForPulse.unit);
	}

	/// <summary>
	/// Returns the part of the breath that the seven phases do not cover. For example, a 4 s breath
	/// minus phases that add up to 3.4 s leaves 0.6 s. If the phases fill or overrun the breath, or
	/// add up to zero or less, the 0.1 s fallback is used, so the result is always positive.
	/// </summary>
	private static double GetResidualTimeInSeconds(double BreathTime_s,
		double InspiratoryRiseTime, double InspiratoryHoldTime, double InspiratoryReleaseTime,
		double InspiratoryToExpiratoryPauseTime,
		double ExpiratoryRiseTime, double ExpiratoryHoldTime, double ExpiratoryReleaseTime)
	{
		double estimatedResidualTime_s = BreathTime_s - (InspiratoryRiseTime + InspiratoryHoldTime + InspiratoryReleaseTime + InspiratoryToExpiratoryPauseTime + ExpiratoryRiseTime + ExpiratoryHoldTime + ExpiratoryReleaseTime);
		if (estimatedResidualTime_s < BreathTime_s && estimatedResidualTime_s > 0)
			return estimatedResidualTime_s;
		return .1; // Default residual time of 100ms
	}

	/// <summary>
	/// Splits timing into two kinds. insp_rise, insp_hold, insp_release and exp_rise are plain
	/// seconds and need "(s)" in their unit label. spont_pause_percent, exp_release and exp_hold
	/// are percentages of the breath period. The breath period is read first because every
	/// percentage needs it.
	/// </summary>
	private static void BuildPatientRespiratoryActionMuscleTimeData(PulsePatientActionDTO patientAction, SpontBreathData spontBreathData)
	{
		string currentVr3Parameter = "";
		(string ParameterName, double extractedValue, string unit) extractedInfoForPulse;
		var currentSpontBreath = spontBreathData.SpontBreath;

		TimeUnit desiredTimeUnit = TimeUnit.s;
		// Get the breath time
		double BreathTime_s =
			GetBreathTimeInSeconds(currentSpontBreath);

		currentVr3Parameter = "insp_rise";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		double InspiratoryRiseTime = extractedInfoForPulse.extractedValue;
		// A label without "(s)" throws before this phase is written. Phases already set on the DTO
		// stay set, but the exception stops BuildPatientActionDTO.
		if (extractedInfoForPulse.unit.Contains("(s)"))
			patientAction.Time.InspiratoryRiseTime = new(InspiratoryRiseTime, desiredTimeUnit);
		else
			throw new ArgumentException(extractedInfoForPulse.unit);


		currentVr3Parameter = "insp_hold";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		double InspiratoryHoldTime = extractedInfoForPulse.extractedValue;
		if (extractedInfoForPulse.unit.Contains("(s)"))
			patientAction.Time.InspiratoryHoldTime = new(InspiratoryHoldTime, desiredTimeUnit);
		else
			throw new ArgumentException(extractedInfoForPulse.unit);
		
		currentVr3Parameter = "insp_release";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		double InspiratoryReleaseTime = extractedInfoForPulse.extractedValue;
		if (extractedInfoForPulse.unit.Contains("(s)"))
			patientAction.Time.InspiratoryReleaseTime = new(InspiratoryReleaseTime, desiredTimeUnit);
		else
			throw new ArgumentException(extractedInfoForPulse.unit);

		currentVr3Parameter = "spont_pause_percent";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		if (!extractedInfoForPulse.unit.Contains("percent"))
			throw new ArgumentException(extractedInfoForPulse.unit);
		// For example, 10 percent of a 4 s breath gives a 0.4 s pause between inspiration and
		// expiration.
		double SpontPausePercent = extractedInfoForPulse.extractedValue / 100;
		double SpontPauseTimeS = SpontPausePercent * BreathTime_s;

		patientAction.Time.InspiratoryToExpiratoryPauseTime = new(SpontPauseTimeS, desiredTimeUnit);


		currentVr3Parameter = "exp_rise";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		double ExpiratoryRiseTime = extractedInfoForPulse.extractedValue;
		// exp_rise is only read and checked here. It is written after the expiratory release time
		// is known, because what goes to Pulse is exp_rise minus that release.
		if (!extractedInfoForPulse.unit.Contains("(s)"))
			throw new ArgumentException(extractedInfoForPulse.unit);

		currentVr3Parameter = "exp_release";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		if (!extractedInfoForPulse.unit.Contains("percent"))
			throw new ArgumentException(extractedInfoForPulse.unit);
		double ExpiratoryReleasePercent = extractedInfoForPulse.extractedValue / 100;
		double ExpiratoryReleaseTimeS = ExpiratoryReleasePercent * BreathTime_s;
		// For example, exp_rise 1.0 s and exp_release 10 percent of a 4 s breath (0.4 s) give an
		// expiratory rise of 0.6 s and a release of 0.4 s. Rise plus release together still span
		// the exp_rise value.
		double ExpiratoryRiseTime_Substracted_Release = ExpiratoryRiseTime - ExpiratoryReleaseTimeS;

		patientAction.Time.ExpiratoryRiseTime = new(ExpiratoryRiseTime_Substracted_Release, desiredTimeUnit);
		patientAction.Time.ExpiratoryReleaseTime = new(ExpiratoryReleaseTimeS, desiredTimeUnit);


		currentVr3Parameter = "exp_hold";
		extractedInfoForPulse = ExtractRelevantInfoFromVr3Param(currentSpontBreath, currentVr3Parameter);
		if (!extractedInfoForPulse.unit.Contains("percent"))
			throw new ArgumentException(extractedInfoForPulse.unit);
		// exp_hold is a percentage of the breath too. For example, 5 percent of 4 s gives 0.2 s.
		double ExpiratoryHoldPercent = extractedInfoForPulse.extractedValue / 100;
		double ExpiratoryHoldTimeS = ExpiratoryHoldPercent * BreathTime_s;

		patientAction.Time.ExpiratoryHoldTime = new(ExpiratoryHoldTimeS, desiredTimeUnit);

		// The residue is computed from the values actually written, including the reduced
		// expiratory rise. The phases plus the residue therefore add up to the breath period
		// unless the 0.1 s fallback applies.
		double ResidueTime = GetResidualTimeInSeconds(BreathTime_s, InspiratoryRiseTime, InspiratoryHoldTime, InspiratoryReleaseTime, SpontPauseTimeS,
			ExpiratoryRiseTime_Substracted_Release, ExpiratoryHoldTimeS, ExpiratoryReleaseTimeS);

		patientAction.Time.ResidueTime = new(ResidueTime, desiredTimeUnit);
	}
}
