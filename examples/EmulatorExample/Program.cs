// The emulator on one end of a socat pty pair, 012's Isl on the other:
//   socat pty,raw,echo=0,link=/tmp/ttyEmu pty,raw,echo=0,link=/tmp/ttyIsl &
//   dotnet run --project examples/EmulatorExample -- /tmp/ttyEmu /tmp/ttyIsl
using AltaLor.Isl;
using AltaLor.Isl.Emulator;
using Microsoft.Extensions.Logging;

using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
using var stop = new CancellationTokenSource();

// RunEmulator returns at its first idle wait, with its port open, and then keeps running.
var emulator = new Emulator(loggerFactory.CreateLogger<Emulator>(), args[0]);
var run = emulator.RunEmulator(stop.Token);

using var isl = new Isl(new IslSerialPort(args[1]));
isl.LungDataReceived += (s, e) => Console.WriteLine(
    $"step {e.Data.LoopTime,5}  muscle {e.Data.SpontBreathPressure,6:F2} cmH2O  volume {e.Data.PistonVolumePrimary * 1000,6:F1} mL");
isl.Open();
isl.EnqueueModel(LungModel.AdultNormal());
isl.SetDataRateDivider(250);   // one frame every 250 loop ticks: 8 a second
isl.StartSimulation();

await Task.Delay(6000);
isl.StopSimulation();
stop.Cancel();
await run;
