using Xunit;
using System.Collections.Concurrent;
using System.Diagnostics;
using LaerdalSimulatorAPI;
using PipeConnector.ClientDataHandler;
using PipeConnector.GeneralDataHandler;
using PipeConnector.Tests;
using Plugin_ASLSessionControl;

namespace PluginASLSessionControl.Tests
{
    /// <summary>
    /// One stand-in and one view model, made as the plug-in makes it (SessionControl(true)), for
    /// all tests: the host's start and pause events are the process's own, so every view model made
    /// would follow them. The host's side holds the lung mode and those events; the manikin is the
    /// plug-in's own, as the host hands it (no manikin server connected).
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly StandIn StandIn = new StandIn();
        public readonly SessionControlViewModel ViewModel;
        public readonly IParameterAppValue<int> LungMode;
        public readonly IParameterAppEventBool Start, Pause;

        public Session()
        {
            IManikin host = Tools.CreateManikin();
            host.SetParameterListName("asl");
            host.Initialize();
            LungMode = host.GetParameterAppValue<int>("External lung mode");
            Start = host.GetParameterAppEventBool("Session started");
            Pause = host.GetParameterAppEventBool("Session paused");

            // The view model brings its pipe up on its own, so the first PropertyChanged on its
            // SessionHandler marks it ready. Without this wait, a test's first command could run
            // before the pipe exists.
            var announced = new ManualResetEventSlim();
            ViewModel = new SessionControlViewModel(true);
            ViewModel.SessionHandler.PropertyChanged += (sender, e) => announced.Set();
            Assert.True(announced.Wait(TimeSpan.FromSeconds(10)), "the view model's pipe did not come up");
        }

