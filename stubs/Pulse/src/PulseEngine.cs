// Stand-in for the Pulse physiology engine (Pulse.PulseEngine): no physiology and no native
// library. It keeps the configuration, data requests, actions and time it is given, and PullData
// answers each data request as of the last time step (an action takes effect at the next step),
// from what it keeps: the last ventilator settings while the ventilator is connected, else the
// last respiratory mechanics; pressures, flow and volume follow the breath phase that the kept
// rate and times give. Values keep the units they were given.
using Pulse.CDM;

namespace Pulse
{
    public class PulseEngine
    {
        private const double TimeStep_s = 0.02;

        private readonly eModelType _modelType;
        private readonly string _dataDirectory;
        private SEPatientConfiguration? _patientConfiguration;
        private List<SEDataRequest> _dataRequests = new();
        private string? _logFilename;
        private double _time_s;
        private double[] _lastStep = new double[1];

        private Dictionary<string, double> _ventilator = new();
        private bool _ventilatorConnected;
        private double _ventilatorStart_s;
        private Dictionary<string, double> _mechanics = new();
        private bool _mechanicsActive;
        private double _mechanicsStart_s;
        private bool _hold;
        private eAppliedRespiratoryCycle _holdCycle;

        public PulseEngine(eModelType modelType, string dataDirectory)
        {
            _modelType = modelType;
            _dataDirectory = dataDirectory;
        }

        public static string Version() => "stand-in (no Pulse engine)";

        public static string Hash() => "stand-in";

        public bool InitializeEngine(SEPatientConfiguration patientConfiguration, SEDataRequestManager dataRequestManager)
        {
            _patientConfiguration = patientConfiguration;
            _dataRequests = dataRequestManager.GetDataRequests();
            _time_s = 0;
            _lastStep = Step();
            return true;
        }

        public void SetLogFilename(string filename)
        {
            _logFilename = filename;
            Log($"{_modelType} stand-in, data directory {_dataDirectory}, {_patientConfiguration?.GetPatient().Sex} patient, requests: {string.Join(", ", _dataRequests)}");
        }

        public double GetTimeStep_s() => TimeStep_s;

        public bool AdvanceTimeStep() => AdvanceTime_s(TimeStep_s);

        public bool AdvanceTime_s(double seconds)
        {
            _time_s += seconds;
            _lastStep = Step();
            return true;
        }

        public bool ProcessAction(SEAction action)
        {
            switch (action)
            {
                case SEMechanicalVentilatorMode mode:
                    _ventilator = mode.Values();
                    _ventilatorConnected = mode.Kept<eSwitch>("Connection") == eSwitch.On;
                    _ventilatorStart_s = _time_s;
                    break;
                case SEMechanicalVentilatorHold hold:
                    _hold = hold.Kept<eSwitch>("State") == eSwitch.On;
                    _holdCycle = hold.Kept<eAppliedRespiratoryCycle>("AppliedRespiratoryCycle");
                    break;
                case SERespiratoryMechanicsConfiguration configuration:
                    // eMergeType.Replace: the new settings replace the kept ones; unset values read as zero.
                    _mechanics = configuration.GetSettings().Values();
                    _mechanicsActive = configuration.GetSettings().Kept<eSwitch>("Active") == eSwitch.On;
                    _mechanicsStart_s = _time_s;
                    break;
                default:
                    return false;
            }
            Log(action.ToString());
            return true;
        }

        /// <summary>
        /// The simulation time in seconds, then one value per data request, in request order, as
        /// computed at the last time step.
        /// </summary>
        public double[] PullData() => (double[])_lastStep.Clone();

        private double[] Step()
        {
            eBreathState state = BreathState();
            double[] data = new double[_dataRequests.Count + 1];
            data[0] = _time_s;
            for (int i = 0; i < _dataRequests.Count; i++)
            {
                data[i + 1] = Value(_dataRequests[i].GetPropertyName(), state);
            }
            return data;
        }

        private double Value(string name, eBreathState state)
        {
            bool inspiring = state is eBreathState.EquipmentInitiatedInhale or eBreathState.PatientInitiatedInhale;
            bool inflated = inspiring || state == eBreathState.InspiratoryHold;
            double peep = Kept("PositiveEndExpiredPressure");
            double pip = Kept("InspiratoryPressure") > 0 ? Kept("InspiratoryPressure") : peep + Kept("DeltaPressureSupport");
            switch (name)
            {
                case "BreathState": return (double)state;
                case "AirwayPressure": return inflated ? pip : peep;
                case "PeakInspiratoryPressure": return pip;
                case "PositiveEndExpiratoryPressure": return peep;
                case "InspiratoryFlow": return inspiring ? Kept("Flow") : 0;
                case "TotalLungVolume": return inflated ? Kept("TidalVolume") : 0;
                case "InspiratoryTidalVolume":
                case "ExpiratoryTidalVolume": return Kept("TidalVolume");
                default: return Kept(name);
            }
        }

        /// <summary>
        /// A kept value by name: the ventilator's while it is connected, else the patient mechanics'; zero when unset.
        /// </summary>
        private double Kept(string name)
        {
            Dictionary<string, double> source = _ventilatorConnected ? _ventilator : _mechanics;
            return source.TryGetValue(name, out double value) ? value : 0;
        }

        private eBreathState BreathState()
        {
            if (_hold)
                return _holdCycle == eAppliedRespiratoryCycle.Inspiratory ? eBreathState.InspiratoryHold : eBreathState.ExpiratoryHold;

            if (_ventilatorConnected && Kept("RespirationRate") > 0)
            {
                double period = 60 / Kept("RespirationRate");
                double inspiration = Kept("InspiratoryPeriod") > 0 ? Kept("InspiratoryPeriod") : period / 3;
                return (_time_s - _ventilatorStart_s) % period < inspiration ? eBreathState.EquipmentInitiatedInhale : eBreathState.EquipmentInitiatedExhale;
            }

            if (_mechanicsActive)
            {
                double inspiration = Kept("InspiratoryRiseTime") + Kept("InspiratoryHoldTime") + Kept("InspiratoryReleaseTime");
                double period = inspiration + Kept("InspiratoryToExpiratoryPauseTime") + Kept("ExpiratoryRiseTime")
                    + Kept("ExpiratoryHoldTime") + Kept("ExpiratoryReleaseTime") + Kept("ResidueTime");
                if (period > 0 && (_time_s - _mechanicsStart_s) % period < inspiration)
                    return eBreathState.PatientInitiatedInhale;
            }
            return eBreathState.PatientInitiatedExhale;
        }

        private void Log(string line)
        {
            if (_logFilename != null)
                File.AppendAllText(_logFilename, $"[{_time_s:0.00} s] {line}{Environment.NewLine}");
        }
    }
}
