using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using PipeConnector.ClientDataHandler;
using PipeConnector.Tests;
using Plugin_ASLMonitor;
using Xunit;

namespace PluginASLMonitor.Tests
{
    [Collection("monitor")]
    public class MonitorTests
    {
        private const string Lung = Monitor.Lung, Spont = Monitor.Spont;
        private readonly Monitor monitor;
        private readonly ASLMonitorViewModel viewModel;

        public MonitorTests(Monitor Monitor)
        {
            monitor = Monitor;
            viewModel = Monitor.ViewModel;
        }

        private int LungVolume => monitor.Manikin.GetParameterAppValue<int>("External vent volume left and right lungs").Value;

        /// <summary>
        /// The index in Recorded where the ring's Length samples, read backwards from slot Last,
        /// match the recorded samples; -1 when they match nowhere.
        /// </summary>
        private static int Align<T>(IList<T> Ring, int Last, int Length, int Recorded, Func<T, int, bool> Matches)
        {
            for (int end = Recorded - 1; end >= Length; end--)
            {
                if (Enumerable.Range(0, Length).All(k => Matches(Ring[(Last - k + Ring.Count) % Ring.Count], end - k))) return end;
            }
            return -1;
        }

        [Fact]
        public void TheWaveformsFillTheChartAsTheLungSendsThemAndTheLungVolumesReachTheManikin()
        {
            var recorder = new Recorder("ASLBreathEffort", "AirwayPressure", "MusclePressure", "Chamber1Pressure", "Chamber2Pressure",
                "TotalVolume", "TidalVolume", "Chamber1Volume", "Chamber2Volume", "TotalFlow");
            // Recorded past a full chart (20 s of the lung's time), at an inspiration (both lungs
            // above 100 mL on the manikin).
            Monitor.WaitFor(() => recorder.Count > viewModel.VentMonValues.Count && LungVolume >> 16 > 100 && (LungVolume & 0xFFFF) > 100, 60);
            viewModel.FreezeMonitor = true;
            try
            {
                Thread.Sleep(300);
                Dictionary<string, double[]> data = recorder.Snapshot();
                ExpandedWaveData[] ring = viewModel.VentMonValues.ToArray();
                int last = (int)Math.Round(viewModel.VentMonCursor.XValue * Settings.DisplayRate);
                Assert.Equal(ring[last].TotalVolume, viewModel.VentMonCursor.YValue);

                int end = Align(ring, last, ring.Length - 40, data["TotalVolume"].Length, (slot, i) =>
                    slot.AirwayPressure == Math.Round(data["AirwayPressure"][i], 2) && slot.MusclePressure == Math.Round(data["MusclePressure"][i], 2)
                    && slot.Chamber1Pressure == Math.Round(data["Chamber1Pressure"][i], 2) && slot.Chamber2Pressure == Math.Round(data["Chamber2Pressure"][i], 2)
                    && slot.TotalVolume == Math.Round(data["TotalVolume"][i], 2) && slot.TidalVolume == Math.Round(data["TidalVolume"][i], 2)
                    && slot.Chamber1Volume == Math.Round(data["Chamber1Volume"][i], 2) && slot.Chamber2Volume == Math.Round(data["Chamber2Volume"][i], 2)
                    // Flow under 1 L/min shows as 0.
                    && slot.Flow == (Math.Abs(data["TotalFlow"][i]) < 1 ? 0 : Math.Round(data["TotalFlow"][i], 1)));
                Assert.True(end >= 0, "the chart does not hold the lung's samples");

                // The chart's time is the lung's: at 60 breaths a minute its efforts start 1 s (32
                // slots of 1/32 s) apart.
                double[] effort = Enumerable.Range(last + 1, ring.Length).Select(i => ring[i % ring.Length].MusclePressure).ToArray();
                int[] starts = Enumerable.Range(1, effort.Length - 1).Where(i => effort[i] < -5 && effort[i - 1] >= -5).ToArray();
                Assert.True(starts.Length > 10, "the chart holds " + starts.Length + " efforts");
                Assert.All(starts.Zip(starts.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 31, 33));

                // Left in the high 16 bits, right in the low, each rounded to whole mL.
                int packed = LungVolume;
                Assert.InRange(packed >> 16, Math.Round(data["Chamber1Volume"][end]) - 1, Math.Round(data["Chamber1Volume"][end]) + 1);
                Assert.InRange(packed & 0xFFFF, Math.Round(data["Chamber2Volume"][end]) - 1, Math.Round(data["Chamber2Volume"][end]) + 1);
            }
            finally
            {
                viewModel.FreezeMonitor = false;
            }
        }

