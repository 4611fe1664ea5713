/*
 * Exercises the Isl serial protocol end to end over a pty pair, with no hardware attached.
 * SerialLinkTests put an Isl on one end and a bare IslSerialPort on the other. Frames the Isl
 * sends are read back through a FrameQueue and parsed as protobuf messages, and frames the port
 * transmits must raise the Isl's events. FramingTests write raw encoded bytes and check how a
 * receiving IslSerialPort classes good, corrupted and badly escaped frames, and that AslEncoder's
 * Decode reverses Encode. BreathProfileGeneratorTests check profile length against breathing rate
 * and the shape of the effort curve.
 */
using System.IO.Ports;
using AltaLor.Isl;
using Google.Protobuf;
using Xunit;
using IslDevice = AltaLor.Isl.Isl;

namespace Isl.Tests
{
    /// <summary>
    /// Isl on one end of a pty pair, a bare IslSerialPort standing for the device on the other.
    /// </summary>
    public sealed class SerialLinkTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh pty pair, and
        /// Dispose closes both ports before the pair is torn down.
        /// </summary>
        readonly PtyPair _pty = new();
        readonly IslDevice _isl;
        readonly IslSerialPort _device;
        readonly FrameQueue _received;

        public SerialLinkTests()
        {
            // The Isl owns its port on end A; the test reads and writes only through _device on
            // end B.
            _isl = new IslDevice(new IslSerialPort(_pty.A));
            _device = new IslSerialPort(_pty.B);
            // The queue is attached before either port opens, so a frame sent as soon as the link
            // opens cannot be missed.
            _received = new FrameQueue(_device);
            _device.Open();
            _isl.Open();
        }

        public void Dispose()
        {
            // Both ports are closed before the pty pair they sit on is disposed.
            _isl.Dispose();
            _device.Dispose();
            _pty.Dispose();
        }

        [Fact]
        public void EnqueuedModelArrivesAsUpdateModelFrameWithItsValues()
        {
            var model = LungModel.AdultNormal();
            model.RLeftOut = 2.5f;
            model.Urc = 0.75f;
            // Rows are compliances 1..100, columns resistances 3..100: C 50 and R 5 land on [4, 1].
            for (int r = 0; r < 6; r++)
                for (int c = 0; c < 6; c++)
                    model.InertanceTable[r, c] = r * 10 + c;

            // The first frame read back must be the LungUpdateModel carrying this model.
            _isl.EnqueueModel(model);

            var frame = _received.Take();
            Assert.Equal(MessageType.LungUpdateModel, frame.MessageType);
            var msg = LungUpdateModelMessage.Parser.ParseFrom(frame.Data);
            Assert.Equal(LungModelType.LungModelPressure, msg.ModelType);
            Assert.Equal(5f, msg.RTracheaIn);
            Assert.Equal(5f, msg.RTracheaOut);
            Assert.Equal(2.5f, msg.RLeftOut);
            Assert.Equal(40f, msg.CLeftS0A1);   // 25 mL/cmH2O per lung
            Assert.Equal(40f, msg.CRightS4A1);
            Assert.Equal(0.75f, msg.Urc);
            // With the table filled as r * 10 + c, cell [4, 1] holds 4 × 10 + 1 = 41, and that
            // cell reaches the device as InductanceFlag.
            Assert.Equal(41f, msg.InductanceFlag);
            // The effort profile passes through unchanged, and its length is sent alongside it.
            Assert.Equal(model.EffortProfile, msg.SpontaneousProfile);
            Assert.Equal(model.EffortProfile.Count, msg.SpontaneousProfileLength);
        }

