using System.Collections.Concurrent;
using AltaLor.SDK.Asl;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.Devices;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing;
using AltaLor.SDK.Peripheral;
using AltaLor.SDK.Scenario;
using Xunit;

namespace SdkDevice.Tests
{
    /// <summary>
    /// AslHandler -> ASLControl -> Device -> 012's Isl against 002's emulator on a pty pair.
    /// </summary>
    [Collection("SDK statics")]
    public sealed class DeviceControlTests : IDisposable
    {
        readonly EmulatorOnPty _emulator = new();
        readonly AslHandler _asl;
        readonly BlockingCollection<string> _states = new();
        readonly BlockingCollection<LungModelAndData> _data = new();

        public DeviceControlTests()
        {
            var spont = new SpontBreathControl();
            _asl = new AslHandler(new ASLControl(new PeripheralHandler(spont, new PeripheralControl(spont))));
            ASLControl.OnDataReceived += StateReceived;
            ASLControl.localDevice.OnNewLungData += _data.Add;
        }

        void StateReceived(SDKDataReceivedEventArgs e)
        {
            if (e.MethodName == nameof(PeripheralHandler.SendASLState)) _states.Add((string)e.Data);
        }

        public void Dispose()
        {
            ASLControl.OnDataReceived -= StateReceived;
            ASLControl.localDevice.OnNewLungData -= _data.Add;
            _asl.DisconnectASL().Wait(10000);
            _emulator.Dispose();
        }

        void StatesAre(params string[] expected)
        {
            var got = new List<string>();
            while (got.Count < expected.Length && _states.TryTake(out var state, 5000)) got.Add(state);
            Assert.Equal(expected, got);
            Assert.False(_states.TryTake(out var extra, 100), "unexpected state " + extra);
        }

        List<LungModelAndData> Take(int count)
        {
            var list = new List<LungModelAndData>();
            while (list.Count < count)
            {
                Assert.True(_data.TryTake(out var d, 5000), $"the stream stopped after {list.Count} samples");
                list.Add(d);
            }
            return list;
        }

        [Fact]
        public async Task ConnectStartPauseResumeStopFollowTheDeviceWhichRunsTheModelSent()
        {
            Assert.False(await _asl.PauseSim());
            Assert.True(await _asl.ConnectASL(false));
            StatesAre("CONNECTING", "CONNECTED");

            // R 10 cmH2O/L/s, C 40 mL/cmH2O (20 a lung), effort 8 cmH2O, 60 breaths a minute.
            await _asl.UpdateLungModel(10, 40, 8, 60);
            var analyser = ASLControl.localDevice.LocalPipeline.Analyser;
            while (await analyser.GetRawData() != null) { }
            Assert.True(await _asl.StartSim());
            StatesAre("SIMULATIONSTARTED", "SIMULATING");
            Assert.False(await _asl.StartSim());

            // The SDK's breath values from the batches its pipeline hands its analyser: the
            // model's rate, a breath a second.
            var processed = new List<ProcessedData>();
            for (var until = DateTime.UtcNow.AddSeconds(10); processed.Count < 1700 && DateTime.UtcNow < until; await Task.Delay(10))
                if (await analyser.GetRawData() is { } batch) processed.AddRange(await DataProcessingTests.ToProcessed(batch));
            var indices = await BreathParsing.GetBreathIndices(processed, 4.0, 4.0, 0.5, false, 0.002);
            var breaths = await BreathByBreath.GetBreathByBreathData(processed, indices, 0.002);
            Assert.NotEmpty(breaths);
            Assert.All(breaths, breath => Assert.InRange(DataProcessingTests.Value(breath, "Breath Rate (total)"), 58, 62));
            Assert.All(breaths.Skip(1).Zip(breaths), pair => Assert.InRange(DataProcessingTests.Value(pair.First, "Time") - DataProcessingTests.Value(pair.Second, "Time"), 0.95, 1.05));

            // Three breaths and a bit at the SDK's 500 samples a second: each sample comes with the
            // model the SDK sent.
            var samples = Take(1700);
            var model = samples[^1].Model;
            Assert.Equal(10f, model.RTracheaIn);
            Assert.Equal(1000f / 20, model.LeftCompliances.c_s0_a1);
            var profile = model.EffortProfile;
            Assert.Equal(500 * 60 / 60, profile.Count);
            Assert.Equal(-8f, profile.Min(), 3);
            foreach (var s in samples.Select(s => s.Data).Where(d => d.LoopTime > 0))
            {
                // The emulator steps the effort profile (500 a second) once every 4 loop ticks
                // (2000 a second) from the start.
                Assert.Equal(profile[(int)s.LoopTime / 4 % profile.Count], s.SpontBreathPressure);
                // Each lung's recoil is its volume over the compliance sent.
                if (s.ModelVolumeLeft > 0.01f)
                    Assert.Equal(20.0, s.ModelVolumeLeft * 1000 / (s.ModelPressureLeft - s.SpontBreathPressure), 2);
            }
            Assert.Contains(samples, s => s.Data.ModelVolumeLeft > 0.05f);

            Assert.True(await _asl.PauseSim());
            StatesAre("PAUSED");
            Assert.True(await _asl.ResumeSim());
            StatesAre("SIMULATING");
            Assert.True(await _asl.StopSim());
            StatesAre("STOPSIMULATION");

            // The device stops: its loop time, still read while samples are dropped, stands still.
            Thread.Sleep(300);
            float last = Device.LastLoopTime;
            Thread.Sleep(400);
            Assert.Equal(last, Device.LastLoopTime);

            // Started again after the stop, the device's loop time starts again from zero.
            while (_data.TryTake(out _)) { }
            Assert.True(await _asl.StartSim());
            StatesAre("SIMULATIONSTARTED", "SIMULATING");
            Assert.Equal(0f, Take(1)[0].Data.LoopTime);

            // A disconnect stops the run and closes the port.
            Assert.True(await _asl.DisconnectASL());
            StatesAre("STOPSIMULATION", "DISCONNECTING", "UNCONNECTED");
            Assert.Equal(Device.DeviceStates.Disconnected, ASLControl.localDevice.Status);
        }

        [Fact]
        public async Task AFirmwareUpdateIsRefusedAndTheDeviceStillConnectsAndRuns()
        {
            Assert.True(await _asl.ConnectASL(false));
            StatesAre("CONNECTING", "CONNECTED");
            // It disconnects, waits for a reboot and finds no firmware to load.
            Assert.False(await _asl.UpdateFirmware().WaitAsync(TimeSpan.FromSeconds(40)));
            Assert.Equal("Firmware not updated!", _asl._aslControl.ErrorMessage);
            StatesAre("WAITING", "DISCONNECTING", "UNCONNECTED", "CONNECTING");

            Assert.True(await _asl.ConnectASL(false).WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.True(await _asl.StartSim());
            StatesAre("CONNECTING", "CONNECTED", "SIMULATIONSTARTED", "SIMULATING");
            Take(1);
        }
    }
}
