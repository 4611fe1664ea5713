/*
 * MonitorApp plays the monitor app over HTTP on loopback. It queues every request, keeps the body
 * of the last POST to /vitals, and answers any request for /vitals with that body, which lets a
 * later read bring the posted values back. The tests point VitalsHandler at its port, set the
 * static TruMonitorConnected flag so calls go out and reset it in finally, then check what was
 * posted and what the read-back events carry.
 */
using Xunit;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Models;
using AltaLor.SDK.Vitals;
using Newtonsoft.Json.Linq;

namespace SdkPeripheral.Tests;

/// <summary>
/// The monitor app on loopback: records each request and answers GET vitals with the vitals last posted.
/// </summary>
public sealed class MonitorApp : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// Starts as an empty JSON object, so a read of /vitals before any POST gets "{}".
    /// </summary>
    private string _vitals = "{}";

    public int Port { get; }
    public ConcurrentQueue<(string Method, string Path, string Body)> Requests { get; } = new();

    public MonitorApp()
    {
        // Binding port 0 lets the OS pick a free port; it is read and released so that the
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // HttpListener needs each prefix to end with a slash.
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        // Serve runs in the background until Dispose closes the listener.
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Once Dispose closes the listener, the pending GetContextAsync throws and the loop
            // ends.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            string path = context.Request.Url!.AbsolutePath;
            Requests.Enqueue((context.Request.HttpMethod, path, body));
            if (context.Request.HttpMethod == "POST" && path == "/vitals")
                _vitals = body;
            // Every request gets an answer: /vitals returns the stored body whatever the method,
            // and any other path gets "{}".
            byte[] answer = System.Text.Encoding.UTF8.GetBytes(path == "/vitals" ? _vitals : "{}");
            await context.Response.OutputStream.WriteAsync(answer);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

public class VitalsMonitorTests
{
    [Fact]
    public async Task Vitals_and_labs_go_to_the_monitor_at_the_address_set_and_read_back()
    {
        using var monitor = new MonitorApp();
        using var recorder = new Recorder();
        await Sdk.VitalsHandler.InitConnectionSettings();
        Sdk.VitalsHandler.UpdateConnectionSettings(false, "127.0.0.1", monitor.Port.ToString());
        PeripheralHelper.TruMonitorConnected = true;
        try
        {
            // _vitalsControl is reached through the type, so it is the static control that the
            // handler set up for the address given above.
            var monitorControl = VitalsHandler._vitalsControl;
            Assert.True(await monitorControl.SetAllParameters(new VitalsParameters { HeartRate = 72, Systolic = 120, Diastolic = 80 }, new VitalsWaveforms { Ecg = 3 }));
            Assert.True(await monitorControl.SetLabValue("bloodGas", "abg_ph", 7.31));
            Assert.True(await monitorControl.GetStatus());
            Assert.True(await monitorControl.GetCurrentValues());

            var posted = monitor.Requests.Where(r => r.Method == "POST").ToList();
            // Only the two setters post, vitals first and then investigations; GetStatus and
            // GetCurrentValues add no POST.
            Assert.Equal(new[] { "/vitals", "/investigations" }, posted.Select(r => r.Path));
            JObject labs = JObject.Parse(posted[1].Body);
            Assert.Equal(7.31, (double)labs.SelectToken("labs.bloodGas[?(@.key == 'abg_ph')].value")!);
            Assert.True((bool)labs.SelectToken("labVisibilities[?(@.type == 'bloodGas')].visible")!);

            // GetCurrentValues reads /vitals, which echoes the vitals posted above, so the event
            // carries heart rate 72, ECG waveform 3 and SpO2 hidden, since no SpO2 was set.
            var readBack = (TruMonitorData)recorder.Last("SendVitalsValues").Data;
            Assert.Equal(72, readBack.parameters.Single(p => p.type == "heartRate").value);
            Assert.Equal(3, readBack.waveforms.Single(w => w.type == "ecg").waveformId);
            Assert.False(readBack.visibilities.Single(v => v.type == "spo2").visible);
        }
        finally
        {
            PeripheralHelper.TruMonitorConnected = false;
        }
    }

    [Fact]
    public async Task An_image_name_leading_out_of_the_investigations_folder_is_refused_unsent()
    {
        using var monitor = new MonitorApp();
        await Sdk.VitalsHandler.InitConnectionSettings();
        Sdk.VitalsHandler.UpdateConnectionSettings(false, "127.0.0.1", monitor.Port.ToString());
        PeripheralHelper.TruMonitorConnected = true;
        try
        {
            // The name climbs out of the folder with "..", so the call returns false, and the
            // empty request queue shows that nothing at all reached the monitor.
            Assert.False(await Sdk.VitalsHandler.SendTempImage("../../../../SdkPeripheral.Tests.dll"));
            Assert.Empty(monitor.Requests);
        }
        finally
        {
            PeripheralHelper.TruMonitorConnected = false;
        }
    }
}