        [Fact]
        public void CommandsArriveAsTheirCommands()
        {
            _isl.StartSimulation();            // nothing queued yet: the model goes first
            _isl.StopSimulation();
            _isl.RequestStatus();
            _isl.ClearModelBuffer();
            _isl.EnqueueModel(LungModel.AdultNormal());
            _isl.StartSimulation();            // queued: the start goes alone
            _isl.SetDataRateDivider(4);

            // Simple commands share one message type and differ only by CommandId, so the list
            // mixes command ids with message types, and the loop checks whichever kind each entry
            // is.
            var expected = new object[]
            {
                MessageType.LungUpdateModel, LungCommandId.LungCommandStartSim, LungCommandId.LungCommandStopSim,
                LungCommandId.LungCommandGetStatus, LungCommandId.LungCommandClearModelBuffer,
                MessageType.LungUpdateModel, LungCommandId.LungCommandStartSim, MessageType.LungSetOptions
            };
            foreach (var want in expected)
            {
                var frame = _received.Take();
                if (want is LungCommandId id)
                {
                    Assert.Equal(MessageType.LungSimpleCommand, frame.MessageType);
                    Assert.Equal(id, LungSimpleCommandMessage.Parser.ParseFrom(frame.Data).CommandId);
                }
                else
                    Assert.Equal(want, frame.MessageType);
                if (frame.MessageType == MessageType.LungSetOptions)
                {
                    var opts = LungSetOptionsMessage.Parser.ParseFrom(frame.Data);
                    Assert.Equal(4, opts.DataRateDivider);
                    // The options message carries only the divider; the piston diameter, which the
                    // call never sets, arrives as NaN.
                    Assert.True(float.IsNaN(opts.PistonDiameter));
                }
            }
        }

        [Fact]
        public async Task DeviceFramesRaiseLungDataAndStatusEvents()
        {
            var data = new TaskCompletionSource<LungData>();
            var status = new TaskCompletionSource<IslStatus>();
            // TrySetResult rather than SetResult, so that later frames raising the same event
            // again do not throw.
            _isl.LungDataReceived += (s, e) => data.TrySetResult(e.Data);
            _isl.StatusReceived += (s, e) => status.TrySetResult(e.Status);

            _device.TransmitBytes(new LungDataMessage
            {
                LoopTime = 1024, AirwayPressure = 12.5f, TrachealPressure = 11f, ModelPressureLeft = 9f, ModelPressureRight = 8f,
                ModelVolumeLeft = 0.25f, ModelVolumeRight = 0.2f, PistonVolumePrimary = 0.45f, SpontBreathPressure = -3f, BreathCount = 7
            }.ToByteArray(), MessageType.LungData);
            _device.TransmitBytes(new LungStatusMessage { FirmwareVersion = "4.2", SimulationRunning = true, DataRateDivider = 2 }.ToByteArray(), MessageType.LungStatus);

            // The timeout fails the test instead of hanging it if an event is never raised.
            var d = await data.Task.WaitAsync(TimeSpan.FromSeconds(5));
            var st = await status.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal((1024f, 12.5f, 11f, 9f, 8f, 0.25f, 0.2f, 0.45f, -3f, 7),
                (d.LoopTime, d.AirwayPressure, d.TrachealPressure, d.ModelPressureLeft, d.ModelPressureRight,
                 d.ModelVolumeLeft, d.ModelVolumeRight, d.PistonVolumePrimary, d.SpontBreathPressure, d.BreathCount));
            Assert.Equal(("4.2", true, 2), (st.FirmwareVersion, st.SimulationRunning, st.DataRateDivider));
            // The status passed to the event is the same object that is kept as LastStatus.
            Assert.Same(st, _isl.LastStatus);
        }

