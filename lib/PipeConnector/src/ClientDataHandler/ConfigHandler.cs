using AltaLor.SDK.Handlers.Models;
using PipeConnector.ClientDataHandler.Parameter;

namespace PipeConnector.ClientDataHandler
{
    /// <summary>
    /// Asks the connector about VR3 files; both calls answer with modules.
    /// </summary>
    public class ConfigHandler : SpecificHandler
    {
        internal override string Name => "config";

        public ConfigHandler(MainHandler Handler)
        {
            Handler.AssignSpecificHandler(this);
        }

        internal override void Handle(Message Message) { }

        /// <summary>
        /// The modules of the VR3 file (an empty name: the one the connector started with). Unless
        /// ReadOnly, its values also become the current ones.
        /// </summary>
        public Dictionary<string, ModuleData> SetConfigFile(string File, bool ReadOnly)
        {
            return Ask("file", File, ReadOnly.ToString());
        }

        /// <summary>
        /// Every current module, holding the variables whose values differ from the VR3 file's.
        /// </summary>
        public Dictionary<string, ModuleData> DiffAgainst(string VR3)
        {
            return Ask("diff", VR3);
        }

        private Dictionary<string, ModuleData> Ask(string Kind, params string[] Args)
        {
            Message answer = Main.Request(new Message { Handler = Name, Kind = Kind, Args = Args });
            var modules = new Dictionary<string, ModuleData>();
            foreach (VariableRow row in answer.Variables ?? new List<VariableRow>())
            {
                if (!modules.ContainsKey(row.Module)) modules[row.Module] = new ModuleData();
                if (row.Name != null) modules[row.Module].Variables[row.Name] = new VariableData(row.Type, row.Unit, row.Value, row.Module, row.Name);
            }
            return modules;
        }
    }
}
