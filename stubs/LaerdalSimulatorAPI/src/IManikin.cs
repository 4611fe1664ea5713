// Stand-in for the patient-simulator host's API: the manikin a plug-in or the bridge talks to,
// and the small types it hands out.
using System;
using System.Collections.Generic;
using System.Net;

namespace LaerdalSimulatorAPI
{
    public interface IManikin
    {
        /// <summary>Raised when the host reports a failure, for example a connect that fails.</summary>
        event Action<ExceptionData> ExceptionReceived;

        void SetParameterListName(string name);
        /// <summary>Binds the manikin to the parameter list named before.</summary>
        void Initialize();

        void StartDiscovery();
        /// <summary>Null until StartDiscovery has run; then the manikin servers found.</summary>
        IEnumerable<ManikinInfo> GetDiscoveryList();
        void StopDiscovery();

        /// <summary>
        /// Connects to the manikin server at address. lostConnection is called when the connection
        /// ends; its argument is true when the server side ended it on purpose.
        /// </summary>
        bool Connect(string address, Action<bool> lostConnection);
        void Disconnect();
        ManikinNameEnum GetManikinType();
        IPAddress GetServerAddress();

        IParameterAppValue<T> GetParameterAppValue<T>(string name);
        /// <summary>An event the host raises, such as its session's start or pause.</summary>
        IParameterAppEventBool GetParameterAppEventBool(string name);
        IParameterModelDouble GetParameterModelDouble(string name);
        IParameterModelEnum GetParameterModelEnum(string name);
        IParameterModelInteger GetParameterModelInteger(string name);

        void AddComment(string text, SessionLog.CorrectnessEnum correctness);
        IEnumerable<UserDefinedVariable> GetUserDefinedVariables();
    }

    public static class Tools
    {
        /// <summary>A new manikin; the stand-in does not use the arguments.</summary>
        public static IManikin CreateManikin(object owner = null, object options = null)
        {
            return new Manikin();
        }
    }

    /// <summary>A manikin server found by discovery; Item1 of an address entry is the address.</summary>
    public class ManikinInfo
    {
        public string ComputerName { get; set; }
        public List<Tuple<IPAddress>> AddressList { get; set; } = new List<Tuple<IPAddress>>();
    }

    public class ExceptionData
    {
        public string Parameters { get; set; }
    }

    public class UserDefinedVariable
    {
        public string StringValue { get; set; }
    }

    public static class SessionLog
    {
        public enum CorrectnessEnum
        {
            debug
        }
    }
}