        [Fact]
        public void TheBreathValuesAreTheLungsAndItsRateIsMirroredToTheManikin()
        {
            var lungBreaths = new ConcurrentDictionary<double, Dictionary<string, double[]>>();
            var breaths = new BreathByBreathHandler(StandIn.Connect("ASLLungModel"));
            breaths.NewDataEvent += (sender, e) => lungBreaths[e.Data["BreathNumber"][0]] = e.Data;
            breaths.Subscribe(new[] { "PPLAT", "BreathNumber", "IToERatio", "TidalVolume", "PEEP", "PIP", "BreathRate", "PIF", "PEF" });
            // Copied when PEF, the last value of a breath, is set.
            var shown = new ConcurrentQueue<BBBData>();
            PropertyChangedEventHandler copy = (sender, e) =>
            {
                var b = (BBBData)sender;
                if (e.PropertyName == "PEF") shown.Enqueue(new BBBData { BreathNumber = b.BreathNumber, IToERatio = b.IToERatio, TidalVolume = b.TidalVolume,
                    PEEP = b.PEEP, PIP = b.PIP, PPLAT = b.PPLAT, BreathRate = b.BreathRate, MinuteVentillation = b.MinuteVentillation, PIF = b.PIF, PEF = b.PEF });
            };
            viewModel.BreathByBreathValues.PropertyChanged += copy;
            try
            {
                BBBData b = null;
                // A breath measured above 80/min (as the one cut short by a rate change) shows the
                // manikin's rate instead; one below is taken.
                Monitor.WaitFor(() => shown.Any(s => lungBreaths.TryGetValue((b = s).BreathNumber, out var l) && l["BreathRate"][0] <= 80), Monitor.TwoBreathReports);
                Dictionary<string, double[]> lung = lungBreaths[b.BreathNumber];
                Assert.Equal(Math.Round(lung["PIP"][0]), b.PIP);
                Assert.Equal(Math.Round(lung["PEEP"][0]), b.PEEP);
                Assert.Equal(Math.Round(lung["TidalVolume"][0]), b.TidalVolume);
                Assert.Equal(Math.Round(lung["BreathRate"][0]), b.BreathRate);
                Assert.Equal(Math.Round(lung["IToERatio"][0], 2), b.IToERatio);
                Assert.Equal(Math.Round(lung["PIF"][0]), b.PIF);
                Assert.Equal(Math.Round(lung["PEF"][0]), b.PEF);
                Assert.Equal(Math.Round(b.BreathRate * b.TidalVolume / 1000, 2), b.MinuteVentillation);
                Assert.True(b.TidalVolume > 50);
                // Taken at the next report, or the one after while a rate set is still bouncing back.
                Monitor.WaitFor(() => monitor.Rate.Value == (int)viewModel.BreathByBreathValues.BreathRate, Monitor.TwoBreathReports);
            }
            finally
            {
                viewModel.BreathByBreathValues.PropertyChanged -= copy;
            }
        }

        [Theory]
        [InlineData(45, 45)]
        [InlineData(95, 80)]
        [InlineData(2, 3)]
        public void TheManikinsRateReachesTheLungWithin3To80(int Set, int Expected)
        {
            try
            {
                monitor.Rate.Value = Set;
                Monitor.WaitFor(() => monitor.Value(Spont, "breathing_rate") == Expected.ToString(CultureInfo.InvariantCulture));
                Assert.Equal(Expected, monitor.Rate.Value);
            }
            finally
            {
                monitor.RestoreRate();
            }
        }

