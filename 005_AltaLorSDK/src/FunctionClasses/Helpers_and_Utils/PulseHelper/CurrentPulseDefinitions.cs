/*
 * Creates a Pulse engine set up for the adult ventilation-mechanics model of a male patient. The
 * engine starts from a serialized state file, and the scalar and waveform requests come from
 * VentPatientMechanicsBase.StartupInfo. A second method prints the engine's version and hash to
 * the console.
 */
namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper;

using Pulse;
using Pulse.CDM;
using AltaLor.SDK.DataModels.VirtualVentilator;
using VentPatientMechanicsBase = AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;

public static class CurrentPulseDefinitions
{
	public static (PulseEngine, SEDataRequestManager) GenerateNewPulseEngineInstance_DefaultPatient_VentilationOnly()
	{
		// This initializes everything, including the driver. Otherwise, StateInitialize breaks apparently
		PulseEngineInitializationDTO dto = new PulseEngineInitializationDTO();
		dto.ModelType = eModelType.HumanAdultVentilationMechanics;
		dto.ModelSex = ePatient_Sex.Male;
		dto.LogFilename = "pulse.log";
		dto.SerializedStateFile = "./states/StandardMale@0s.json";
		// The request lists are read from the shared StartupInfo when this runs, so the data the
		// engine reports follows whatever those lists hold at that moment.
		dto.ScalarRequests = VentPatientMechanicsBase.StartupInfo.PatientMechanicRequests;
		dto.WaveformRequests = VentPatientMechanicsBase.StartupInfo.PatientMechanicWaveformRequests;
		// Returns the engine paired with its data request manager, both produced by
		// PulseStartRestart from this DTO.
		return PulseStartRestart.GeneratePulseEngineInstance(dto);
	}

	/// <summary>
	///     Logs the version and hash of the Pulse Engine.
	/// </summary>
	public static void LogPulseVersion()
	{
		Console.WriteLine("Using Pulse version " + PulseEngine.Version() + "-" + PulseEngine.Hash());
	}
}