        public void Dispose() => StandIn.Dispose();
    }

    /// <summary>
    /// IClassFixture shares one Session across these tests. The lung mode one test leaves is what
    /// the next one starts from.
    /// </summary>
    public class SessionControlTests : IClassFixture<Session>
    {
        private readonly Session session;
        private readonly SessionControlViewModel viewModel;

        public SessionControlTests(Session Session)
        {
            session = Session;
            viewModel = Session.ViewModel;
        }

        /// <summary>
        /// Another client of the session: the states the stand-in reports, from Disconnected on.
        /// </summary>
        private static BlockingCollection<int> Monitor()
        {
            var monitor = new SessionHandler();
            StandIn.Connect("ALSMonitor").AssignSpecificHandler(monitor);
            var states = new BlockingCollection<int>();
            monitor.PropertyChanged += (sender, e) => { if (e.PropertyName == "State") states.Add(monitor.State); };
            monitor.Announce();
            Assert.Equal(ConnectionState.Disconnected, Next(states));
            return states;
        }

        private static T Next<T>(BlockingCollection<T> Values)
        {
            // TryTake waits at most 5 s, so a missing state fails the test instead of blocking it.
            Assert.True(Values.TryTake(out T value, TimeSpan.FromSeconds(5)));
            return value;
        }

        /// <summary>
        /// The monitor and the view model get the state on separate pipes. Waiting for the view
        /// model's own handler keeps the next command from running before it knows it is connected.
        /// </summary>
        private void Connect(BlockingCollection<int> States)
        {
            viewModel.ConnectionCommand.Execute(true);
            Assert.Equal(ConnectionState.Connected, Next(States));
            StandIn.WaitFor(() => viewModel.SessionHandler.State == ConnectionState.Connected && viewModel.SessionHandler.Connection);
        }

        [Fact]
        public void CommandsAndTheHostsEventsDriveTheSessionAndItsLungMode()
        {
            BlockingCollection<int> states = Monitor();
            Connect(states);

            viewModel.SimulateCommand.Execute(null);
            Assert.Equal(ConnectionState.Running, Next(states));
            // Simulate sets lung mode 3 on the host; ending the session below puts it back to 0.
            Assert.Equal(3, session.LungMode.Value);
            // The command's own start event is skipped: a second simulate would be reported first.
            session.Pause.Trigger();
            Assert.Equal(ConnectionState.Paused, Next(states));
            session.Start.Trigger();
            Assert.Equal(ConnectionState.Running, Next(states));
            viewModel.PauseSimulationCommand.Execute(null);
            Assert.Equal(ConnectionState.Paused, Next(states));
            viewModel.EndSimulationCommand.Execute(null);
            Assert.Equal(ConnectionState.Connected, Next(states));
            Assert.Equal(0, session.LungMode.Value);

            // It is set to 3 again so that the check after disconnecting shows the disconnect
            // itself resets it to 0.
            session.LungMode.Value = 3;
            viewModel.ConnectionCommand.Execute(false);
            Assert.Equal(ConnectionState.Disconnected, Next(states));
            Assert.Equal(0, session.LungMode.Value);
        }

        [Fact]
        public void SimulateAndEndWhileNotConnectedReachNeitherTheDeviceNorTheLungMode()
        {
            BlockingCollection<int> states = Monitor();
            // This is reset because of the shared fixture. Otherwise a value left by another test
            // could hide or fake a write from the two commands below.
            session.LungMode.Value = 0;

            viewModel.SimulateCommand.Execute(null);
            viewModel.EndSimulationCommand.Execute(null);

            // Either one sent would have been answered with the Disconnected state first.
            Connect(states);
            Assert.Equal(0, session.LungMode.Value);
            viewModel.ConnectionCommand.Execute(false);
            Assert.Equal(ConnectionState.Disconnected, Next(states));
        }

        /// <summary>
        /// The configurator's output handled as ConfigureExecute hands it on; a shell prints the
        /// configurator's lines.
        /// </summary>
        [Fact]
        public void ConfiguratorLinesBecomeWaveformFirmwareAndDisconnectUpdates()
        {
            BlockingCollection<int> states = Monitor();
            var waveforms = new SessionHandler();
            StandIn.Connect("QuickChoice").AssignSpecificHandler(waveforms);
            var shown = new BlockingCollection<bool>();
            waveforms.PropertyChanged += (sender, e) => { if (e.PropertyName == "ShowAllWaveforms") shown.Add(waveforms.ShowAllWaveforms); };
            waveforms.SubscribeWaveformType();
            // False is awaited as the starting value, so the later true can only come from the
            // configurator's lines.
            waveforms.ShowAllWaveforms = false;
            Assert.False(Next(shown));
            var errors = new Errors();
            // Trace output is captured so the error the connector writes for the configurator's
            // lines can be found.
            Trace.Listeners.Add(errors);
            Connect(states);

            using (var configurator = new Process())
            {
                configurator.StartInfo.FileName = "sh";
                configurator.StartInfo.ArgumentList.Add("-c");
                configurator.StartInfo.ArgumentList.Add("echo Conversion 2; echo ManikinPresent 0 ShowAll 1; echo Update");
                configurator.StartInfo.UseShellExecute = false;
                configurator.StartInfo.RedirectStandardOutput = true;
                configurator.EnableRaisingEvents = true;
                // readConfigProcOutput is bound to this view model by name, so each redirected
                // line reaches it as the plug-in's own configurator output would.
                configurator.OutputDataReceived += (DataReceivedEventHandler)Delegate.CreateDelegate(typeof(DataReceivedEventHandler), viewModel, "readConfigProcOutput");
                configurator.Start();
                configurator.BeginOutputReadLine();
                // The parameterless WaitForExit also waits for the asynchronous output events to
                // finish. By then every line has been handed to the view model.
                configurator.WaitForExit();
            }

            Assert.True(Next(shown));
            Assert.Equal(ConnectionState.Disconnected, Next(states));
            StandIn.WaitFor(() => errors.Lines.Any(line => line.Contains("firmware")));
            // Removing the listener stops it from collecting trace output from later tests.
            Trace.Listeners.Remove(errors);
        }

        /// <summary>
        /// The errors the connector reports, as PipeConnector's ErrorHandler writes them.
        /// </summary>
        private sealed class Errors : TraceListener
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            /// <summary>
            /// Write and WriteLine each queue the whole message, so each write is one entry when
            /// the lines are searched.
            /// </summary>
            public override void Write(string Message) => Lines.Enqueue(Message);
            public override void WriteLine(string Message) => Lines.Enqueue(Message);
        }
    }
}
