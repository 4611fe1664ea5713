using System.Reflection;
using Isl.Tests;
using LaerdalSimulatorAPI;
using Microsoft.Extensions.Logging.Abstractions;
using PipeConnector.ClientDataHandler;
using PipeConnector.GeneralDataHandler;
using PipeConnector.Tests;
using Plugin_ASLMonitor;
using Xunit;

namespace PluginASLMonitor.Tests
{
    /// <summary>
    /// One monitor view model, as the plug-in makes it, on the PeltaBex stand-in with the emulated
    /// lung; a second client (as the session-control plug-in) runs the session and watches the
    /// lung's variables, and the host's manikin is the LaerdalSimulatorAPI stand-in's.
    /// </summary>
    public sealed class Monitor : IDisposable
    {
        public const string Lung = "(lung_model)", Spont = "(spont_breath)";

        private readonly PtyPair pty = new PtyPair();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly Task emulator;
        private readonly StandIn standIn;

        public ASLMonitorViewModel ViewModel { get; }
        public SessionHandler Session { get; } = new SessionHandler();
        public ParameterHandler Parameters { get; }
        public IManikin Manikin { get; } = Tools.CreateManikin(null, null);

        public Monitor()
        {
            // The emulator's class is internal to its program, whose Main takes only serial ports
            // the OS lists; it is run in-process on one end of the pty pair.
            Type type = Assembly.Load("isl-pc-emulator").GetType("AltaLor.Isl.Emulator.Emulator", true);
            object logger = Activator.CreateInstance(typeof(NullLogger<>).MakeGenericType(type));
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            emulator = (Task)type.GetMethod("RunEmulator").Invoke(Activator.CreateInstance(type, logger, pty.A), new object[] { stop.Token });
            SynchronizationContext.SetSynchronizationContext(context);
            standIn = new StandIn(pty.B);

            MainHandler main = StandIn.Connect("SessionControl");
            main.AssignSpecificHandler(Session);
            Parameters = new ParameterHandler(main);
            Parameters.Subscribe(Lung, new[] { "r_trachea_in", "c_left_s0_a1", "r_left_out", "one_compartment" }, true);
            Parameters.Subscribe(Spont, new[] { "breathing_rate", "spont_insp_pressure", "spont_exp_pressure" }, true);
            // Held by the lung before the view model subscribes, as the breath-effort plug-in sets them.
            Parameters.Set(Spont, new[] { "breathing_rate", "spont_insp_pressure", "spont_exp_pressure" }, new[] { "60", "10", "2" });
            WaitFor(() => Value(Spont, "spont_exp_pressure") == "2");

            ViewModel = new ASLMonitorViewModel();
            Manikin.SetParameterListName("asl");
            Manikin.Initialize();
            Session.Connect();
            // The view model's session announces itself last on its pipe thread.
            StandIn.WaitFor(() => ViewModel.SessionHandler.State == ConnectionState.Connected);
            Session.Simulate();
            StandIn.WaitFor(() => ViewModel.SessionHandler.State == ConnectionState.Running);
            // The first breath's rate reaches the manikin.
            WaitFor(() => Rate.Value == 60, 30);
        }

        public IParameterAppValue<int> Rate => Manikin.GetParameterAppValue<int>("Laerdal.Response.Respiration.RR_BreathsPerMinute");

        /// <summary>
        /// Sets the manikin's rate back to 60 and waits until the lung has it.
        /// </summary>
        public void RestoreRate()
        {
            Rate.Value = 60;
            WaitFor(() => Value(Spont, "breathing_rate") == "60");
        }

        public string Value(string Module, string Name) => Parameters.Modules[Module].Variables[Name].Value;

        /// <summary>
        /// Seconds to wait for two breath reports: not every breath of the lung is reported, so
        /// reports come some 3 s apart at 60/min and 4.5 s at 40/min, and twice as far apart while
        /// the emulator runs behind real time on a busy machine.
        /// </summary>
        public const int TwoBreathReports = 30;

        public static void WaitFor(Func<bool> Condition, int Seconds = 10)
        {
            Assert.True(SpinWait.SpinUntil(Condition, TimeSpan.FromSeconds(Seconds)));
        }

        public void Dispose()
        {
            ViewModel.EndViewModel(null, EventArgs.Empty);
            standIn.Dispose();
            stop.Cancel();
            emulator.Wait(5000);
            pty.Dispose();
        }
    }

    /// <summary>
    /// Keeps the numeric data a pipe of its own receives, channel by channel.
    /// </summary>
    public sealed class Recorder
    {
        private readonly Dictionary<string, List<double>> channels = new Dictionary<string, List<double>>();

        public Recorder(string PipeName, params string[] Channels)
        {
            foreach (string channel in Channels) channels[channel] = new List<double>();
            var filtered = new FilteredHandler(StandIn.Connect(PipeName));
            filtered.NewDataEvent += (sender, e) =>
            {
                lock (channels)
                {
                    foreach (string channel in Channels) channels[channel].AddRange(e.Data[channel]);
                }
            };
            filtered.Subscribe(Channels);
        }

        public int Count
        {
            get { lock (channels) return channels.Values.First().Count; }
        }

        public Dictionary<string, double[]> Snapshot()
        {
            lock (channels) return channels.ToDictionary(pair => pair.Key, pair => pair.Value.ToArray());
        }
    }

    [CollectionDefinition("monitor")]
    public class MonitorCollection : ICollectionFixture<Monitor> { }
}
