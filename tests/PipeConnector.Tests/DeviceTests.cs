using System.Collections.Concurrent;
using Isl.Tests;
using Microsoft.Extensions.Logging.Abstractions;
using PipeConnector.ClientDataHandler;
using PipeConnector.GeneralDataHandler;
using Xunit;
using Emulator = AltaLor.Isl.Emulator.Emulator;

namespace PipeConnector.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void EmulatedDeviceFeedsTheNumericSubscribersWhileTheSessionRuns()
        {
            using var pty = new PtyPair();
            using var stop = new CancellationTokenSource();
            // RunEmulator returns once its port is open; with no synchronisation context its loop
            // carries on on the thread pool.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Task emulator = new Emulator(NullLogger<Emulator>.Instance, pty.A).RunEmulator(stop.Token);
            SynchronizationContext.SetSynchronizationContext(context);
            using var standIn = new StandIn(pty.B);

            MainHandler main = StandIn.Connect("ALSMonitor");
            var session = new SessionHandler();
            main.AssignSpecificHandler(session);
            var parameters = new ParameterHandler(main);
            var filtered = new FilteredHandler(main);
            var breaths = new BreathByBreathHandler(main);
            var samples = new ConcurrentQueue<NumericEventArgs>();
            var breathValues = new ConcurrentQueue<NumericEventArgs>();
            filtered.NewDataEvent += (sender, e) => samples.Enqueue(e);
            breaths.NewDataEvent += (sender, e) => breathValues.Enqueue(e);
            filtered.Subscribe(new[] { "TotalVolume", "MusclePressure" });
            breaths.Subscribe(new[] { "PPLAT", "BreathNumber", "IToERatio", "TidalVolume", "PEEP", "PIP", "BreathRate", "PIF", "PEF" });
            // A rate of 60 and an effort of 10 are set before connecting so that the device
            // breathes once it runs.
            parameters.Subscribe("(spont_breath)", new[] { "breathing_rate", "spont_insp_pressure" }, true);
            parameters.Set("(spont_breath)", new[] { "breathing_rate", "spont_insp_pressure" }, new[] { "60", "10" });

            session.Connect();
            StandIn.WaitFor(() => session.State == ConnectionState.Connected);
            // Connected but not yet simulating, so no samples may have arrived.
            Assert.Empty(samples);
            session.Simulate();
            Assert.True(SpinWait.SpinUntil(() => breathValues.Count > 0, TimeSpan.FromSeconds(10)), "no breath values");

            // Every sample event carries exactly the two subscribed names. Order() sorts them so
            // the comparison ignores key order.
            Assert.All(samples, e => Assert.Equal(new[] { "MusclePressure", "TotalVolume" }, e.Data.Keys.Order()));
            Assert.True(samples.SelectMany(e => e.Data["MusclePressure"]).Min() < -5);
            Assert.True(samples.SelectMany(e => e.Data["TotalVolume"]).Max() > 50);
            NumericEventArgs breath = breathValues.First();
            // The first breath event holds one new value for each of the nine subscribed names,
            // and it is breath number 1.
            Assert.Equal(1, breath.NewValues);
            Assert.Equal(1, breath.Data["BreathNumber"][0]);
            Assert.Equal(9, breath.Data.Count);
            Assert.InRange(breath.Data["BreathRate"][0], 55, 65);
            Assert.True(breath.Data["TidalVolume"][0] > 50);

            session.EndSimulation();
            StandIn.WaitFor(() => session.State == ConnectionState.Connected);
            // 300 ms for samples in flight, then the count must stay the same over 500 ms.
            Thread.Sleep(300);
            int count = samples.Count;
            Thread.Sleep(500);
            Assert.Equal(count, samples.Count);
            stop.Cancel();
            emulator.Wait(5000);
        }
    }
}
