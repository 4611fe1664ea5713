using System.Diagnostics;
using System.IO.Pipes;
using AltaLor.SDK.Bridge;
using Xunit;

namespace Bridge.Tests;

// The tests use the bridge's fixed pipe names, so they stay in one class and run one at a time.
public class BridgeTests
{
    [Fact]
    public void VelmeLix_DrivesEveryCommandThroughTheBridge()
    {
        RunBridge("SimMan1=127.0.0.1=SimMan3G", staticIp: "127.0.0.1", bridge =>
        {
            var velmeLix = new VelmeLix();
            Assert.StartsWith("Connection established.", velmeLix.Test("x"));

            Assert.True(velmeLix.Connect("SimMan1"));
            Assert.Equal("127.0.0.1", velmeLix.ManikinIPAddress.ToString());
            Assert.Equal("SimMan3G", velmeLix.ManikinType);
            Assert.Equal("SimMan1", velmeLix.ManikinName);

            Assert.Contains("\"ManikinState\":2", velmeLix.Updates());
            Assert.Equal("SimMan3G", velmeLix.ManikinInfo.ManikinType);
            Assert.Equal("127.0.0.1", velmeLix.ManikinInfo.ManikinAddress);

            // A successful CONNECT puts the manikin in lung mode 3; a bare command reads the value back.
            Assert.Equal(3, velmeLix.SetLungMode(null));
            velmeLix.LungMode = 0;
            Assert.Equal(0, velmeLix.SetLungMode(null));
            velmeLix.LungVolume = 500;
            Assert.Equal(500, velmeLix.SetVolume(null));
            velmeLix.RightMainstem = 1;
            Assert.Equal(1, velmeLix.SetRightMainstem(null));
            velmeLix.OneCompartment = true;
            Assert.True(velmeLix.SetOneCompartment(null));
            Assert.Equal(1, velmeLix.SetInEqualsOut(null));
            velmeLix.InEqualsOut = 0;
            Assert.Equal(0, velmeLix.SetInEqualsOut(null));

            Assert.Equal("Exiting", velmeLix.Disconnect());
            Assert.True(bridge.WaitForExit(10000));
            velmeLix.Exit();
        });
    }

    [Fact]
    public void Bridge_AnswersUnknownCommandsAndConnectsOnlyToAManikinItFinds()
    {
        RunBridge("SimMan1=127.0.0.1", staticIp: null, bridge =>
        {
            using var requests = new NamedPipeClientStream("LaerdalAPIWrapper");
            requests.Connect(10000);
            using var events = new NamedPipeServerStream("LaerdalAPIEvents");
            events.WaitForConnection();
            var reader = new StreamReader(requests);
            var writer = new StreamWriter(requests) { AutoFlush = true };
            string Ask(string command)
            {
                writer.WriteLine(command);
                return reader.ReadLine();
            }

            Assert.Equal("UNKNOWN", Ask("STEM|1"));
            Assert.Equal("False|127.0.0.1|Unknown|Adult|No Name", Ask("CONNECT|Nobody"));
            // Discovery matches a name that the manikin's computer name contains.
            Assert.Equal("True|127.0.0.1|Unknown|Adult|Sim", Ask("connect|Sim"));
            Assert.Equal("Exiting", Ask("EXIT"));
            Assert.True(bridge.WaitForExit(10000));
        });
        // A staticip.txt address that no manikin has.
        RunBridge("SimMan1=127.0.0.2", staticIp: "127.0.0.1", bridge =>
        {
            var velmeLix = new VelmeLix();
            Assert.False(velmeLix.Connect("SimMan1"));
            Assert.Equal("Exiting", velmeLix.Disconnect());
            Assert.True(bridge.WaitForExit(10000));
            velmeLix.Exit();
        });
    }

    [Fact]
    public void Bridge_EndsWhenTheHostClosesItsRequestPipeWithoutExit()
    {
        RunBridge("SimMan1=127.0.0.1", staticIp: null, bridge =>
        {
            var requests = new NamedPipeClientStream("LaerdalAPIWrapper");
            requests.Connect(10000);
            using var events = new NamedPipeServerStream("LaerdalAPIEvents");
            events.WaitForConnection();

            requests.Dispose();

            Assert.True(bridge.WaitForExit(10000));
        });
    }

    /// <summary>
    /// Starts the bridge (013's built dll) in a temporary working folder, with the manikins the host
    /// stand-in discovers and, when given, the staticip.txt setting, and runs body against it.
    /// </summary>
    private static void RunBridge(string manikins, string staticIp, Action<Process> body)
    {
        var folder = Directory.CreateTempSubdirectory("bridge-").FullName;
        if (staticIp != null)
        {
            File.WriteAllText(Path.Combine(folder, "staticip.txt"), staticIp + Environment.NewLine);
        }
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LaerdalSimulatorBridge.dll"));
        start.Environment["SIMULATOR_MANIKINS"] = manikins;
        using var bridge = Process.Start(start)!;
        bridge.OutputDataReceived += (_, _) => { };
        bridge.BeginOutputReadLine();
        try
        {
            var run = Task.Run(() => body(bridge));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "The bridge did not answer in time.");
        }
        finally
        {
            if (!bridge.HasExited)
            {
                bridge.Kill();
            }
            Directory.Delete(folder, true);
            // The bridge leaves its request pipe open when it exits; on Linux that is a socket file here.
            File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_LaerdalAPIWrapper"));
        }
    }
}
