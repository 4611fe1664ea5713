using Xunit;
using System.Collections.Concurrent;
using System.Configuration;
using PipeConnector.ClientDataHandler;
using PipeConnector.GeneralDataHandler;

namespace PipeConnector.Tests
{
    public class SessionTests
    {
        [Fact]
        public void SessionCommandsChangeTheStateEveryClientSees()
        {
            using var standIn = new StandIn();
            var control = new SessionHandler();
            StandIn.Connect("SessionControl").AssignSpecificHandler(control);
            var monitor = new SessionHandler();
            StandIn.Connect("ALSMonitor").AssignSpecificHandler(monitor);
            var states = new BlockingCollection<int>();
            monitor.PropertyChanged += (sender, e) => { if (e.PropertyName == "State") states.Add(monitor.State); };
            monitor.Announce();
            Assert.Equal(ConnectionState.Disconnected, Next(states));

            // Not connected: simulating changes nothing, but the state is reported.
            control.Simulate();
            Assert.Equal(ConnectionState.Disconnected, Next(states));
            control.Connect();
            Assert.Equal(ConnectionState.Connected, Next(states));
            Assert.True(monitor.Connection);
            control.Simulate();
            Assert.Equal(ConnectionState.Running, Next(states));
            control.PauseSimulation();
            Assert.Equal(ConnectionState.Paused, Next(states));
            control.EndSimulation();
            Assert.Equal(ConnectionState.Connected, Next(states));
            control.Disonnect();
            Assert.Equal(ConnectionState.Disconnected, Next(states));
            Assert.False(monitor.Connection);
        }

        /// <summary>
        /// The monitor plug-in starts with the all-waveforms switch of the connector's configuration,
        /// OpenExeConfiguration of PeltaBex.exe, that is PeltaBex.exe.config beside it (a Windows
        /// build's output holds the exe; this one's does not, so the file is opened by name).
        /// </summary>
        [Fact]
        public void TheConnectorsConfigurationHoldsTheWaveformSwitch()
        {
            var file = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppContext.BaseDirectory, "PeltaBex.exe.config") };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);
            Assert.True(Convert.ToBoolean(config.AppSettings.Settings["ShowAllWaveforms"].Value));
        }

        private static int Next(BlockingCollection<int> States)
        {
            Assert.True(States.TryTake(out int state, TimeSpan.FromSeconds(5)));
            return state;
        }
    }
}
