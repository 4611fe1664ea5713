// Stand-in for PeltaBex (see Program.cs): serves the pipes and answers each handler's messages.
using System.IO.Pipes;
using AltaLor.SDK.Handlers.Models;
using ASLFileHandler;
using PipeConnector;
using PipeConnector.ClientDataHandler.Parameter;
using PipeConnector.GeneralDataHandler;

namespace PeltaBex
{
    internal class Connector
    {
        /// <summary>
        /// Held while a message is handled; the clients list has its own lock, so the device's
        /// samples reach the clients while a handler closes or stops the device.
        /// </summary>
        private readonly object sync = new object();
        private readonly List<Client> clients = new List<Client>();
        private readonly string configFile;
        private readonly Dictionary<string, ModuleData> modules;
        private readonly Device device;
        private int state = ConnectionState.Disconnected;
        private bool showAllWaveforms = true;

        /// <summary>
        /// Without a port there is no device: the session runs and no data comes.
        /// </summary>
        public Connector(string ConfigFile, string Port)
        {
            configFile = ConfigFile;
            modules = Read("");
            if (Port != null)
            {
                device = new Device(Port);
                device.Data += Publish;
            }
        }

        public void Serve(string PipeName)
        {
            new Thread(() =>
            {
                while (true)
                {
                    var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    pipe.WaitForConnection();
                    new Thread(() => Run(pipe)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Run(NamedPipeServerStream Pipe)
        {
            var client = new Client(Pipe);
            lock (clients) clients.Add(client);
            try
            {
                var reader = new StreamReader(Pipe);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Message message = Message.FromLine(line);
                    lock (sync) Handle(client, message);
                }
            }
            catch (IOException) { }
            finally
            {
                lock (clients) clients.Remove(client);
                Pipe.Dispose();
            }
        }

        private void Handle(Client Client, Message Message)
        {
            switch (Message.Handler)
            {
                case "parameter": Parameter(Client, Message); break;
                case "config": Config(Client, Message); break;
                case "filtered": Client.Filtered = Message.Args; break;
                case "breath": Client.Breath = Message.Args; break;
                case "session": Session(Client, Message); break;
                case "laerdal": Laerdal(Client, Message); break;
            }
        }

        private void Parameter(Client Client, Message Message)
        {
            if (Message.Kind == "set")
            {
                Apply(Client, Message.Variables);
                return;
            }
            var answer = new List<VariableRow>();
            foreach (VariableRow row in Message.Variables)
            {
                if (Message.Kind == "unsubscribe")
                {
                    Client.Variables.Remove((row.Module, row.Name));
                }
                else if (Find(Client, row) is VariableData variable)
                {
                    Client.Variables.Add((row.Module, row.Name));
                    answer.Add(Row(variable));
                }
            }
            if (Message.Kind == "subscribe") Client.Send(new Message { Handler = "parameter", Kind = "values", Id = Message.Id, Variables = answer });
        }

        /// <summary>
        /// Sets the values and tells each subscriber the variables of its own that changed.
        /// </summary>
        private void Apply(Client Client, List<VariableRow> Rows)
        {
            var changed = new List<VariableRow>();
            foreach (VariableRow row in Rows)
            {
                if (Find(Client, row) is VariableData variable && variable.Value != row.Value)
                {
                    variable.SetValue(row.Value);
                    changed.Add(Row(variable));
                }
            }
            if (changed.Count > 0 && state == ConnectionState.Running) device?.Update(modules);
            foreach (Client client in Clients())
            {
                var told = changed.Where(row => client.Variables.Contains((row.Module, row.Name))).ToList();
                if (told.Count > 0) client.Send(new Message { Handler = "parameter", Kind = "changed", Variables = told });
            }
        }

        private VariableData Find(Client Client, VariableRow Row)
        {
            if (modules.TryGetValue(Row.Module, out ModuleData module) && module.Variables.TryGetValue(Row.Name, out VariableData variable)) return variable;
            Error(Client, "No variable " + Row.Name + " in " + Row.Module);
            return null;
        }

        private static VariableRow Row(VariableData Variable) => new VariableRow(Variable.Module, Variable.Variable, Variable.Type, Variable.Unit, Variable.Value);

        /// <summary>
        /// A relative name is taken from the folder of the VR3 file the connector started with.
        /// </summary>
        private Dictionary<string, ModuleData> Read(string File)
        {
            var vr3 = new VR3ConfigHandler();
            vr3.MakeFromFile(File == "" ? configFile : Path.Combine(Path.GetDirectoryName(configFile), File));
            return vr3.Modules;
        }

        /// <summary>
        /// "file" answers a VR3 file's variables (and, unless read-only, makes them current);
        /// "diff" answers every current module with the variables that differ from the file.
        /// </summary>
        private void Config(Client Client, Message Message)
        {
            var answer = new List<VariableRow>();
            try
            {
                Dictionary<string, ModuleData> file = Read(Message.Args[0]);
                if (Message.Kind == "file")
                {
                    answer = file.Values.SelectMany(module => module.Variables.Values.Select(Row)).ToList();
                    if (!bool.Parse(Message.Args[1])) Apply(Client, answer);
                }
                else
                {
                    foreach (KeyValuePair<string, ModuleData> module in modules)
                    {
                        answer.Add(new VariableRow(module.Key, null, null, null, null));
                        answer.AddRange(module.Value.Variables.Values
                            .Where(variable => !(file.TryGetValue(module.Key, out ModuleData other) && other.Variables.TryGetValue(variable.Variable, out VariableData was) && was.Value == variable.Value))
                            .Select(Row));
                    }
                }
            }
            catch (IOException e)
            {
                Error(Client, e.Message);
            }
            Client.Send(new Message { Handler = "config", Kind = Message.Kind, Id = Message.Id, Variables = answer });
        }

        private void Session(Client Client, Message Message)
        {
            Client.Session = true;
            switch (Message.Kind)
            {
                case "connect":
                    if (state != ConnectionState.Disconnected) break;
                    try
                    {
                        device?.Open();
                        state = ConnectionState.Connected;
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        Error(Client, "Cannot open the device: " + e.Message);
                    }
                    break;
                case "disconnect":
                    device?.Close();
                    state = ConnectionState.Disconnected;
                    break;
                case "simulate":
                    if (state != ConnectionState.Connected && state != ConnectionState.Paused) break;
                    device?.Start(modules);
                    state = ConnectionState.Running;
                    break;
                case "pause":
                    if (state != ConnectionState.Running) break;
                    device?.Stop();
                    state = ConnectionState.Paused;
                    break;
                case "end":
                    if (state != ConnectionState.Running && state != ConnectionState.Paused) break;
                    device?.Stop();
                    state = ConnectionState.Connected;
                    break;
                case "device":
                case "announce":
                    Client.Send(StateMessage());
                    return;
                case "waveforms":
                    showAllWaveforms = bool.Parse(Message.Args[0]);
                    foreach (Client client in Clients().Where(client => client.Waveforms)) client.Send(WaveformMessage());
                    return;
                case "subscribewaveforms":
                    Client.Waveforms = true;
                    return;
                case "getwaveforms":
                    Client.Send(WaveformMessage());
                    return;
                case "firmware":
                    Error(Client, "The stand-in has no device firmware to update.");
                    return;
                default:
                    // manikinip, conversion, manikinpresent: noted only.
                    Console.WriteLine(Message.Kind + " " + Message.Args[0]);
                    return;
            }
            foreach (Client client in Clients().Where(client => client.Session)) client.Send(StateMessage());
        }

        private Client[] Clients()
        {
            lock (clients) return clients.ToArray();
        }

        /// <summary>
        /// Hands each subscriber of the handler ("filtered" or "breath") its channels.
        /// </summary>
        private void Publish(string Handler, Dictionary<string, double[]> Data)
        {
            foreach (Client client in Clients())
            {
                var mine = (Handler == "filtered" ? client.Filtered : client.Breath).Where(Data.ContainsKey).ToDictionary(name => name, name => Data[name]);
                if (mine.Count > 0) client.Send(new Message { Handler = Handler, Kind = "data", Data = mine });
            }
        }

        private Message StateMessage() => new Message
        {
            Handler = "session",
            Kind = "state",
            Args = new[] { state.ToString(), (state != ConnectionState.Disconnected).ToString() }
        };

        private Message WaveformMessage() => new Message { Handler = "session", Kind = "waveforms", Args = new[] { showAllWaveforms.ToString() } };

        /// <summary>
        /// The stand-in connects to no manikin: the type stays Unknown and the name empty.
        /// </summary>
        private static void Laerdal(Client Client, Message Message)
        {
            Client.Send(Message.Kind == "subscribetype"
                ? new Message { Handler = "laerdal", Kind = "type", Args = new[] { "Unknown" } }
                : new Message { Handler = "laerdal", Kind = "manikin", Args = new[] { "" } });
        }

        private static void Error(Client Client, string Text)
        {
            Client.Send(new Message { Handler = "error", Kind = "error", Args = new[] { Text } });
        }
    }
}
