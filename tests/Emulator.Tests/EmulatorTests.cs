/*
 * Runs the emulator against an Isl device over a socat pty pair and checks the LungData frames
 * that come back. The constructor starts the emulator on end A before it opens the device on end
 * B. Frames arrive through LungDataReceived into a blocking queue, and Take reads them with a
 * timeout. Each test sends a model or a setting, starts the simulation and compares whole runs of
 * frames against expected numbers. ProgramTests runs the built emulator as its own process and
 * checks its error output.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using AltaLor.Isl;
using Isl.Tests;
using Google.Protobuf;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using IslDevice = AltaLor.Isl.Isl;
using EmulatorProgram = AltaLor.Isl.Emulator.Emulator;

namespace Emulator.Tests
{
    /// <summary>
    /// The emulator on one end of a pty pair, 012's Isl on the other, as the SDK drives a device.
    /// </summary>
    public sealed class EmulatedDeviceTests : IDisposable
    {
        /// <summary>
        /// The simulation step in seconds, 0.5 ms. A breath at 60 a minute lasts 1 s, which is the
        /// 2000 frames the breath tests take. It turns volume differences into flows and steps the
        /// reference model below.
        /// </summary>
        const double Dt = 1.0 / 2000;
        readonly PtyPair _pty = new();
        readonly CancellationTokenSource _stop = new();
        readonly Task _emulator;
        readonly IslSerialPort _port;
        readonly IslDevice _isl;
        /// <summary>
        /// The event may fire on the port's thread, so frames go into a thread-safe collection that
        /// the test thread drains.
        /// </summary>
        readonly BlockingCollection<LungData> _data = new();

        public EmulatedDeviceTests()
        {
            // RunEmulator returns at its first idle wait, once its port is open; with no
            // synchronisation context its loop then carries on on the thread pool.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            _emulator = new EmulatorProgram(NullLogger<EmulatorProgram>.Instance, _pty.A).RunEmulator(_stop.Token);
            // Restored so that only the emulator's start runs without the test thread's context.
            SynchronizationContext.SetSynchronizationContext(context);
            // The port is kept so a test can send raw messages past the device, as the parabolic
            // test does.
            _isl = new IslDevice(_port = new IslSerialPort(_pty.B));
            // The handler is attached before Open so no frame of the stream can be missed.
            _isl.LungDataReceived += (s, e) => _data.Add(e.Data);
            _isl.Open();
        }

        public void Dispose()
        {
            _stop.Cancel();
            // The emulator is stopped and waited on first, then the device is closed, and the pty
            // links go last, once no side uses them.
            _emulator.Wait(5000);
            _isl.Dispose();
            _pty.Dispose();
        }

        /// <summary>
        /// rIn and rOut go to the trachea, cLeft and cRight to the two lungs. The effort curve
        /// comes from a breath generator at 60 breaths a minute with effort as its inspiratory
        /// pressure.
        /// </summary>
        static LungModel Model(float effort, float cLeft, float cRight, float rIn, float rOut)
        {
            var model = new LungModel { RTracheaIn = rIn, RTracheaOut = rOut };
            model.SetCompliances(cLeft, cRight);
            model.EffortProfile = new BreathProfileGenerator { InspPressure = effort, Rate = 60 }.PressureProfile;
            return model;
        }

        List<LungData> Take(int count)
        {
            var list = new List<LungData>();
            while (list.Count < count)
            {
                // Each frame may take up to 5 s. A stall fails with the count reached so far.
                Assert.True(_data.TryTake(out var d, 5000), $"stream stopped after {list.Count} frames");
                list.Add(d);
            }
            return list;
        }

        [Fact]
        public void AtRestWithoutEffortTheLungStaysAtZero()
        {
            _isl.EnqueueModel(Model(0, 20, 20, 5, 5));
            _isl.StartSimulation();

            var frames = Take(100);
            // With the default divider each step is one frame, so LoopTime counts 0, 1, 2 and so
            // on.
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (float)i), frames.Select(f => f.LoopTime));
            Assert.All(frames, f => Assert.Equal(0f, Math.Abs(f.TrachealPressure) + Math.Abs(f.ModelPressureLeft)
                + Math.Abs(f.ModelVolumeLeft) + Math.Abs(f.ModelVolumeRight) + Math.Abs(f.PistonVolumePrimary)));
        }

        [Fact]
        public void EffortDrawsABreathInAndOutThroughTheResistancesBySide()
        {
            // 10 and 30 mL/cmH2O; 5 cmH2O/L/s in, 10 out; one 2000-step breath.
            _isl.EnqueueModel(Model(10, 10, 30, 5, 10));
            _isl.StartSimulation();

            var frames = Take(2000);
            // The index of the first frame that holds the largest piston volume.
            int peak = frames.FindIndex(f => f.PistonVolumePrimary == frames.Max(g => g.PistonVolumePrimary));
            Assert.InRange(frames[peak].PistonVolumePrimary, 0.15f, 0.4f);
            Assert.InRange(peak, 600, 1400);
            Assert.True(frames[^1].PistonVolumePrimary < 0.5f * frames[peak].PistonVolumePrimary, "the breath did not fall");
            // The effort of 10 shows as -10 in SpontBreathPressure, to 3 decimals.
            Assert.Equal(-10f, frames.Min(f => f.SpontBreathPressure), 3);
            // The lungs share one airway, so their volumes split as their compliances.
            Assert.Equal(3.0, frames[peak].ModelVolumeRight / frames[peak].ModelVolumeLeft, 3);

            // The pressure lost across the trachea over the flow: the in-resistance breathing in,
            // the out-resistance breathing out.
            for (int i = 1; i < frames.Count; i++)
            {
                // A backward difference: a rise of 0.0001 between frames is 0.0001 / 0.0005 = 0.2
                // flow units. Frames with flow of 0.05 or less are skipped, since near the turning
                // points the ratio divides by almost nothing.
                double flow = (frames[i].PistonVolumePrimary - frames[i - 1].PistonVolumePrimary) / Dt;
                if (Math.Abs(flow) > 0.05)
                    Assert.Equal(flow > 0 ? 5.0 : 10.0, -frames[i].TrachealPressure / flow, 1);
            }
        }

        [Fact]
        public void AParabolicResistorGivesTheModelsTidalVolume()
        {
            // LungModel sends linear resistors; the same model goes again with the parabolic one.
            var model = Model(10, 10, 30, 5, 10);
            _isl.EnqueueModel(model);
            // The model is enqueued as the device sends it, then the same update goes again with
            // the parabolic flag through the raw port.
            var msg = model.ToUpdateMessage();
            msg.Parabolic = ParabolicResistorType.LungParabolicParabolic;
            _port.TransmitBytes(msg.ToByteArray(), MessageType.LungUpdateModel);
            _isl.StartSimulation();

            // The model: Pmus + V/C + R*Q*|Q| = 0 at an open airway, C = 40 mL/cmH2O, R = 5 in, 10 out,
            // each effort sample held for 4 steps.
            double v = 0, peak = 0;
            // Each profile sample is held for 4 steps, so the loop walks the run step by step.
            foreach (var pmus in model.EffortProfile.SelectMany(p => Enumerable.Repeat((double)p, 4)))
            {
                // b is the pressure left to drive flow. The flow is sign(b) times sqrt(|b| / R),
                // with R 5 when b is 0 or more and 10 otherwise. For example, b = 5 gives a flow
                // of 1 and v grows by 0.0005. 0.040 is C, 40 mL written in litres.
                double b = -(pmus + v / 0.040);
                v += Math.Sign(b) * Math.Sqrt(Math.Abs(b) / (b >= 0 ? 5 : 10)) * Dt;
                peak = Math.Max(peak, v);
            }
            // The emulator's peak piston volume must match the explicit Euler reference to within
            // 0.001.
            Assert.Equal(peak, Take(2000).Max(f => f.PistonVolumePrimary), 0.001);
        }

        [Fact]
        public void DividerSetsStepsPerFrameAndIdleStopsTheStream()
        {
            // A divider of 4 sends one frame every 4 steps, so LoopTime runs 0, 4, 8.
            _isl.SetDataRateDivider(4);
            _isl.StartSimulation();

            var frames = Take(50);
            Assert.Equal(Enumerable.Range(0, 50).Select(i => 4f * i), frames.Select(f => f.LoopTime));

            _isl.StopSimulation();
            // The 300 ms lets frames already in flight arrive so they can be drained. Any frame
            // that comes in the next 400 ms then means the stream did not stop.
            Thread.Sleep(300);
            while (_data.TryTake(out _)) { }
            Assert.False(_data.TryTake(out _, 400), "frames still arrive after idle");
        }
    }

    /// <summary>
    /// Runs the built program through dotnet with bad arguments and checks that it only reports the
    /// error.
    /// </summary>
    public class ProgramTests
    {
        [Theory]
        [InlineData("", "Usage: isl-pc-emulator [COM PORT]")]
        [InlineData("com99", "Serial port COM99 does not exist on this computer.")]
        public void MainReportsItsErrorsAndExits(string args, string message)
        {
            var exe = Path.Combine(AppContext.BaseDirectory, "isl-pc-emulator.dll");
            var psi = new ProcessStartInfo("dotnet", $"\"{exe}\" {args}") { RedirectStandardOutput = true, RedirectStandardError = true };
            using var p = Process.Start(psi)!;
            // Standard output is read to the end before the wait, so the child never blocks on a
            // full pipe.
            var output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(20000), "the program did not exit");
            Assert.Contains(message, output);
            // Neither error case may get as far as starting the emulator.
            Assert.DoesNotContain("Starting emulator", output);
        }
    }
}
