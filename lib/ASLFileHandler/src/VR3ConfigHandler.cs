using AltaLor.SDK.Handlers.Models;
using Handlers;

namespace ASLFileHandler
{
    /// <summary>
    /// Reads and writes a VR3 lung model file, rows "(module) description (type) name = value (unit)".
    /// Without a path it uses lung.vr3 in the application folder; WriteFull writes to the file last read.
    /// </summary>
    public class VR3ConfigHandler : ConfigHandler
    {
        private string path = Path.Join(AppContext.BaseDirectory, "lung.vr3");

        public override void MakeFromFile(string path)
        {
            this.path = path;
            ConfigHandler.mutex.WaitOne();
            try
            {
                Modules = new Dictionary<String, ModuleData>();
                foreach (String row in File.ReadLines(path))
                {
                    // Module, description, (type), name, value, (unit); rows without a value are skipped.
                    String[] rowData = RowParser(row);
                    if (rowData == null || rowData.Length < 5) continue;
                    if (!Modules.ContainsKey(rowData[0])) Modules.Add(rowData[0], new ModuleData());
                    String unit = rowData.Length > 5 ? rowData[5] : "()";
                    Modules[rowData[0]].Variables[rowData[3]] = new VariableData(rowData[2], unit, rowData[4], rowData[0], rowData[3]);
                }
            }
            finally
            {
                ConfigHandler.mutex.ReleaseMutex();
            }
        }

        public override void MakeFromFile()
        {
            this.MakeFromFile(path);
        }

        public override void WriteFull()
        {
            bool first = true;
            foreach (String module in Modules.Keys)
            {
                WriteModule(module, first);
                first = false;
            }
        }

        public override void WriteModule(string Module, Boolean overwrite)
        {
            ConfigHandler.mutex.WaitOne();
            try
            {
                using StreamWriter fout = new StreamWriter(path, !overwrite);
                foreach (System.Collections.Generic.KeyValuePair<String, VariableData> Var in Modules[Module].Variables)
                {
                    fout.WriteLine("{0,-30}{1,-40}{2,-15}{3,-40}{4,-4}{5,-20}{6}", Module, Var.Key, Var.Value.Type, Var.Key, "=", Var.Value.Value, Var.Value.Unit);
                }
            }
            finally
            {
                ConfigHandler.mutex.ReleaseMutex();
            }
        }
    }
}
