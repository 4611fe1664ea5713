// Stand-in for the patient-simulator host's API: the manikin the host hands out. Parameters live
// in memory, one set per parameter list name, shared by every manikin of this process. Discovery
// lists the manikin servers that the SIMULATOR_MANIKINS environment variable names, as
// "name=address[=type];..." (for example "SimMan1=127.0.0.1=SimMan3G"); none when it is unset.
// Connect reaches only an address listed there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LaerdalSimulatorAPI
{
    internal class Manikin : IManikin
    {
        public const string ManikinsSetting = "SIMULATOR_MANIKINS";

        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, object>> parameterLists =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();

        private string parameterListName = "";
        private ConcurrentDictionary<string, object> parameters;
        private List<ManikinInfo> discoveryList;
        private IPAddress serverAddress;
        private Action<bool> lostConnection;

        public event Action<ExceptionData> ExceptionReceived;

        public void SetParameterListName(string name)
        {
            parameterListName = name ?? "";
        }

        public void Initialize()
        {
            parameters = parameterLists.GetOrAdd(parameterListName, _ => new ConcurrentDictionary<string, object>());
        }

        public void StartDiscovery()
        {
            discoveryList = ReadManikinsSetting().Select(m => new ManikinInfo
            {
                ComputerName = m.Name,
                AddressList = { Tuple.Create(m.Address) }
            }).ToList();
        }

        public IEnumerable<ManikinInfo> GetDiscoveryList()
        {
            return discoveryList;
        }

        public void StopDiscovery()
        {
            discoveryList = null;
        }

        public bool Connect(string address, Action<bool> lostConnection)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip) || !ReadManikinsSetting().Any(m => m.Address.Equals(ip)))
            {
                ExceptionReceived?.Invoke(new ExceptionData { Parameters = "No manikin server at address '" + address + "'." });
                return false;
            }
            serverAddress = ip;
            this.lostConnection = lostConnection;
            return true;
        }

        public void Disconnect()
        {
            var callback = lostConnection;
            serverAddress = null;
            lostConnection = null;
            callback?.Invoke(true);
        }

        /// <summary>
        /// The type the setting gives the connected address; Unknown when it gives none or no
        /// server is connected (the host's own manikin, as a plug-in gets it).
        /// </summary>
        public ManikinNameEnum GetManikinType()
        {
            return ReadManikinsSetting().Where(m => m.Address.Equals(serverAddress)).Select(m => m.Type)
                .DefaultIfEmpty(ManikinNameEnum.Unknown).First();
        }

        public IPAddress GetServerAddress()
        {
            return serverAddress;
        }

        public IParameterAppValue<T> GetParameterAppValue<T>(string name)
        {
            return GetParameter(name, () => new Parameter<T>());
        }

        public IParameterAppEventBool GetParameterAppEventBool(string name)
        {
            return GetParameter(name, () => new EventBool());
        }

        public IParameterModelDouble GetParameterModelDouble(string name)
        {
            return GetParameter(name, () => new ModelDouble());
        }

        public IParameterModelEnum GetParameterModelEnum(string name)
        {
            return GetParameter(name, () => new ModelInteger());
        }

        public IParameterModelInteger GetParameterModelInteger(string name)
        {
            return GetParameter(name, () => new ModelInteger());
        }

        public void AddComment(string text, SessionLog.CorrectnessEnum correctness)
        {
            Console.WriteLine("[" + correctness + "] " + text);
        }

        /// <summary>The stand-in host has no user-defined variables.</summary>
        public IEnumerable<UserDefinedVariable> GetUserDefinedVariables()
        {
            return Enumerable.Empty<UserDefinedVariable>();
        }

        private TParameter GetParameter<TParameter>(string name, Func<TParameter> create)
        {
            if (parameters == null)
            {
                throw new InvalidOperationException("Initialize the manikin before asking for parameters.");
            }
            return (TParameter)parameters.GetOrAdd(name, _ => create());
        }

        private static IEnumerable<(string Name, IPAddress Address, ManikinNameEnum Type)> ReadManikinsSetting()
        {
            var entries = (Environment.GetEnvironmentVariable(ManikinsSetting) ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var entry in entries)
            {
                var fields = entry.Split('=');
                IPAddress address;
                ManikinNameEnum type = ManikinNameEnum.Unknown;
                if (fields.Length < 2 || !IPAddress.TryParse(fields[1], out address)
                    || (fields.Length > 2 && !Enum.TryParse(fields[2], out type)))
                {
                    continue;
                }
                yield return (fields[0], address, type);
            }
        }
    }
}
