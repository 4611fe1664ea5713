using Xunit;
using System.Diagnostics;
using PipeConnector;
using PipeConnector.ClientDataHandler;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PipeConnector.Tests
{
    /// <summary>
    /// Runs the PeltaBex stand-in as a process on the shipped VR3 file. The pipes of this test
    /// run live in a folder of its own (TMPDIR, which both ends take their pipe paths from).
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private static readonly string PipeFolder = Directory.CreateTempSubdirectory("pipes").FullName;
        private readonly Process process;

        static StandIn()
        {
            Environment.SetEnvironmentVariable("TMPDIR", PipeFolder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(PipeFolder, true);
        }

        public StandIn(string Port = null)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PeltaBex.dll"));
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "lung.vr3"));
            if (Port != null) start.ArgumentList.Add(Port);
            start.Environment["TMPDIR"] = PipeFolder;
            process = new Process { StartInfo = start };
            // Its output is read to the end, so the stand-in never waits on a full pipe.
            using var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (sender, e) => { if (e.Data == "ready") ready.Set(); };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(20)), "the stand-in did not start");
        }

        /// <summary>
        /// A client as the plug-ins make one: pipe, reader thread, main handler.
        /// </summary>
        public static MainHandler Connect(string PipeName)
        {
            var pipe = new PipeClient();
            Assert.True(pipe.Start(PipeName));
            new Thread(pipe.ReadData) { IsBackground = true }.Start();
            return new MainHandler(pipe);
        }

        public static void WaitFor(Func<bool> Condition)
        {
            Assert.True(SpinWait.SpinUntil(Condition, TimeSpan.FromSeconds(5)));
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
