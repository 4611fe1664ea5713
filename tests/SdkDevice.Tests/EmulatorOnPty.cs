using Isl.Tests;
using Microsoft.Extensions.Logging.Abstractions;
using EmulatorProgram = AltaLor.Isl.Emulator.Emulator;

namespace SdkDevice.Tests
{
    /// <summary>
    /// 002's emulator on a pty pair, where the SDK's ConnectASL finds it (as examples/SdkExample
    /// sets it up): the SDK opens the port EMULATE.ISL names, upper-cased and relative to its
    /// assembly folder, so the pty's end is linked there as COM2.
    /// </summary>
    public sealed class EmulatorOnPty : IDisposable
    {
        static readonly string Folder = AppContext.BaseDirectory;
        readonly PtyPair _pty = new();
        readonly CancellationTokenSource _stop = new();
        readonly Task _emulator;

        public EmulatorOnPty()
        {
            // RunEmulator returns at its first idle wait, with its port open, and then keeps running.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            _emulator = new EmulatorProgram(NullLogger<EmulatorProgram>.Instance, _pty.A).RunEmulator(_stop.Token);
            SynchronizationContext.SetSynchronizationContext(context);
            File.CreateSymbolicLink(Path.Join(Folder, "COM2"), _pty.B);
            File.WriteAllText(Path.Join(Folder, "EMULATE.ISL"), "COM2");
        }

        public void Dispose()
        {
            File.Delete(Path.Join(Folder, "COM2"));
            File.Delete(Path.Join(Folder, "EMULATE.ISL"));
            _stop.Cancel();
            _emulator.Wait(5000);
            _pty.Dispose();
        }
    }
}