        [Fact]
        public void SetDataRateDividerRefusesZero()
        {
            // Zero fails the argument check; after Close, even a valid divider is refused with
            // InvalidOperationException.
            Assert.Throws<ArgumentOutOfRangeException>(() => _isl.SetDataRateDivider(0));
            _isl.Close();
            Assert.Throws<InvalidOperationException>(() => _isl.SetDataRateDivider(1));
        }
    }

    public class FramingTests
    {
        /// <summary>
        /// The first byte is read as the message type and the rest as data, as the valid case
        /// asserts; the 0x90 bytes are the ones Encode must double.
        /// </summary>
        static readonly byte[] Payload = { 3, 0x90, 0x83, 0x90, 0x90, 0x82, 0xFF, 7 };

        /// <summary>
        /// Raw bytes written into one end of a pty pair; an IslSerialPort on the other end reports
        /// what it makes of them.
        /// </summary>
        [Theory]
        [InlineData("good", true)]
        [InlineData("crc", false)]
        [InlineData("escape", false)]
        public async Task FramesAreReportedValidOrInvalid(string frameKind, bool valid)
        {
            // Going by the expected bytes in EncodeDoublesEveryDleAndDecodeUndoesIt, index 5 is
            // the copy that doubles the payload's first 0x90.
            var frame = new AslEncoder().Encode(Payload).ToArray();
            // Flipping one bit of the last byte must make the frame fail its check.
            if (frameKind == "crc")
                frame[^1] ^= 0x01;
            if (frameKind == "escape")      // the first DLE's double replaced by data: a lone DLE
                frame[5] = 5;

            using var pty = new PtyPair();
            using var port = new IslSerialPort(pty.A);
            var valids = new FrameQueue(port);
            var invalid = new TaskCompletionSource<byte[]>();
            port.InvalidMessageReceived += (s, e) => invalid.TrySetResult(e.RawData);
            port.Open();
            using var raw = new SerialPort(pty.B);
            raw.Open();
            raw.Write(frame, 0, frame.Length);

            if (valid)
            {
                var got = valids.Take();
                Assert.Equal((MessageType)3, got.MessageType);
                Assert.Equal(Payload.Skip(1), got.Data);
            }
            else
            {
                // An invalid frame is reported with its raw bytes exactly as they were written,
                // and none of it reaches the valid queue.
                Assert.Equal(frame, await invalid.Task.WaitAsync(TimeSpan.FromSeconds(5)));
                // Any is given a short wait, so a valid frame that arrives late would still be
                // caught.
                Assert.False(valids.Any(200));
            }
        }

        [Fact]
        public void EncodeDoublesEveryDleAndDecodeUndoesIt()
        {
            var encoder = new AslEncoder();
            var frame = encoder.Encode(Payload).ToArray();
            // Only the first 16 bytes are compared, which is enough to show each 0x90 of the
            // payload written twice.
            Assert.Equal(new byte[] { 0xFF, 0x90, 0x82, 3, 0x90, 0x90, 0x83, 0x90, 0x90, 0x90, 0x90, 0x82, 0xFF, 7, 0x90, 0x83 }, frame.Take(16));
            // Decoding the whole encoded frame returns the payload with its type byte still at the
            // front.
            Assert.Equal(Payload, encoder.Decode(frame));
        }

        [Fact]
        public void FrameWhosePayloadEndsInDleArrivesValid()
        {
            using var pty = new PtyPair();
            using var receiver = new IslSerialPort(pty.A);
            using var sender = new IslSerialPort(pty.B);
            var valids = new FrameQueue(receiver);
            receiver.Open();
            sender.Open();

            // The data ends in DLE_BYTE, so the receiver must take its doubled copy as data even
            // though it is the last byte of the payload.
            sender.TransmitBytes(new byte[] { 7, AslEncoder.DLE_BYTE }, MessageType.LungData);

            var got = valids.Take();
            Assert.Equal(MessageType.LungData, got.MessageType);
            Assert.Equal(new byte[] { 7, AslEncoder.DLE_BYTE }, got.Data);
        }
    }

    public class BreathProfileGeneratorTests
    {
        [Theory]
        [InlineData(12f, 5f, 2500)]
        [InlineData(30f, 5f, 1000)]
        [InlineData(12f, 0f, 2500)]
        [InlineData(0f, 5f, 2500)]
        public void ProfileSpansOneBreathPeriod(float rate, float effort, int length)
        {
            // Lengths trace to 500 samples a second over one breath period: 12 bpm is a 5 s
            // period, so 2500 samples, and 30 bpm is 2 s, so 1000; a rate of 0 still gives 2500.
            var profile = new BreathProfileGenerator { InspPressure = effort, Rate = rate }.PressureProfile;
            Assert.Equal(length, profile.Count);
            if (rate == 0 || effort == 0)
            {
                Assert.All(profile, p => Assert.Equal(0f, p));
                return;
            }
            // Sine rise to -effort over 26 % of the period, sine release over 24 %, then rest.
            int peak = profile.IndexOf(profile.Min());
            Assert.Equal(-effort, profile[peak], 3);
            // For 2500 samples the peak must fall between 648 and 651, close to 0.26 × 2500 = 650.
            Assert.InRange(peak, (int)(0.26 * length) - 2, (int)(0.26 * length) + 1);
            Assert.All(profile.Take(peak), p => Assert.InRange(p, -effort, 0f));
            // From sample 1251 on, past half the period, the profile stays at zero.
            Assert.All(profile.Skip((int)(0.5 * length) + 1), p => Assert.Equal(0f, p, 3));
        }

        [Fact]
        public void ZeroRiseAndHoldStillGivesAFullProfile()
        {
            // Zero rise and hold must not shorten the profile: 12 bpm still gives 2500 samples.
            var profile = new BreathProfileGenerator { InspRise = 0, InspHold = 0, Rate = 12 }.PressureProfile;
            Assert.Equal(2500, profile.Count);
        }
    }
}
