/*
 * Drives a networked patient monitor over HTTP. Vitals, waveforms, lab results, images, notes and
 * display options are serialised with Json.NET and posted to endpoints under a base URL, which is
 * built when PeripheralHelper reports the monitor connected and cleared when it disconnects. Lab
 * and image state lives in CurrentInvestigations. The constructor seeds it, and the lab, image and
 * display methods change it and then, in most cases, post the whole object to the investigations
 * endpoint. Vital-sign changes instead post small TruMonitorData payloads to the vitals endpoint,
 * and single parameter changes through SetParam are throttled by a shared three-second timer that
 * batches later changes into one send. Results and state reach listeners through the static
 * OnDataReceived and StoreVitalsInvestigations events.
 */
#nullable disable
using Newtonsoft.Json;
using AltaLor.SDK.Scenario;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Models;
using AltaLor.SDK.DataModels;
using System.Timers;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Cryptography;
using System.Linq;

namespace AltaLor.SDK.FunctionClasses
{
    /// <summary>
    /// One instance serves one ASLControl. Until a connect event fills _url, the endpoint strings
    /// stay relative, such as "vitals". HttpClient without a BaseAddress refuses a relative address
    /// with an exception, and the methods' try blocks turn that into a false result.
    /// </summary>
    public class TruMonitorControl
    {
        /// <summary>
        /// Monitor host. It comes from the connection settings when they are set by hand, or from
        /// PeripheralHelper.ServerIP otherwise, and is only used to build _url.
        /// </summary>
        private string _deviceIP;

        /// <summary>
        /// Monitor port as text, from the same source as _deviceIP; it is only used to build _url.
        /// </summary>
        private string _port;

        private string _url;

        /// <summary>
        /// Stays null until InitConnectionSettings runs. While it is null,
        /// TruMonitorConnectionChanged falls back to the discovered server address and port.
        /// </summary>
        private TruMonitorConnectionSettings _connectionSettings;

        /// <summary>
        /// Static, so subscribers receive investigations raised by every instance. It is raised
        /// through OnStoreVitalsInvestigations, and the callers shown do so only when
        /// ASLControl.Mode is not Standalone.
        /// </summary>
        public static event EventHandler<VitalsInvestigationArgs> StoreVitalsInvestigations;
        private readonly ASLControl _aslControl;

        /// <summary>
        /// Static channel for everything sent to listeners. Each payload names its target through
        /// CallType "HubCall" and a MethodName such as SendVitalsValues or
        /// SendCurrentInvestigations, with Data carrying the value.
        /// </summary>
        public static event Scenario.ScenarioHandler.DataReceivedEvent OnDataReceived;

        /// <summary>
        /// Three-second batching window for SetParam, shared by all instances because it is static.
        /// Each constructor adds its own Elapsed handler, so one elapse runs the handler of every
        /// instance created. A System.Timers.Timer repeats by default, so Mon_lock_timer_Elapsed
        /// switches it off after its single send; the handler runs on a thread-pool thread, not the
        /// caller's.
        /// </summary>
        private static System.Timers.Timer mon_lock_timer = new System.Timers.Timer(3000);

        /// <summary>
        /// Passes the same Investigations reference to handlers, so a handler that keeps it sees
        /// later changes this class makes to CurrentInvestigations.
        /// </summary>
        public void OnStoreVitalsInvestigations(Investigations data)
        {
            StoreVitalsInvestigations?.Invoke(this, new VitalsInvestigationArgs(data));
        }

        /// <summary>
        /// Payload for StoreVitalsInvestigations; newData holds the very object given to the
        /// constructor, not a copy.
        /// </summary>
        public class VitalsInvestigationArgs : EventArgs
        {
            public Investigations newData;

            public VitalsInvestigationArgs(Investigations data)
            {
                newData = data;
            }
        }

        /// <summary>
        /// Local mirror of what the monitor's investigations view should show. Methods change it
        /// first and post the whole object afterwards, so any change that was not yet sent goes out
        /// with the next post to the investigations endpoint.
        /// </summary>
        public Investigations CurrentInvestigations { get; set; }

        public TruMonitorConnectionSettings ConnectionSettings => _connectionSettings;

        private bool _connected = false;

        private string apiKey = "YOUR_API_KEY";

        /// <summary>
        /// Parameters collected while mon_lock_timer is running. SetParam adds or updates entries
        /// here, and Mon_lock_timer_Elapsed posts the object and replaces it with a fresh empty
        /// one.
        /// </summary>
        TruMonitorData truMonDataAfterLock = new TruMonitorData();

        /// <summary>
        /// One client per instance with no BaseAddress, so every request needs an absolute URL
        /// built from _url.
        /// </summary>
        private HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Subscribes to the connection and server-address events raised through PeripheralHelper,
        /// hooks the shared lock timer and seeds CurrentInvestigations. Seeding has to happen
        /// before any lab call, because SetAllLabs looks up every standard key and group entry with
        /// Single and throws if one is missing.
        /// </summary>
        public TruMonitorControl(ASLControl aslControl)
        {
            _aslControl = aslControl;

            PeripheralHelper.TruMonitorConnectedEvent += TruMonitorConnectionChanged;
            PeripheralHelper.TruMonitorDisconnectedEvent += TruMonitorConnectionChanged;
            PeripheralHelper.VirtualVentilatorConnectedEvent += VirtualVentilatorConnectionChanged;
            PeripheralHelper.VirtualVentilatorDisconnectedEvent += VirtualVentilatorConnectionChanged;
            PeripheralHelper.ServerIPChangedEvent += ServerIPChanged;
            mon_lock_timer.Elapsed += Mon_lock_timer_Elapsed;

            CurrentInvestigations = new Investigations();
            AddAllLabsInvisible();
        }
        /// <summary>
        /// Creates the connection settings and calls UpdateSettings(true) on them. Await this
        /// before the monitor's connect event fires if hand-set address and port are to be used;
        /// otherwise the connect handler sees null settings and uses the discovered server address.
        /// </summary>
        public async Task InitConnectionSettings()
        {
            _connectionSettings = new TruMonitorConnectionSettings();
            await _connectionSettings.UpdateSettings(true);
        }

