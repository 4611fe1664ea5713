using AltaLor.SDK.Handlers.Models;

namespace Handlers
{
    /// <summary>
    /// Reads and writes lung.ini and ASLident.txt inside the directory given to the constructor.
    /// </summary>
    public class INIConfigHandler : ConfigHandler
    {
    	/*
         The ini configuration structure "(module variable_name=value (unit,min,max)"
         Here the () items are parsed and the need for a custom parser is needed.
         Otherwise, weird behaviors occur with the comments and suppression.
         */
        private string path;
        /// <summary>
        /// Static, so every instance shares one ident; setting it on one handler also rewrites or
        /// deletes the ident file in that handler's directory.
        /// </summary>
        private static string _ident;
        public String Ident{
            get { return _ident; }
            set
            {
                _ident = value;
                // Assigning null deletes the ident file; any other value overwrites it.
                if(value == null)
                {
                    DeleteIdentFile();
                }
                else
                {
                    WriteIdentFile();
                }
            }
        }

        public INIConfigHandler(string Path)
        {
            // Must be set before ReadIdentFile, which builds its path from it.
            path = Path;//do this first
            ReadIdentFile();
        }


        /*
         Imports configuration values from the given configuration file.
         */
        public override void MakeFromFile(string path)
        {
            ConfigHandler.mutex.WaitOne();
            try
            {
            using StreamReader fin = new StreamReader(path);
            Modules = new Dictionary<String, ModuleData>();
            
            String currentLine;
            bool keepReading = true;
            String[] rowData;
            String value, name, type, unit;
            while (keepReading)
            {
                currentLine = fin.ReadLine();
                if (currentLine == null)
                {
                    keepReading = false;
                    continue;
                }
                // Rows without a value, such as a four-part row or the "labview_only" marker, are
                // skipped; a five-part row has no unit and takes "()".
                rowData = RowParser(currentLine);
                if (rowData == null || rowData.Length < 5) continue;
                value = rowData[2];
                name = rowData[3];
                type = rowData[4];
                unit = rowData.Length > 5 ? rowData[5] : "()";
                if (!Modules.ContainsKey(rowData[0]))
                {
                    Modules.Add(rowData[0], new ModuleData());
                }
                // Argument order (value, unit, type) differs from the (type, unit, value) order
                // used in ConfigHandler.TranslateToDictionary.
                Modules[rowData[0]].AddVariable(name, new VariableData(value, unit, type, rowData[0], name));
            }
            fin.Close();
            }
            finally
            {
                ConfigHandler.mutex.ReleaseMutex();
            }
        }

        public override void MakeFromFile()
        {
            this.MakeFromFile(Path.Join(path,"lung.ini"));
        }

        /*
         Writes the configuration values of the ASL 5000 to the filesystem
         */
        public override void WriteFull()
        {
            // Only the first module overwrites the file and writes the header; the rest append, so
            // this order sets the file layout and any module not listed is dropped from disk.
            WriteModule("(_ini_computer)", true);
            WriteModule("(_ini_ad)", false);
            WriteModule("(_ini_mechanical)", false);
            WriteModule("(_ini_asl5000)", false);
        }

        /*
         Writes the configuration values of the ASL 5000 to the filesystem
         */
        public override void WriteModule(string Module, Boolean overwrite)
        {
            ConfigHandler.mutex.WaitOne();
            try
            {
            //Writes all variables to config file
            using StreamWriter fout = new StreamWriter(Path.Join(path,"lung.ini"), !overwrite);

            if (overwrite)
            {
                fout.WriteLine("{0,-40}{1,-30}{2,-15}{3,-40}{4,-4}{5,-20}{6,-25}{7,-5}{8,-5}", "/*(module) Variable Description:", "", "(type)", "variable_name", "=", "value", "(units)", "(min value)", "(max value)  */");
                fout.WriteLine("");
            }

            //For Each writes ini configuration
            foreach (System.Collections.Generic.KeyValuePair<String, VariableData> Var in this.Modules[Module].Variables)
            {
                // Column widths mirror the header layout; min and max are always written as empty
                // "()".
                fout.WriteLine("{0,-30}{1,-40}{2,-15}{3,-40}{4,-4}{5,-20}{6,-25}{7,-5}{8,-5}", Module, Var.Key, Var.Value.Type, Var.Key, "=", Var.Value.Value, Var.Value.Unit, "()", "()");
            }
            fout.WriteLine("");
            fout.Close();
            }
            finally
            {
                ConfigHandler.mutex.ReleaseMutex();
            }
        }

        
    	/*
         Reads the device ident from ASLident.txt.
         */
        public void ReadIdentFile()
        {
            ConfigHandler.mutex.WaitOne();
            try
            {
                if (File.Exists(Path.Join(path,"ASLident.txt")))
                {
                    StreamReader fin = new StreamReader(Path.Join(path, "ASLident.txt"));
                    _ident = fin.ReadToEnd().ToString();
                    // Keeps four characters after the four-character prefix, matching the "ASL_" +
                    // ident written by WriteIdentFile; a shorter file throws and the ident becomes
                    // null.
                    _ident = _ident.Substring(4, 4);
                    fin.Close();
                }
            }
            catch (Exception)
            {
                // The reader is not closed on this path.
                _ident = null;
            }
            ConfigHandler.mutex.ReleaseMutex();
        }

        /*
         Writes the device ident to ASLident.txt.
         */
        public void WriteIdentFile()
        {
            ConfigHandler.mutex.WaitOne();
            StreamWriter fout = new StreamWriter(Path.Join(path,"ASLident.txt"), false);
            fout.WriteLine("ASL_" + _ident);
            fout.Close();
            ConfigHandler.mutex.ReleaseMutex();
        }

        public void DeleteIdentFile()
        {
            ConfigHandler.mutex.WaitOne();
            File.Delete(Path.Join(path,"ASLident.txt"));
            ConfigHandler.mutex.ReleaseMutex();
        }
    }
}
