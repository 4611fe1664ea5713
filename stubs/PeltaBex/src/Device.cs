// Stand-in for PeltaBex (see Program.cs): the lung device on a serial port, driven through 012's
// Isl. Its samples go through the SDK's PipeLine; each batch becomes processed data
// (CreateProcessedData), handed on at 32 samples a second of the lung's time, and each finished
// breath its breath-by-breath values (BreathParsing, BreathByBreath).
using System.Globalization;
using AltaLor.Isl;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.DTO;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing;
using AltaLor.SDK.Handlers.Models;
using AltaLor.SDK.PipeLines;

namespace PeltaBex
{
    internal class Device
    {
        /// <summary>
        /// Volume change (mL) that opens or ends a breath, as PipeLine's; muscle pressure (cmH2O)
        /// that marks an effort.
        /// </summary>
        private const double VolumeThreshold = 4.0, EffortThreshold = 0.5;

        /// <summary>
        /// 30 s at the SDK's 2 ms sample period: samples older than that, with no breath found,
        /// are dropped.
        /// </summary>
        private const int MaxSamples = 15000;

        /// <summary>
        /// Samples a second of the lung's time that "filtered" subscribers get: the plug-ins' charts
        /// (their Settings.DisplayRate) give each sample a slot of 1/32 s.
        /// </summary>
        private const int DisplayRate = 32;

        /// <summary>
        /// The breath values the plug-ins name, and the SDK's names for them.
        /// </summary>
        private static readonly Dictionary<string, string> BreathValues = new Dictionary<string, string>
        {
            ["PPLAT"] = "Pplat", ["BreathRate"] = "Breath Rate (total)", ["TidalVolume"] = "Inspiratory Vt",
            ["PEEP"] = "PEEP", ["PIP"] = "Ppeak", ["PIF"] = "Peak Flow"
        };

        private readonly string port;
        private Isl isl;
        private PipeLine pipeline;
        private readonly List<ProcessedData> samples = new List<ProcessedData>();
        private int breaths;
        private long received;

        /// <summary>
        /// ("filtered", processed samples) or ("breath", one breath's values), by channel.
        /// </summary>
        public event Action<string, Dictionary<string, double[]>> Data;

        public Device(string Port)
        {
            port = Port;
        }

        public void Open()
        {
            isl = new Isl(new IslSerialPort(port));
            isl.LungDataReceived += Received;
            isl.Open();
            breaths = 0;
        }

        public void Close()
        {
            isl?.Dispose();
            isl = null;
        }

        /// <summary>
        /// The device starts its loop time again, so the processing starts again too.
        /// </summary>
        public void Start(Dictionary<string, ModuleData> Modules)
        {
            pipeline = new PipeLine(null);
            samples.Clear();
            received = 0;
            // The pipeline reads a sample every DataRate loop ticks (2 ms), as the SDK's Device sets.
            isl.SetDataRateDivider((int)pipeline.DataRate);
            isl.EnqueueModel(Model(Modules));
            isl.StartSimulation();
        }

        public void Update(Dictionary<string, ModuleData> Modules) => isl.EnqueueModel(Model(Modules));

        public void Stop() => isl.StopSimulation();

        /// <summary>
        /// The (lung_model) and (spont_breath) values as the device's lung model. The VR3 file holds
        /// each lung's elastance (cmH2O/L); the device takes compliances (mL/cmH2O).
        /// </summary>
        private static LungModel Model(Dictionary<string, ModuleData> Modules)
        {
            float lung(string name) => float.Parse(Modules["(lung_model)"].Variables[name].Value, CultureInfo.InvariantCulture);
            float spont(string name) => float.Parse(Modules["(spont_breath)"].Variables[name].Value, CultureInfo.InvariantCulture);
            bool flag(string name) => Convert.ToBoolean(Modules["(lung_model)"].Variables[name].Value);
            var model = new LungModel
            {
                RTracheaIn = lung("r_trachea_in"),
                RTracheaOut = flag("in_equal_out_parameters") ? lung("r_trachea_in") : lung("r_trachea_out"),
                RLeftIn = lung("r_left_in"), RLeftOut = lung("r_left_out"),
                RRightIn = lung("r_right_in"), RRightOut = lung("r_right_out")
            };
            float left = 1000 / lung("c_left_s0_a1");
            model.SetCompliances(left, flag("one_compartment") ? left : 1000 / lung("c_right_s0_a1"));
            model.EffortProfile = new BreathProfileGenerator
            {
                InspPressure = spont("spont_insp_pressure"), ExpPressure = spont("spont_exp_pressure"),
                InspRise = (byte)spont("insp_rise"), InspHold = (byte)spont("insp_hold"), InspRelease = (byte)spont("insp_release"),
                ExpRise = (byte)spont("exp_rise"), ExpHold = (byte)spont("exp_hold"), ExpRelease = (byte)spont("exp_release"),
                Pause = (byte)spont("spont_pause_percent"), Rate = spont("breathing_rate")
            }.PressureProfile;
            return model;
        }

        private void Received(object sender, Isl.LungDataReceivedEventArgs e)
        {
            pipeline.Process(e.Data, isl.Model).Wait();
            List<RawData> batch = pipeline.Analyser.GetRawData().Result;
            if (batch == null) return;
            List<RawData> litres = CreateProcessedData.ConvertmLtoL(batch).Result;
            List<ProcessedData> processed = CreateProcessedData.ProcessData(litres, batch.SelectMany(raw => raw.VarsForAnalysis).ToList(), 0).Result.Data;
            double period = batch[0].VarsForAnalysis[0].SamplePeriod;
            // The first sample of each 1/DisplayRate s; the breaths are found from every sample.
            double slot(long sample) => Math.Floor(sample * period * DisplayRate);
            List<ProcessedData> shown = processed.Where((sample, i) => slot(received + i) > slot(received + i - 1)).ToList();
            received += processed.Count;
            if (shown.Count > 0) Data?.Invoke("filtered", typeof(ProcessedData).GetProperties().Where(property => property.PropertyType == typeof(double))
                .ToDictionary(property => property.Name, property => shown.Select(sample => (double)property.GetValue(sample)).ToArray()));
            samples.AddRange(processed);
            Breaths(period);
        }

        /// <summary>
        /// Hands on each breath finished in the samples kept, then keeps only what follows it.
        /// </summary>
        private void Breaths(double SamplePeriod)
        {
            ASLBreathIndices indices = BreathParsing.GetBreathIndices(samples, VolumeThreshold, VolumeThreshold, EffortThreshold, false, SamplePeriod).Result;
            List<BreathByBreathDTO> found = BreathByBreath.GetBreathByBreathData(samples, indices, SamplePeriod).Result;
            for (int i = 0; i < found.Count; i++)
            {
                double value(string name) => double.Parse(found[i].Mechanics.First(row => row.Name == name).Value, CultureInfo.CurrentCulture);
                var data = BreathValues.ToDictionary(pair => pair.Key, pair => new[] { value(pair.Value) });
                data["BreathNumber"] = new double[] { ++breaths };
                data["IToERatio"] = new[] { value("I-time") / value("E-time") };
                data["PEF"] = new[] { -samples.Skip(indices.StartExp[i]).Take(indices.EndExp[i] - indices.StartExp[i]).Min(sample => sample.TotalFlow) };
                Data?.Invoke("breath", data);
            }
            if (found.Count > 0) samples.RemoveRange(0, indices.EndExp[found.Count - 1]);
            if (samples.Count > MaxSamples) samples.RemoveRange(0, samples.Count - MaxSamples);
        }
    }
}