        /// <summary>
        /// Set once the view model has handled the lung's spont_insp_pressure becoming Value. It
        /// mirrors the lung's effort to the manikin's rate on its pipe's thread, which the lung
        /// tells after this test's client: a rate set before that handler is done races its write.
        /// </summary>
        private ManualResetEventSlim EffortHandled(string Value)
        {
            var parameters = (ParameterHandler)typeof(ASLMonitorViewModel).GetField("paremeter_handler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewModel);
            VariableData effort = parameters.Modules[Spont].Variables["spont_insp_pressure"];
            var handled = new ManualResetEventSlim();
            EventHandler after = null;
            // Added after the view model's own handler, so it runs once that one has returned.
            after = (sender, e) =>
            {
                if (effort.Value != Value) return;
                effort.ValueChanged -= after;
                handled.Set();
            };
            effort.ValueChanged += after;
            return handled;
        }

        [Fact]
        public void RateZeroMakesTheLungPassiveAndTheNextRateRestoresItsEffort()
        {
            try
            {
                ManualResetEventSlim passive = EffortHandled("0");
                monitor.Rate.Value = 0;
                Monitor.WaitFor(() => monitor.Value(Spont, "spont_insp_pressure") == "0" && monitor.Value(Spont, "spont_exp_pressure") == "0" && passive.IsSet);
                ManualResetEventSlim restored = EffortHandled("10");
                monitor.Rate.Value = 30;
                // The efforts the lung had before (set by the fixture).
                Monitor.WaitFor(() => monitor.Value(Spont, "spont_insp_pressure") == "10" && monitor.Value(Spont, "spont_exp_pressure") == "2"
                    && monitor.Value(Spont, "breathing_rate") == "30" && restored.IsSet);
            }
            finally
            {
                monitor.RestoreRate();
            }
        }

        private static NumericEventArgs Volumes(double Left, double Right)
        {
            return new NumericEventArgs(new Dictionary<string, double[]> { ["Chamber1Volume"] = new[] { 0, Left }, ["Chamber2Volume"] = new[] { 0, Right } });
        }

        /// <summary>
        /// Volumes sent as the view model's data handler sends the newest samples, with the chart
        /// frozen so that the lung's own samples do not overwrite the result.
        /// </summary>
        private int SendVolumes(double Left, double Right)
        {
            viewModel.FreezeMonitor = true;
            try
            {
                Thread.Sleep(300);
                viewModel.SendVolumesX(this, Volumes(Left, Right));
                return LungVolume;
            }
            finally
            {
                viewModel.FreezeMonitor = false;
            }
        }

        [Fact]
        public void APneumothoraxCollapsesThatLungAndItsEndRestoresTheResistanceAndCompliance()
        {
            var pneumothorax = monitor.Manikin.GetParameterAppValue<double>("pneumothoraxLeft");
            try
            {
                pneumothorax.Value = 1;
                Monitor.WaitFor(() => monitor.Value(Lung, "r_left_out") == "500" && monitor.Value(Lung, "c_left_s0_a1") == "200");
                // The collapsed side's volume goes to the manikin divided by 10.
                Assert.Equal(25 << 16 | 300, SendVolumes(250, 300));
                pneumothorax.Value = 0;
                Monitor.WaitFor(() => monitor.Value(Lung, "r_left_out") == "0" && monitor.Value(Lung, "c_left_s0_a1") == "40");
            }
            finally
            {
                pneumothorax.Value = 0;
                // Should the test stop midway, the lung's own resistance is set back here.
                monitor.Parameters.Set(Lung, new[] { "r_left_out" }, new[] { "0" });
                Monitor.WaitFor(() => monitor.Value(Lung, "r_left_out") == "0" && monitor.Value(Lung, "c_left_s0_a1") == "40");
            }
        }

        [Theory]
        [InlineData(300.4, 250.6, 0, 300 << 16 | 251)]
        [InlineData(24.4, 300, 0, 300)]
        [InlineData(300, 250, 1, 250)]
        public void TheLungVolumesAreWrittenToTheManikinPacked(double Left, double Right, int RightMainstem, int Expected)
        {
            var intubation = monitor.Manikin.GetParameterModelInteger("intubationMistakeDetectedByManikin");
            try
            {
                intubation.Value = RightMainstem;
                Assert.Equal(Expected, SendVolumes(Left, Right));
            }
            finally
            {
                intubation.Value = 0;
            }
        }

        /// <summary>
        /// The emulated lung has no ventilator, so its airway pressure stays near 0: the pressures
        /// and then a breath report (the last one shown, again) are handed to the view model as its
        /// filtered and breath handlers hand on the lung's, with the chart's lock held so the
        /// lung's own samples wait. The view model counts the samples that reach the end of the
        /// chart's ring, so zeros are sent up to that end (a sample under 50 ends an episode), then
        /// a full ring ending in Samples samples at Pressure.
        /// </summary>
        [Theory]
        [InlineData(49.9, 640, false)]
        [InlineData(50, 11, true)]
        [InlineData(59.9, 10, false)]
        [InlineData(60, 1, true)]
        public void AirwayPressureOf50For11SamplesOr60OnceWarnsAtTheNextBreath(double Pressure, int Samples, bool Warns)
        {
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
            object field(string Name) => typeof(ASLMonitorViewModel).GetField(Name, Private).GetValue(viewModel);
            void raise(string Handler, Dictionary<string, double[]> Data)
            {
                object handler = field(Handler);
                ((NumericEventHandler)typeof(NumericHandler).GetField("NewDataEvent", Private).GetValue(handler))(handler, new NumericEventArgs(Data));
            }
            Dictionary<string, double[]> samples(double[] Airway) => new[] { "AirwayPressure", "MusclePressure", "Chamber1Pressure", "Chamber2Pressure",
                "TotalVolume", "TidalVolume", "Chamber1Volume", "Chamber2Volume", "TotalFlow" }
                .ToDictionary(channel => channel, channel => channel == "AirwayPressure" ? Airway : new double[Airway.Length]);
            BBBData b = viewModel.BreathByBreathValues;
            int ring = viewModel.VentMonValues.Count, shown = Volatile.Read(ref System.Windows.MessageBox.Shown);
            var mutex = (Mutex)field("wave_mutex");
            mutex.WaitOne();
            try
            {
                // Past the 200 ms in which a second breath report is dropped (the lung's next
                // samples now wait for the lock, and its reports behind them).
                Thread.Sleep(300);
                raise("filtered_handler", samples(new double[ring - (int)field("current_index")]));
                raise("filtered_handler", samples(Enumerable.Range(0, ring).Select(i => i < ring - Samples ? 0 : Pressure).ToArray()));
                raise("breathbybreath_handler", new Dictionary<string, double[]> { ["BreathNumber"] = new[] { b.BreathNumber }, ["IToERatio"] = new[] { b.IToERatio },
                    ["TidalVolume"] = new[] { b.TidalVolume }, ["PEEP"] = new[] { b.PEEP }, ["PIP"] = new[] { b.PIP }, ["PPLAT"] = new[] { b.PPLAT },
                    ["BreathRate"] = new[] { b.BreathRate }, ["PIF"] = new[] { b.PIF }, ["PEF"] = new[] { b.PEF } });
            }
            finally
            {
                mutex.ReleaseMutex();
            }
            Assert.Equal(Warns ? shown + 1 : shown, Volatile.Read(ref System.Windows.MessageBox.Shown));
        }

        [Fact]
        public void TheEquationOfMotionIsComputedFromTheLungDataContinuouslyAndForTheLastBreath()
        {
            viewModel.SelectorCommand.Execute(true);
            var recorder = new Recorder("QuickChoice", "TotalVolume", "TotalFlow", "MusclePressure", "AirwayPressure");
            double resistance = double.Parse(monitor.Value(Lung, "r_trachea_in"), CultureInfo.InvariantCulture);
            double compliance = 1 / (double.Parse(monitor.Value(Lung, "c_left_s0_a1"), CultureInfo.InvariantCulture) / 2000);
            double firstBreath = double.MaxValue;
            int last = -1;
            PropertyChangedEventHandler freeze = (sender, e) =>
            {
                if (e.PropertyName == "BreathNumber" && last < 0 && ((BBBData)sender).BreathNumber >= firstBreath + 4)
                {
                    last = (int)Math.Round(viewModel.EOMCursor.XValue * Settings.DisplayRate);
                    viewModel.FreezeMonitor = true;
                }
            };
            // The chart stops as a breath becomes the last breath: one longer than the last breath
            // before it (the rate lowered), once the equation's chart is full (20 s of the lung's time).
            viewModel.BreathByBreathValues.PropertyChanged += freeze;
            try
            {
                Monitor.WaitFor(() => recorder.Count > viewModel.EquationValues.Count, 60);
                firstBreath = viewModel.BreathByBreathValues.BreathNumber;
                Monitor.WaitFor(() => viewModel.BreathByBreathValues.BreathNumber >= firstBreath + 2, Monitor.TwoBreathReports);
                monitor.Rate.Value = 40;
                Monitor.WaitFor(() => last >= 0, Monitor.TwoBreathReports);
                Thread.Sleep(300);
                Dictionary<string, double[]> data = recorder.Snapshot();
                EOMWaveData[] ring = viewModel.EquationValues.ToArray();
                Func<EOMWaveData, int, bool> matches = (slot, i) =>
                    slot.Volume == data["TotalVolume"][i] / compliance && slot.Flow == data["TotalFlow"][i] * (resistance / 60)
                    && slot.MusclePressure == Math.Abs(data["MusclePressure"][i]) && slot.AirwayPressure == Math.Abs(data["AirwayPressure"][i]);
                Assert.True(Align(ring, last, ring.Length - 40, data["TotalVolume"].Length, matches) >= 0, "the continuous values are not the lung's");

                viewModel.LastBreathCommand.Execute(true);
                EOMWaveData[] breath = viewModel.EquationValues.ToArray();
                Assert.Equal(0, viewModel.EOMCursor.XValue);
                // The last breath is the ring's samples since the breath before, timed from 0: at
                // least a breath at 40 a minute (1.5 s, 48 slots), less the reports' jitter.
                Assert.InRange(breath.Length, 44, ring.Length);
                for (int i = 0; i < breath.Length; i++)
                {
                    EOMWaveData slot = ring[(last - breath.Length + 1 + i + ring.Length) % ring.Length];
                    Assert.Equal((double)i / Settings.DisplayRate, breath[i].Time);
                    Assert.Equal((slot.Volume, slot.Flow, slot.MusclePressure, slot.AirwayPressure),
                        (breath[i].Volume, breath[i].Flow, breath[i].MusclePressure, breath[i].AirwayPressure));
                }

                // The slider's percentage picks the sample the piston, arrows and cursor show.
                viewModel.LastBreathSliderPosition = 50;
                EOMWaveData at = breath[(int)Math.Round(0.5 * breath.Length)];
                Assert.Equal(at.Volume, viewModel.PistonPosition);
                Assert.Equal(at.MusclePressure + at.AirwayPressure - 1, viewModel.PressureArrowPosition);
                Assert.Equal(at.Flow, viewModel.AbsFlowArrowPosition);
                Assert.Equal(at.Flow / (resistance / 60) / Math.Max(viewModel.BreathByBreathValues.PIF, viewModel.BreathByBreathValues.PEF), viewModel.RelFlowArrowPosition);
                Assert.Equal(at.Time, viewModel.EOMCursor.XValue);
            }
            finally
            {
                viewModel.BreathByBreathValues.PropertyChanged -= freeze;
                viewModel.LastBreathCommand.Execute(false);
                viewModel.SelectorCommand.Execute(false);
                viewModel.FreezeMonitor = false;
                monitor.RestoreRate();
            }
        }
    }
}
