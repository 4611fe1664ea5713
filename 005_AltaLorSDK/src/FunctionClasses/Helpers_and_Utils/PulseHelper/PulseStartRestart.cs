using Pulse.CDM;
using static Pulse.CDM.SEDataRequest;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper
{
    /// <summary>
    /// DTO to form a request
    /// </summary>
    public class PulseEngineInitializationDTO
    {
        public Pulse.eModelType ModelType;

        public Pulse.CDM.ePatient_Sex ModelSex;

        public string? LogFilename;

        public string? SerializedStateFile;

        /// <summary>
        /// Tuples are model name, request type, request name and unit; only the name and unit reach
        /// the created request.
        /// </summary>
        public List<(string, string, string, Unit)> ScalarRequests;

        public List<(string, string, string, Unit)> WaveformRequests;
    }
    /// <summary>
    /// GeneratePulseEngineInstance - provide initialization info and get back a Pulse instance.
    /// </summary>
    public static class PulseStartRestart
    {
        /// <summary>
        /// Create an engine instance.
        /// </summary>
        /// <returns>PulseEngine</returns>
        private static Pulse.PulseEngine InitializeAdultPatientVentilationPulseEngine(Pulse.eModelType modelType)
        {
            // Engine data files are looked up relative to the current directory.
            return new Pulse.PulseEngine(modelType, "./");
        }

        /// <summary>
        /// Helper method to keep patient init from being a lot of code clutter
        /// </summary>
        /// <param name="modelSex"></param>
        private static SEPatientConfiguration GenerateConfiguration(ePatient_Sex modelSex)
        {
            var patientCfg = new SEPatientConfiguration();
            patientCfg.GetPatient().SetSex(modelSex);
            return patientCfg;
        }


        /// <summary>
        /// Pulse functions demand that you give it a list of requests per run, scalar data requests
        /// Generating scalar data requests take up a lot of code space and would like to generalize some of the common scalar data requests
        /// </summary>
        /// <param name="scalarRequests"></param>
        /// <param name="waveformRequests"></param>
        private static SEDataRequestManager GenerateDataManager(
            List<(string modelName, string requestType, string requestName, Unit unitPair)> scalarRequests,
            List<(string modelName, string requestType, string requestName, Unit unitPair)> waveformRequests)
        {
            List<SEDataRequest> requests = GenerateDataRequestHelper(scalarRequests, waveformRequests);

            return new SEDataRequestManager(requests);
        }

        /// <summary>
        /// Scalar requests are polled at the same granularity as the engine itself.  Waveform requests are sampled at a much faster rate.
        /// </summary>
        /// <param name="scalarRequests"></param>
        /// <param name="waveformRequests"></param>
        /// <returns></returns>
        private static List<SEDataRequest> GenerateDataRequestHelper(
            List<(string modelName, string requestType, string requestName, Unit unitPair)> scalarRequests,
            List<(string modelName, string requestType, string requestName, Unit unitPair)> waveformRequests)
        {
            List<SEDataRequest> requests = new List<SEDataRequest>();
            // Deduplicates by model name, not request name, across both lists: a second request
            // with the same model name is dropped even if it asks for a different value.
            var reqSet = new HashSet<string>();
            foreach (var request in scalarRequests)
            {
                if (!reqSet.Contains(request.modelName))
                {
                    var newDataRequest = CreateMechanicalVentilatorDataRequest(request.requestName, request.unitPair);
                    requests.Add(newDataRequest);
                    reqSet.Add(request.modelName);
                }
            }

            // Waveform requests are built the same way as scalar ones, so both end up as
            // mechanical ventilator requests in one list, scalars first.
            foreach (var waveformRequest in waveformRequests)
            {
                if (!reqSet.Contains(waveformRequest.modelName))
                {
                    var newWaveformRequest = CreateMechanicalVentilatorDataRequest(waveformRequest.requestName, waveformRequest.unitPair);
                    requests.Add(newWaveformRequest);
                    reqSet.Add(waveformRequest.modelName);
                }
            }

            return requests;
        }


        /// <summary>
        /// Tells Pulse to generate a log after each simulation run.
        /// </summary>
        /// <param name="pulseEngine"></param>
        /// <param name="targetOutputFilename"></param>
        private static void SetPulseLogging(Pulse.PulseEngine pulseEngine, string targetOutputFilename)
        {
            // A failing log setup is only printed; the engine is still returned.
            try
            {
                pulseEngine.SetLogFilename(targetOutputFilename);
            }
            catch (Exception e)
            {
                Console.WriteLine($"No Pulse log set.  {e}");
            }
        }

        /// <summary>
        /// After starting the engine itself you have deliberate action to actually start the engine.  All of the requested output is ran.
        /// </summary>
        /// <param name="initializationInfo"></param>
        /// <exception cref="ArgumentException"></exception>
        public static (Pulse.PulseEngine, SEDataRequestManager drm) GeneratePulseEngineInstance(PulseEngineInitializationDTO initializationInfo)
        {
            // Only the adult ventilation mechanics model is accepted; anything else throws before
            // an engine is created.
            if (initializationInfo.ModelType != Pulse.eModelType.HumanAdultVentilationMechanics)
                throw new ArgumentException("Provided invalid patient model type.");
            var pulseEngine = InitializeAdultPatientVentilationPulseEngine(initializationInfo.ModelType);
            var pulsePatientCfg = GenerateConfiguration(initializationInfo.ModelSex);
            var generatedDataManager = GenerateDataManager(initializationInfo.ScalarRequests, initializationInfo.WaveformRequests);

            // A failed initialization is only printed, so callers receive an engine that may not
            // be usable.
            if (!pulseEngine.InitializeEngine(pulsePatientCfg, generatedDataManager))
            {
                Console.WriteLine($"Error Initializing Pulse!");
            }

            // Logging is set after initialization, so any log output from the initialization step
            // does not go to this file.
            SetPulseLogging(pulseEngine, initializationInfo.LogFilename);

            return (pulseEngine, generatedDataManager);
        }
    }
}
