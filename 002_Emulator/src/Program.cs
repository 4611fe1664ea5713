/*
 * Reads the serial port name from the command line and checks it against the ports present. It
 * then runs the emulator on that port with console logging until RunEmulator returns.
 */
using AltaLor.Isl.Emulator;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using System.Linq;

class Program
{
    static async Task Main(string[] args)
    {
        // The default token can never be cancelled, so RunEmulator returns only after an exception
        // inside its loop.
        CancellationToken ct = default;

        ConsoleLoggerOptions logOptions = new ConsoleLoggerOptions();
        logOptions.LogToStandardErrorThreshold = LogLevel.Debug;

        var loggerFactory = LoggerFactory.Create(builder =>
        {
            builder.AddConsole();
        });

        var programLogger = loggerFactory.CreateLogger<Program>();

        try
        {
            // GetCommandLineArgs puts the program path at index 0, so the port name is at index 1.
            var cargs = System.Environment.GetCommandLineArgs();
            if (cargs.Length < 2)
            {
                programLogger.LogError("Usage: isl-pc-emulator [COM PORT]");
                return;
            }

            var portNames = System.IO.Ports.SerialPort.GetPortNames();
            // Upper-casing lets "com3" match "COM3", because Contains compares strings
            // case-sensitively.
            var selectedPort = cargs[1].ToUpper();
            if (!portNames.Contains(selectedPort))
            {
                programLogger.LogError("Serial port {0} does not exist on this computer.", selectedPort);
                return;
            }

            programLogger.LogInformation("Starting emulator on {0}", selectedPort);

            Emulator emu = new Emulator(loggerFactory.CreateLogger<Emulator>(), selectedPort);
            await emu.RunEmulator(ct);

            programLogger.LogInformation("Terminating emulator");
        }
        finally
        {
            // Disposing the factory in finally flushes the console logger on every exit path,
            // including the usage errors.
            loggerFactory.Dispose();
        }
    }

}