        /// <summary>
        /// Fires when mon_lock_timer's three seconds have passed since SetParam opened the window,
        /// and posts every parameter batched in truMonDataAfterLock to the vitals endpoint in one
        /// request. After a success status, a failure status or an exception alike, it replaces the
        /// batch with an empty object and stops the timer, so the next SetParam call is sent at
        /// once and opens a new window. With nothing batched, an empty TruMonitorData is still
        /// posted.
        /// </summary>
        private async void Mon_lock_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The batch is serialised at fire time, so every value SetParam stored up to this
            // moment is included. Values SetParam writes into the batch while the POST is being
            // awaited are replaced along with the object when the handler resets the field.
            var httpContent = new StringContent(JsonConvert.SerializeObject(truMonDataAfterLock), Encoding.UTF8, "application/json");

            // StringContent built with a media type sets a Content-Type that carries a charset
            // parameter; this line replaces it with bare application/json. The same pattern recurs
            // before every JSON post in this class.
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url+"vitals", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    Console.WriteLine("Set params after lock");
                    truMonDataAfterLock = new TruMonitorData();
                    mon_lock_timer.Enabled = false;
                }
                else
                {
                    Console.WriteLine("Error setting params after lock");
                    truMonDataAfterLock = new TruMonitorData();
                    mon_lock_timer.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error setting params after lock "+ex.ToString());
                truMonDataAfterLock = new TruMonitorData();
                mon_lock_timer.Enabled = false;
            }
        }

        /// <summary>
        /// Runs when the monitor connects or disconnects. On connect, the base URL is built from the
        /// address and port in the connection settings when they are set by hand, else from the
        /// server address and monitor port; then the last known breath rate is pushed through
        /// SetParam, which also opens a batching window, and listeners are told the link is up. On
        /// disconnect, the base URL is cleared and listeners are told the link is down, without the
        /// monitor port.
        /// </summary>
        private async void TruMonitorConnectionChanged(object sender, EventArgs args)
        {
            // Reads the shared connection flag rather than the event arguments, so this one
            // handler serves both the connect and the disconnect event.
            if (PeripheralHelper.TruMonitorConnected)
            {
                // The settings count as hand-set only when they are loaded and default discovery
                // is off; null settings count as discovery.
                bool setByHand = _connectionSettings != null && !_connectionSettings.UseDefaultDiscovery;
                _deviceIP = setByHand ? _connectionSettings.PmIpAddress.ToString() : PeripheralHelper.ServerIP;
                _port = setByHand ? _connectionSettings.PmPortNumber.ToString() : PeripheralHelper.TruMonitorPort;
                _url = "http://" + _deviceIP + ":" + _port + "/";
                // Replays the last breath rate the helper holds so the monitor receives it on
                // connect. Because this goes through SetParam, it opens the shared three-second
                // window, and other single parameters set within it are batched rather than sent
                // at once.
                if (PeripheralHelper.CurrentBreathRate != "" && PeripheralHelper.CurrentBreathRate != null)
                {
                    await SetParam("rr", PeripheralHelper.CurrentBreathRate);
                }
                // Announces the link as up with the discovered server address and monitor port,
                // even when the URL was built from hand-set settings.
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = true,
                    ServerIP = PeripheralHelper.ServerIP,
                    TruMonitorPort = PeripheralHelper.TruMonitorPort,
                    CallType = "HubCall",
                    MethodName = "SendVitalsConnectionStatus"
                });
            }
            else
            {
                // With the base URL cleared, later requests are relative, so they throw inside
                // their try blocks and report false instead of reaching the old address.
                _url = "";
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = false,
                    ServerIP= PeripheralHelper.ServerIP,
                    CallType = "HubCall",
                    MethodName = "SendVitalsConnectionStatus"
                });
            }
        }

        /// <summary>
        /// Relays the ventilator link state to listeners. On connect, a device other than
        /// Standalone is switched with ASLControl.SetStandalone, and listeners are told of the
        /// device change only after that await completes.
        /// </summary>
        private async void VirtualVentilatorConnectionChanged(object sender, EventArgs args)
        {
            if (PeripheralHelper.VentMonitorConnected)
            {
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = true,
                    ServerIP = PeripheralHelper.ServerIP,
                    TruMonitorPort = PeripheralHelper.TruMonitorPort,
                    CallType = "HubCall",
                    MethodName = "SendVentConnectionStatus"
                });
                if (ASLControl.Device != "Standalone")
                {
                    await _aslControl.SetStandalone();
                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                    {
                        Data = "Device changed to Emulator as Virtual Ventilator is connected",
                        CallType = "HubCall",
                        MethodName = "SendDeviceChangedMessage"
                    });
                }
            }
            else
            {
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = false,
                    ServerIP = PeripheralHelper.ServerIP,
                    CallType = "HubCall",
                    MethodName = "SendVentConnectionStatus"
                });
            }
        }
        /// <summary>
        /// Forwards a changed server address to listeners under SendDeviceChangedMessage with no
        /// Data. _url is not rebuilt here; that happens only on the next monitor connect event.
        /// </summary>
        private async void ServerIPChanged(object sender, EventArgs args)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                ServerIP = PeripheralHelper.ServerIP,
                CallType = "HubCall",
                MethodName = "SendDeviceChangedMessage"
            });
        }
        /// <summary>
        /// Seeds each of the five lab groups with its keys, a value of 0, a unit label and true as
        /// the last argument, then adds one visibility entry per group, created with false.
        /// SetAllLabs and SetLabValue look these entries up by key, so each key must appear exactly
        /// once, and a key added here becomes available to those lookups.
        /// </summary>
        private void AddAllLabsInvisible()
        {
            // BLOOD GASES
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_ph", 0, null, true));
            // Unit labels are display text in brackets. Entries without a unit, such as pH here,
            // INR and the viral swabs, pass null instead.
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_pco", 0, "(kPa)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_po", 0, "(kPa)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_base_excess", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_hco", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_sao", 0, "(%)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_f", 0, "(%)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_lactate", 0, "(mmol/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_na", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_k", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_glucose", 0, "(mg/dL)", true));
            // Each group entry uses the same name as the list it governs, and SetAllLabs,
            // HideAllLabs and SetLabValue fetch it by that name.
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("bloodGas", false));

            // BIOCHEMISTRY
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_na", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_k", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_bun", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_creat", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_mg2", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_adjca2", 0, "(g/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_crp", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_bicarb", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_tropt", 0, "(ng/mL)", true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("biochemistry", false));

            // HAEMATOLOGY
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_hb", 0, "(g/dL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_wcc", 0, "(10³/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_neutrophils", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_lymphocytes", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_monocytes", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_bands", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_eosinophils", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_basophils", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_plt", 0, "(10³/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_mcv", 0, "(fL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_hct", 0, "(%)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_esr", 0, "(mm/h)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_ddimer", 0, "(µg/mL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_pt", 0, "(s)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_aptt", 0, "(s)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_fibrinogen", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_inr", 0, null, true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("haem", false));

            // ADDITIONAL LABS
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_alt", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ast", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_alp", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_albumin", 0, "(g/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_total_protein", 0, "(g/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_bilirubin", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ggt", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ldh", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_procalcitonin", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ferritin", 0, "(U/L)", true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("additional", false));

            // VIRAL SWABS
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_sars_cov2", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_infl_a", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_infl_b", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_h1n1", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_resp_sync", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_adeno", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_rhino", 0, null, true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("viral", false));

            // Starts on the tab value "dismiss", the same value SetAllLabs and HideAllLabs put
            // back after they change the labs.
            CurrentInvestigations.displayOptions.displayTab = "dismiss";
        }
        /// <summary>
        /// Checks reachability with a GET on the status endpoint. Any success status gives true. A
        /// failure status, a network error or a missing base URL, which makes the address relative
        /// and throws, all give false, so callers cannot tell those cases apart.
        /// </summary>
        public async Task<bool> GetStatus()
        {
            try
            {
                HttpResponseMessage answer = await _httpClient.GetAsync(_url+"status" + "?");
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches the current vitals, parses them as TruMonitorData and forwards them to listeners
        /// as SendVitalsValues. It returns true only when the GET succeeded and the body parsed;
        /// invalid JSON makes JsonConvert throw inside the try, giving false with nothing sent.
        /// </summary>
        public async Task<bool> GetCurrentValues()
        {
            try
            {
                HttpResponseMessage answer = await _httpClient.GetAsync(_url + "vitals");
                if (answer.IsSuccessStatusCode)
                {
                    string values = await answer.Content.ReadAsStringAsync();
                    TruMonitorData truMonData = JsonConvert.DeserializeObject<TruMonitorData>(values);
                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                    {
                        Data = truMonData,
                        CallType = "HubCall",
                        MethodName = "SendVitalsValues"
                    });
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Uploads one image file from the app's Investigations image folder to the monitor's
        /// custom investigations endpoint. It returns false when the monitor is not connected, when
        /// the name leads outside that folder, or when the POST fails. A missing file makes
        /// ReadAllBytes throw outside the try, so the returned task ends with that exception
        /// instead of false.
        /// </summary>
        public async Task<bool> SendTempImage(string fileName)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // The folder path gets a trailing separator before it is normalised, and
                // GetFullPath keeps it, so the prefix test below matches whole folder names only.
                string imagesPath = System.IO.Path.Combine(dir, "wwwroot", "images", "TruMonitor", "Investigations") + System.IO.Path.DirectorySeparatorChar;
                // Both paths are normalised with GetFullPath before the prefix test, so a name
                // such as "../other.png" resolves to the parent folder and is rejected. The test
                // ignores case, in line with Windows paths.
                string basePath = System.IO.Path.GetFullPath(imagesPath);
                string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
                // Because basePath ends in a separator, a name such as "../Investigations2/a.png"
                // resolves to a sibling folder. Its path shares the text "Investigations" with the
                // base but not the separator after it, so it is rejected as well.
                if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                byte[] image = System.IO.File.ReadAllBytes(fullPath);
                ByteArrayContent httpContent = new ByteArrayContent(image);

                // The file bytes are sent raw in the body under a form-urlencoded content type,
                // and only the query string carries the file name.
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                try
                {
                    // The name goes into the query exactly as passed, not as the normalised path;
                    // SetAllImages lists the same string as temporaryImageFileName afterwards.
                    HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations/custom?filename="+fileName, httpContent);
                    if(answer.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Posts a caller-built JSON string to the vitals endpoint without parsing it, so any shape
        /// the caller builds is sent as is. It returns false when the monitor is disconnected, on a
        /// failure status or on an exception, and logs only the first and last of these.
        /// </summary>
        public async Task<bool> SetValues(string values)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                var httpContent = new StringContent(values, Encoding.UTF8, "application/json");

                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    HttpResponseMessage answer = await _httpClient.PostAsync(_url + "vitals", httpContent);
                    if (answer.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error setting vitals on Patient Monitor "+e.ToString());
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Can't set values. Patient Monitor not connected");
                return false;
            }
        }
        /// <summary>
        /// Wraps the note in VitalsNotes and posts it to the notes endpoint. Failure statuses give
        /// false without a log line, while exceptions are logged.
        /// </summary>
        public async Task<bool> SendNote(string note)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                if (note != null && note != "")
                {
                    try
                    {
                        VitalsNotes toSend = new VitalsNotes(note);
                        var httpContent = new StringContent(JsonConvert.SerializeObject(toSend), Encoding.UTF8, "application/json");

                        httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations/notes", httpContent);
                        if (answer.IsSuccessStatusCode)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error sending note to Patient Monitor " + e.ToString());
                        return false;
                    }
                }
                else
                {
                    // A null or empty note counts as success without contacting the monitor.
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one TruMonitorData holding a whole vitals state and posts it to the vitals
        /// endpoint without checking the connection flag. Each parameter with a value is added with
        /// transitionTime and its trace is shown; a missing value hides the trace and leaves the
        /// parameter out. For example, HeartRate 80, Systolic 120, Diastolic null and
        /// transitionTime 5 send heartRate 80 with ecg shown, bp and the other missing traces
        /// hidden, rr shown, and no waveforms.
        /// </summary>
        public async Task<bool> SetAllParameters(VitalsParameters parameters, VitalsWaveforms waveforms, int transitionTime = 0)
        {
            TruMonitorData newTruMonData = new TruMonitorData();

            // Add parameters to the TruMonitorData.parameters list
            if (parameters.HeartRate.HasValue)
            {
                newTruMonData.parameters.Add(new ParameterData("heartRate", parameters.HeartRate.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("ecg", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("ecg", false));
            }
            // Blood pressure needs both values. With only one of them given, neither is sent and
            // the bp trace is hidden.
            if (parameters.Systolic.HasValue && parameters.Diastolic.HasValue)
            {
                newTruMonData.parameters.Add(new ParameterData("systolic", parameters.Systolic.Value, transitionTime));
                newTruMonData.parameters.Add(new ParameterData("diastolic", parameters.Diastolic.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("bp", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("bp", false));
            }
            if (parameters.Spo2.HasValue)
            {
                newTruMonData.parameters.Add(new ParameterData("spo2", parameters.Spo2.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("spo2", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("spo2", false));
            }
            if (parameters.Etco2.HasValue)
            {
                newTruMonData.parameters.Add(new ParameterData("etco2", parameters.Etco2.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("etco2", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("etco2", false));
            }
            if (parameters.Rr.HasValue)
            {
                newTruMonData.parameters.Add(new ParameterData("rr", parameters.Rr.Value, transitionTime));
            }
            // Unlike the other traces, rr is marked visible even when Rr has no value; in that
            // case only the visibility entry is sent, with no rr parameter.
            newTruMonData.visibilities.Add(new VisibilityData("rr", true));

            if (parameters.Temp.HasValue)
            {
                newTruMonData.parameters.Add(new ParameterData("temp", parameters.Temp.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("temp", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("temp", false));
            }

            // Add waveforms to the newTruMonData.waveforms list
            if (transitionTime == 0)
            {
                // Waveform IDs are sent only for an immediate change, transitionTime 0; with a
                // timed transition the payload holds parameters and visibilities only. A missing
                // waveform is sent as ID 0 rather than left out, so all four traces get an ID in
                // this case.
                if (waveforms.Ecg.HasValue)
                {
                    newTruMonData.waveforms.Add(new WaveformData("ecg", waveforms.Ecg.Value, ""));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("ecg", 0, ""));
                }
                if (waveforms.Bp.HasValue)
                {
                    newTruMonData.waveforms.Add(new WaveformData("bp", waveforms.Bp.Value, ""));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("bp", 0, ""));
                }
                if (waveforms.SpO2.HasValue)
                {
                    newTruMonData.waveforms.Add(new WaveformData("spo2", waveforms.SpO2.Value, ""));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("spo2", 0, ""));
                }
                if (waveforms.EtCo2.HasValue)
                {
                    newTruMonData.waveforms.Add(new WaveformData("etco2", waveforms.EtCo2.Value, ""));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("etco2", 0, ""));
                }

            }

            // Serialize truMonData object into JSON content
            var httpContent = new StringContent(JsonConvert.SerializeObject(newTruMonData), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "vitals", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting vitals on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Applies a scenario condition's labs and images, then tells listeners about
        /// CurrentInvestigations whether or not the monitor is connected and whatever the posts
        /// returned. When the monitor is disconnected, only the broadcast and the store run, on the
        /// state as it already was.
        /// </summary>
        public async Task SetInvestigations(PatientConditions condition)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                // A blood-gas ID decides between filling all three lab groups and hiding them. The
                // bio and haem objects are passed on without a check of their own, and SetAllLabs
                // reads fields from all three.
                if (condition.VitalsLabsAbgId != null)
                {
                    await SetAllLabs(condition.VitalsLabsAbg, condition.VitalsLabsBio, condition.VitalsLabsHema);
                }
                else
                {
                    await HideAllLabs();
                }
                if (condition.VitalsImages != null)
                {
                    await SetAllImages(condition.VitalsImages);
                }
                else
                {
                    // By this point SetAllLabs or HideAllLabs has already posted, so clearing the
                    // local image list reaches the monitor only with the next post of
                    // CurrentInvestigations, not in this call.
                    HideAllImages();
                }
            }
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = CurrentInvestigations,
                CallType = "HubCall",
                MethodName = "SendCurrentInvestigations"
            });
            // Storing is skipped in Standalone run mode, while the broadcast above goes out in
            // every mode.
            if (ASLControl.Mode != ASLControl.AslRunMode.Standalone)
            {
                OnStoreVitalsInvestigations(CurrentInvestigations);
            }
        }

        /// <summary>
        /// Copies each supplied value into its seeded lab entry and unhides it, while a null value
        /// hides the entry but keeps its old value. Each of the three groups is then shown when any
        /// of its entries is unhidden, the tab is reset to dismiss and the whole
        /// CurrentInvestigations is posted. Local state is changed even when the post fails, and
        /// the additional and viral groups are not touched.
        /// </summary>
        public async Task<bool> SetAllLabs(VitalsLabsAbg abgs, VitalsLabsBio bio, VitalsLabsHema haem)
        {
            // Blood gases
            if (abgs.PH != null)
            {
                // Single needs exactly one entry per key, which AddAllLabsInvisible provides;
                // SetLabValue updates an existing key instead of adding it again, so keys stay
                // unique. A key left out of the seeding would make this lookup throw
                // InvalidOperationException.
                var pH = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_ph");
                pH.value = abgs.PH.Value;
                pH.isHidden = false;
            }
            else
            {
                // Hiding keeps the stored value. If PH was 7.3 on an earlier call and is null now,
                // 7.3 stays in the object, marked hidden.
                var pH = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_ph");
                pH.isHidden = true;
            }
            if (abgs.PCo2 != null)
            {
                var pco = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_pco");
                pco.value = abgs.PCo2.Value;
                pco.isHidden = false;
            }
            else
            {
                var pco = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_pco");
                pco.isHidden = true;
            }
            if (abgs.PO2 != null)
            {
                var po = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_po");
                po.value = abgs.PO2.Value;
                po.isHidden = false;
            }
            else
            {
                var po = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_po");
                po.isHidden = true;
            }
            if (abgs.BaseExcess != null)
            {
                var baseExcess = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_base_excess");
                baseExcess.value = abgs.BaseExcess.Value;
                baseExcess.isHidden = false;
            }
            else
            {
                var baseExcess = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_base_excess");
                baseExcess.isHidden = true;
            }
            if (abgs.Hco3 != null)
            {
                var hco = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_hco");
                hco.value = abgs.Hco3.Value;
                hco.isHidden = false;
            }
            else
            {
                var hco = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_hco");
                hco.isHidden = true;
            }
            if (abgs.SaO2 != null)
            {
                var sao = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_sao");
                sao.value = abgs.SaO2.Value;
                sao.isHidden = false;

            }
            else
            {
                var sao = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_sao");
                sao.isHidden = true;
            }
            if (abgs.FiO2 != null)
            {
                var fio2 = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_f");
                fio2.value = abgs.FiO2.Value;
                fio2.isHidden = false;
            }
            else
            {
                var fio2 = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_f");
                fio2.isHidden = true;
            }
            if (abgs.Lactate != null)
            {
                var lactate = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_lactate");
                lactate.value = abgs.Lactate.Value;
                lactate.isHidden = false;
            }
            else
            {
                var lactate = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_lactate");
                lactate.isHidden = true;
            }

            // Biochemistry follows the same pattern, with Urea written to the bio_bun key.
            if (bio.Na != null)
            {
                var na = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_na");
                na.value = bio.Na.Value;
                na.isHidden = false;
            }
            else
            {
                var na = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_na");
                na.isHidden = true;
            }
            if (bio.K != null)
            {
                var k = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_k");
                k.value = bio.K.Value;
                k.isHidden = false;
            }
            else
            {
                var k = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_k");
                k.isHidden = true;
            }
            if (bio.Urea != null)
            {
                var urea = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_bun");
                urea.value = bio.Urea.Value;
                urea.isHidden = false;
            }
            else
            {
                var urea = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_bun");
                urea.isHidden = true;
            }
            if (bio.Creatinine != null)
            {
                var creat = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_creat");
                creat.value = bio.Creatinine.Value;
                creat.isHidden = false;
            }
            else
            {
                var creat = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_creat");
                creat.isHidden = true;
            }
            if (bio.Mg != null)
            {
                var mg = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_mg2");
                mg.value = bio.Mg.Value;
                mg.isHidden = false;
            }
            else
            {
                var mg = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_mg2");
                mg.isHidden = true;
            }
            if (bio.AdjustedCa != null)
            {
                var ca = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_adjca2");
                ca.value = bio.AdjustedCa.Value;
                ca.isHidden = false;
            }
            else
            {
                var ca = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_adjca2");
                ca.isHidden = true;
            }
            if (bio.Crp != null)
            {
                var crp = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_crp");
                crp.value = bio.Crp.Value;
                crp.isHidden = false;
            }
            else
            {
                var crp = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_crp");
                crp.isHidden = true;
            }
            if (bio.Bicarb != null)
            {
                var bicarb = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_bicarb");
                bicarb.value = bio.Bicarb.Value;
                bicarb.isHidden = false;
            }
            else
            {
                var bicarb = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_bicarb");
                bicarb.isHidden = true;
            }
            if (bio.Troponin != null)
            {
                var trop = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_tropt");
                trop.value = bio.Troponin.Value;
                trop.isHidden = false;
            }
            else
            {
                var trop = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_tropt");
                trop.isHidden = true;
            }

            // Eleven haematology keys are driven from here. The white-cell differential keys
            // seeded in AddAllLabsInvisible, like abg_na, abg_k and abg_glucose in blood gases,
            // keep whatever state SetLabValue gave them.
            if (haem.Hb != null)
            {
                var hb = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_hb");
                hb.value = haem.Hb.Value;
                hb.isHidden = false;
            }
            else
            {
                var hb = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_hb");
                hb.isHidden = true;
            }
            if (haem.Wcc != null)
            {
                var wcc = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_wcc");
                wcc.value = haem.Wcc.Value;
                wcc.isHidden = false;
            }
            else
            {
                var wcc = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_wcc");
                wcc.isHidden = true;
            }
            if (haem.Plt != null)
            {
                var plt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_plt");
                plt.value = haem.Plt.Value;
                plt.isHidden = false;
            }
            else
            {
                var plt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_plt");
                plt.isHidden = true;
            }
            if (haem.Mcv != null)
            {
                var mcv = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_mcv");
                mcv.value = haem.Mcv.Value;
                mcv.isHidden = false;
            }
            else
            {
                var mcv = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_mcv");
                mcv.isHidden = true;
            }
            if (haem.Hct != null)
            {
                var hct = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_hct");
                hct.value = haem.Hct.Value;
                hct.isHidden = false;
            }
            else
            {
                var hct = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_hct");
                hct.isHidden = true;
            }
            if (haem.Esr != null)
            {
                var esr = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_esr");
                esr.value = haem.Esr.Value;
                esr.isHidden = false;
            }
            else
            {
                var esr = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_esr");
                esr.isHidden = true;
            }
            if (haem.DDimer != null)
            {
                var ddimer = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_ddimer");
                ddimer.value = haem.DDimer.Value;
                ddimer.isHidden = false;
            }
            else
            {
                var ddimer = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_ddimer");
                ddimer.isHidden = true;
            }
            if (haem.Pt != null)
            {
                var pt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_pt");
                pt.value = haem.Pt.Value;
                pt.isHidden = false;
            }
            else
            {
                var pt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_pt");
                pt.isHidden = true;
            }
            if (haem.Aptt != null)
            {
                var aptt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_aptt");
                aptt.value = haem.Aptt.Value;
                aptt.isHidden = false;
            }
            else
            {
                var aptt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_aptt");
                aptt.isHidden = true;
            }
            if (haem.Fibrinogen != null)
            {
                var fib = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_fibrinogen");
                fib.value = haem.Fibrinogen.Value;
                fib.isHidden = false;
            }
            else
            {
                var fib = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_fibrinogen");
                fib.isHidden = true;
            }
            if (haem.Inr != null)
            {
                var inr = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_inr");
                inr.value = haem.Inr.Value;
                inr.isHidden = false;
            }
            else
            {
                var inr = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_inr");
                inr.isHidden = true;
            }

            // A group is visible when any of its entries is unhidden, including entries this
            // method did not touch. For example, if SetLabValue earlier showed abg_na and every
            // blood-gas value here is null, the bloodGas group stays visible because abg_na is
            // still unhidden.
            if (CurrentInvestigations.labs.bloodGas.Any(x => x.isHidden == false))
            {
                CurrentInvestigations.labVisibilities.Single(x => x.type == "bloodGas").visible = true;
            }
            else
            {
                CurrentInvestigations.labVisibilities.Single(x => x.type == "bloodGas").visible = false;
            }
            if (CurrentInvestigations.labs.biochemistry.Any(x => x.isHidden == false))
            {
                CurrentInvestigations.labVisibilities.Single(x => x.type == "biochemistry").visible = true;
            }
            else
            {
                CurrentInvestigations.labVisibilities.Single(x => x.type == "biochemistry").visible = false;
            }
            if (CurrentInvestigations.labs.haem.Any(x => x.isHidden == false))
            {
                CurrentInvestigations.labVisibilities.Single(x => x.type == "haem").visible = true;
            }
            else
            {
                CurrentInvestigations.labVisibilities.Single(x => x.type == "haem").visible = false;
            }

            // The tab is reset to "dismiss" on every full lab update, overriding a tab chosen
            // earlier with SetDisplayTab.
            CurrentInvestigations.displayOptions.displayTab = "dismiss";


            var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting labs on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the image list for the four image kinds and posts the whole
        /// CurrentInvestigations. A custom image is first uploaded with SendTempImage and then
        /// listed by file name, while a stock image is listed by its monitor image ID. The entry is
        /// added whatever the upload returned, and the uploads run one after another before the
        /// single post. The method checks no connection itself; SendTempImage does, and the final
        /// post fails without a base URL.
        /// </summary>
        public async Task<bool> SetAllImages(VitalsImages images)
        {
            // Clearing first means a kind absent from images is dropped on this post rather than
            // kept from before.
            CurrentInvestigations.images.Clear();

            if (images.XRayImage != null)
            {
                if (images.XRayImage.IsCustom)
                {
                    // AddImages removes entries by their type string, so a later AddImages call
                    // replaces the entry added here only when given the same string, such as
                    // "xray" or "ecg12Lead".
                    var success = await SendTempImage(images.XRayImage.ImagePath);
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "xray",
                        temporaryImageFileName = images.XRayImage.ImagePath
                    });
                }
                else
                {
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "xray",
                        imageId = images.XRayImage.TruMonitorImageId
                    });
                }
            }
            if (images.CtImage != null)
            {
                if (images.CtImage.IsCustom)
                {
                    var success = await SendTempImage(images.CtImage.ImagePath);
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "ct",
                        temporaryImageFileName = images.CtImage.ImagePath
                    });
                }
                else
                {
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "ct",
                        imageId = images.CtImage.TruMonitorImageId
                    });
                }
            }
            if (images.EcgImage != null)
            {
                if (images.EcgImage.IsCustom)
                {
                    var success = await SendTempImage(images.EcgImage.ImagePath);
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "ecg12Lead",
                        temporaryImageFileName = images.EcgImage.ImagePath
                    });
                }
                else
                {
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "ecg12Lead",
                        imageId = images.EcgImage.TruMonitorImageId
                    });
                }
            }
            if (images.UltrasoundImage != null)
            {
                if (images.UltrasoundImage.IsCustom)
                {
                    var success = await SendTempImage(images.UltrasoundImage.ImagePath);
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "uss",
                        temporaryImageFileName = images.UltrasoundImage.ImagePath
                    });
                }
                else
                {
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = "uss",
                        imageId = images.UltrasoundImage.TruMonitorImageId
                    });
                }
            }

            var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting images on Patient Monitor " + e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Hides the three groups SetAllLabs manages by switching off their group visibility,
        /// adding a hidden group entry where one is missing, and then posts. Individual lab entries
        /// keep their values and hidden flags, and the additional and viral groups are not changed.
        /// </summary>
        public async Task<bool> HideAllLabs()
        {
            foreach (var labType in new[] { "bloodGas", "haem", "biochemistry" })
            {
                var labVisibility = CurrentInvestigations.labVisibilities.SingleOrDefault(x => x.type == labType);
                if (labVisibility == null)
                {
                    CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions(labType, false));
                }
                else
                {
                    labVisibility.visible = false;
                }
            }

            // Resets the tab to dismiss before posting, as SetAllLabs does.
            CurrentInvestigations.displayOptions.displayTab = "dismiss";
            var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error hiding labs on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Switches off five traces in one vitals post without sending any parameters or waveforms.
        /// The temp trace, which SetAllParameters also controls, is not among them, and no
        /// connection check is made.
        /// </summary>
        public async Task<bool> HideAllParameters()
        {
            TruMonitorData newTruMonData = new TruMonitorData();

            newTruMonData.visibilities.Add(new VisibilityData("ecg", false));
            newTruMonData.visibilities.Add(new VisibilityData("bp", false));
            newTruMonData.visibilities.Add(new VisibilityData("spo2", false));
            newTruMonData.visibilities.Add(new VisibilityData("etco2", false));
            newTruMonData.visibilities.Add(new VisibilityData("rr", false));

            var httpContent = new StringContent(JsonConvert.SerializeObject(newTruMonData), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "vitals", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error hiding vitals on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Only empties the local image list and always returns true. Nothing is sent, so the
        /// change reaches the monitor with the next method that posts CurrentInvestigations.
        /// </summary>
        public bool HideAllImages()
        {
            CurrentInvestigations.images.Clear();

            return true;
        }

        /// <summary>
        /// Sets one vital parameter with throttling. If the shared timer is idle, the value is
        /// posted at once with its trace shown and the timer starts. If the timer is running, the
        /// value is stored in truMonDataAfterLock for the timer to send, and false is returned.
        /// Example: rr 12 at 0 s is posted; heartRate 80 at 1 s and heartRate 90 at 2 s leave one
        /// heartRate 90 entry with ecg shown, which is posted at 3 s before the timer stops.
        /// </summary>
        public async Task<bool> SetParam(string name, string value)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                Console.WriteLine("Set PM param "+ name+" to "+value);

                // Enabled doubles as the window flag, and Mon_lock_timer_Elapsed clears it after
                // its send.
                if (!mon_lock_timer.Enabled)
                {
                    // The timer starts before the POST, so the window opens even if this first
                    // send fails or throws.
                    mon_lock_timer.Start();
                    TruMonitorData newTruMonData = new TruMonitorData();

                    newTruMonData.parameters.Add(new ParameterData(name, Convert.ToDouble(value), 0));
                    var wfName = name;
                    // Maps a parameter to the trace whose visibility it controls: heartRate to
                    // ecg, systolic and diastolic to bp, and every other name, such as spo2, to
                    // itself.
                    switch (name)
                    {
                        case "heartRate":
                            wfName = "ecg";
                            break;
                        case "systolic" or "diastolic":
                            wfName = "bp";
                            break;
                        default:
                            wfName = name;
                            break;
                    }
                    newTruMonData.visibilities.Add(new VisibilityData(wfName, true));

                    var httpContent = new StringContent(JsonConvert.SerializeObject(newTruMonData), Encoding.UTF8, "application/json");

                    httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    try
                    {
                        HttpResponseMessage answer = await _httpClient.PostAsync(_url + "vitals", httpContent);
                        if (answer.IsSuccessStatusCode)
                        {
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("Error setting param " + name + " on Patient Monitor ");
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error setting param " + name + "  on Patient Monitor " + e.ToString());
                        return false;
                    }
                }
                else
                {
                    // First change to this name within the window: the parameter is added,
                    // together with a visible entry for its trace unless another parameter already
                    // added one. For instance, systolic after diastolic reuses the bp entry.
                    if (truMonDataAfterLock.parameters.SingleOrDefault(x => x.type == name) == null)
                    {
                        truMonDataAfterLock.parameters.Add(new ParameterData(name, Convert.ToDouble(value), 0));
                        var wfName = name;
                        switch (name)
                        {
                            case "heartRate":
                                wfName = "ecg";
                                break;
                            case "systolic" or "diastolic":
                                wfName = "bp";
                                break;
                            default:
                                wfName = name;
                                break;
                        }
                        if (truMonDataAfterLock.visibilities.SingleOrDefault(x => x.type == wfName) == null)
                        {
                            truMonDataAfterLock.visibilities.Add(new VisibilityData(wfName, true));
                        }
                    }
                    else
                    {
                        // Repeat change within the window: the newer value overwrites the batched
                        // one, so only the last value per name is sent.
                        truMonDataAfterLock.parameters.SingleOrDefault(x => x.type == name).value = Convert.ToDouble(value);
                        var wfName = name;
                        switch (name)
                        {
                            case "heartRate":
                                wfName = "ecg";
                                break;
                            case "systolic" or "diastolic":
                                wfName = "bp";
                                break;
                            default:
                                wfName = name;
                                break;
                        }
                        truMonDataAfterLock.visibilities.SingleOrDefault(x => x.type == wfName).visible = true;
                    }
                    // Here false means the value was queued, not that it failed, and callers
                    // cannot tell the two apart from the result.
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Can't set param. Patient Monitor not connected");
                return false;
            }
        }

        /// <summary>
        /// Sends one waveform ID for the named trace to the vitals endpoint. The value text is
        /// converted with Convert.ToInt32 before the try, so non-numeric text makes the task end
        /// with that exception instead of false.
        /// </summary>
        public async Task<bool> SetWaveformID(string name, string value)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                TruMonitorData newTruMonData = new TruMonitorData();

                newTruMonData.waveforms.Add(new WaveformData(name, Convert.ToInt32(value), ""));

                var httpContent = new StringContent(JsonConvert.SerializeObject(newTruMonData), Encoding.UTF8, "application/json");

                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    HttpResponseMessage answer = await _httpClient.PostAsync(_url + "vitals", httpContent);
                    if (answer.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("Error setting waveform ID on Patient Monitor ");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error setting waveform ID on Patient Monitor " + e.ToString());
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Can't set waveform. Patient Monitor not connected");
                return false;
            }
        }
        /// <summary>
        /// Shows or hides one named trace with a single-entry vitals post; unlike SetParam, it is
        /// not held back by the lock timer.
        /// </summary>
        public async Task<bool> SetWaveformVisibility(string name, bool visibility)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                TruMonitorData newTruMonData = new TruMonitorData();

                newTruMonData.visibilities.Add(new VisibilityData(name, Convert.ToBoolean(visibility)));
                var httpContent = new StringContent(JsonConvert.SerializeObject(newTruMonData), Encoding.UTF8, "application/json");

                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    HttpResponseMessage answer = await _httpClient.PostAsync(_url + "vitals", httpContent);
                    if (answer.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error setting waveform visibility on Patient Monitor " + e.ToString());
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Can't set waveform visibility. Patient Monitor not connected");
                return false;
            }
        }

        /// <summary>
        /// Posts an InstructorControl built from the flag to the monitor mode endpoint. False
        /// covers not connected, a failure status and an exception.
        /// </summary>
        public async Task<bool> SetInstructorMode(bool instructorControl)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                InstructorControl instControl = new InstructorControl(instructorControl);
                var httpContent = new StringContent(JsonConvert.SerializeObject(instControl), Encoding.UTF8, "application/json");

                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    HttpResponseMessage answer = await _httpClient.PostAsync(_url + "monitor/mode", httpContent);
                    if (answer.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error setting instructor mode on Patient Monitor " + e.ToString());
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Can't set instructor mode. Patient Monitor not connected");
                return false;
            }
        }

        /// <summary>
        /// Stores the alert flag in CurrentInvestigations and posts the whole object, so pending
        /// lab and image changes go with it. There is no connection check, and the flag stays set
        /// locally when the post fails, so it is sent again with later investigations posts.
        /// </summary>
        public async Task<bool> SetAudioAlert(bool alert)
        {
            CurrentInvestigations.displayOptions.audioAlert = alert;
            var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting audio alert on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as SetAudioAlert for the displayed tab; SetAllLabs and
        /// HideAllLabs later overwrite it with dismiss.
        /// </summary>
        public async Task<bool> SetDisplayTab(string tab)
        {
            CurrentInvestigations.displayOptions.displayTab = tab;
            var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting display tab on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sets one lab value in the group named by type ("bio", "haem" or "bloodGas"), unhides it,
        /// shows the group and posts CurrentInvestigations. Only after a successful post are
        /// listeners sent the state and, outside Standalone mode, storage raised. Any other type
        /// string changes nothing locally but still posts the current state.
        /// </summary>
        public async Task<bool> SetLabValue(string type, string key, double value)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                switch (type)
                {
                    case "bio":
                        var test = CurrentInvestigations.labs.biochemistry.SingleOrDefault(x => x.key == key);
                        if (test == null)
                        {
                            // An unknown key is appended with only key, value and hidden flag set
                            // and no unit given. Later calls find it and update it in place.
                            CurrentInvestigations.labs.biochemistry.Add(new LabSetting
                            {
                                key = key,
                                value = value,
                                isHidden = false
                            });
                        }
                        else
                        {
                            CurrentInvestigations.labs.biochemistry.SingleOrDefault(x => x.key == key).value = value;
                            CurrentInvestigations.labs.biochemistry.SingleOrDefault(x => x.key == key).isHidden = false;
                        }
                        // Relies on AddAllLabsInvisible having created the group entry. This
                        // method shows a group but never hides one.
                        CurrentInvestigations.labVisibilities.SingleOrDefault(x => x.type == "biochemistry").visible = true;
                        break;
                    case "haem":
                        var test2 = CurrentInvestigations.labs.haem.SingleOrDefault(x => x.key == key);
                        if (test2 == null)
                        {
                            CurrentInvestigations.labs.haem.Add(new LabSetting
                            {
                                key = key,
                                value = value,
                                isHidden = false
                            });
                        }
                        else
                        {
                            CurrentInvestigations.labs.haem.SingleOrDefault(x => x.key == key).value = value;
                            CurrentInvestigations.labs.haem.SingleOrDefault(x => x.key == key).isHidden = false;
                        }
                        CurrentInvestigations.labVisibilities.SingleOrDefault(x => x.type == "haem").visible = true;

                        break;
                    case "bloodGas":
                        var test3 = CurrentInvestigations.labs.bloodGas.SingleOrDefault(x => x.key == key);
                        if (test3 == null)
                        {
                            CurrentInvestigations.labs.bloodGas.Add(new LabSetting
                            {
                                key = key,
                                value = value,
                                isHidden = false
                            });
                        }
                        else
                        {
                            CurrentInvestigations.labs.bloodGas.SingleOrDefault(x => x.key == key).value = value;
                            CurrentInvestigations.labs.bloodGas.SingleOrDefault(x => x.key == key).isHidden = false;
                        }
                        CurrentInvestigations.labVisibilities.SingleOrDefault(x => x.type == "bloodGas").visible = true;
                        break;
                }
                var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");

                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                    if (answer.IsSuccessStatusCode)
                    {
                        // Broadcast and storage happen only after a successful post, unlike
                        // SetInvestigations, which sends them regardless.
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                        {
                            Data = CurrentInvestigations,
                            CallType = "HubCall",
                            MethodName = "SendCurrentInvestigations"
                        });
                        if (ASLControl.Mode != ASLControl.AslRunMode.Standalone)
                        {
                            OnStoreVitalsInvestigations(CurrentInvestigations);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error setting lab value on Patient Monitor " + e.ToString());
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Can't set labs. Patient Monitor not connected");
                return false;
            }
        }

        /// <summary>
        /// Sets or creates the visibility entry for a group name and posts CurrentInvestigations
        /// without a connection check. Any type string is accepted; a name with no lab list behind
        /// it simply adds a new visibility entry.
        /// </summary>
        public async Task<bool> SetLabVisibility(string type, bool visibility)
        {
            var test = CurrentInvestigations.labVisibilities.SingleOrDefault(x => x.type == type);
            if(test == null)
            {
                CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions
                {
                    type=type,
                    visible=visibility
                });
            }
            else
            {
                CurrentInvestigations.labVisibilities.SingleOrDefault(x => x.type == type).visible = visibility;
            }
            var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                if (answer.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting lab visiblity on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Replaces the image of one type and posts CurrentInvestigations, then on success
        /// broadcasts it and, outside Standalone mode, stores it. An ID takes precedence over a
        /// file name, and with neither given the type is only removed. Unlike SetAllImages, a file
        /// name here is only referenced, not uploaded.
        /// </summary>
        public async Task<bool> AddImages(string imageType, int? id = null, string fileName = null)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                // Removing every entry of the type first keeps at most one image per type; calling
                // twice with "ct" leaves only the second.
                CurrentInvestigations.images.RemoveAll(x=>x.type == imageType);
                if (id != null)
                {
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = imageType,
                        imageId = id
                    });
                }
                else if (fileName != null)
                {
                    CurrentInvestigations.images.Add(new TruMonImageNoDesc
                    {
                        type = imageType,
                        temporaryImageFileName = fileName
                    });
                }
                var httpContent = new StringContent(JsonConvert.SerializeObject(CurrentInvestigations), Encoding.UTF8, "application/json");

                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    HttpResponseMessage answer = await _httpClient.PostAsync(_url + "investigations", httpContent);
                    if (answer.IsSuccessStatusCode)
                    {
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                        {
                            Data = CurrentInvestigations,
                            CallType = "HubCall",
                            MethodName = "SendCurrentInvestigations"
                        });
                        if (ASLControl.Mode != ASLControl.AslRunMode.Standalone)
                        {
                            OnStoreVitalsInvestigations(CurrentInvestigations);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error adding image to Patient Monitor "+e.ToString());
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
