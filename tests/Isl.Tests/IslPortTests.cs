using AltaLor.Isl;
using Xunit;

namespace Isl.Tests
{
    public class IslPortTests
    {
        [Fact]
        public void FrameWhosePayloadEndsInDleArrivesValid()
        {
            using var pty = new PtyPair();
            using var receiver = new IslSerialPort(pty.A);
            using var sender = new IslSerialPort(pty.B);
            var valids = new FrameQueue(receiver);
            receiver.Open();
            sender.Open();

            sender.TransmitBytes(new byte[] { 7, AslEncoder.DLE_BYTE }, MessageType.LungData);

            var got = valids.Take();
            Assert.Equal(MessageType.LungData, got.MessageType);
            Assert.Equal(new byte[] { 7, AslEncoder.DLE_BYTE }, got.Data);
        }
    }
}
