/*
 * Keeps configuration values in Modules, a dictionary from module name to ModuleData, and leaves
 * reading and writing files to subclasses such as INIConfigHandler through the abstract methods.
 * MakeSerializable and MakeFromSerializable convert Modules to and from lists of nested key/value
 * classes tagged Module and Variable, a shape XmlSerializer can handle where Dictionary cannot.
 * RowParser splits one configuration text row into parts for subclasses to map onto variables.
 * INIConfigHandler takes the static mutex around each file access.
 */
using AltaLor.SDK.Handlers.Models;

namespace Handlers
{
    /*
     This class handles config file operations.
     Configuration values are stored in modules.
    */
    public abstract class ConfigHandler
    {

        /*
        Contains all configuration values by module name.
        */
        public Dictionary<string, ModuleData> Modules = new Dictionary<string, ModuleData>();

        /// <summary>
        /// Static and unnamed, so one lock serves every handler instance in this process and none
        /// outside it. It must be released on the thread that acquired it.
        /// </summary>
        public static Mutex mutex = new Mutex();

        /*
         Abstract functions
        */
        public abstract void MakeFromFile(String Directory);
        public abstract void MakeFromFile();
        public abstract void WriteFull();
        public abstract void WriteModule(String Module, Boolean overwrite);

        /*
         * Serializable Classes
         */

        [Serializable]
        public class SerializableModuleData
        {
            private List<SerializableVariable> _variables = new List<SerializableVariable>();
            public List<SerializableVariable> Variables { get => _variables; set => _variables = value; }
            public SerializableModuleData() { }

            public SerializableModuleData(List<SerializableVariable> Variables)
            {
                _variables = Variables;
            }
        }
        [Serializable]
        public class SerializableVariableData
        {

            private String _type;
            private String _value;
            private String _unit;

            public String Type { get => _type; set => _type = value; }
            public String Value { get => _value; set => _value = value; }
            public String Unit { get => _unit; set => _unit = value; }

            public SerializableVariableData() { }

            public SerializableVariableData(String Type, String Unit, String Value)
            {
                _unit = Unit;
                _type = Type;
                _value = Value;
            }
        }

        /// <summary>
        /// This nested class hides System.Collections.Generic.KeyValuePair inside ConfigHandler,
        /// which is why the conversion methods below name the framework type in full. Its public
        /// parameterless constructor and settable properties are what XmlSerializer requires.
        /// </summary>
        public class KeyValuePair<K, V>
        {
            public K Key { get; set; }
            public V Value { get; set; }
            public KeyValuePair() { }

            public KeyValuePair(K key, V value)
            {
                Key = key;
                Value = value;
            }
        }

        [Serializable()]
        [System.Xml.Serialization.XmlType(TypeName = "Module")]
        public class SerializableModule : KeyValuePair<String, SerializableModuleData>
        {
            public SerializableModule() { }
            public SerializableModule(String Key, SerializableModuleData Value) : base(Key, Value) { }
        }


        [Serializable()]
        [System.Xml.Serialization.XmlType(TypeName = "Variable")]
        public class SerializableVariable : KeyValuePair<String, SerializableVariableData>
        {
            public SerializableVariable() { }
            public SerializableVariable(String Key, SerializableVariableData Value) : base(Key, Value) { }
        }


        /// <summary>
        /// Assigns a new dictionary before filling it, so earlier contents are dropped. A repeated
        /// module key makes Add throw and leaves Modules holding only the modules added before it.
        /// </summary>
        public void MakeFromSerializable(List<SerializableModule> SerializableVariables)
        {
            Modules = new Dictionary<string, ModuleData>();
            foreach (SerializableModule Module in SerializableVariables.ToArray())
            {
                Modules.Add(Module.Key, new ModuleData(TranslateToDictionary(Module.Value.Variables, Module.Key)));
            }
        }

        /// <summary>
        /// Each VariableData also gets its module name and key. A repeated variable key within one
        /// module makes Add throw.
        /// </summary>
        static Dictionary<String, VariableData> TranslateToDictionary(List<SerializableVariable> KeyValueList, String Module)
        {
            Dictionary<String, VariableData> returnDict = new Dictionary<String, VariableData>();
            foreach (SerializableVariable item in KeyValueList.ToArray())
            {
                returnDict.Add(item.Key, new VariableData(item.Value.Type, item.Value.Unit, item.Value.Value, Module, item.Key));
            }
            return returnDict;
        }



        /// <summary>
        /// Works as the inverse of MakeFromSerializable and follows dictionary enumeration order.
        /// Only Type, Unit and Value are copied per variable, because module name and key are
        /// rebuilt from the dictionary keys on load.
        /// </summary>
        public List<SerializableModule> MakeSerializable()
        {
            List<SerializableModule> SerializableDict = new List<SerializableModule>();
            foreach (System.Collections.Generic.KeyValuePair<String, ModuleData> Module in this.Modules)
            {
                SerializableDict.Add(new SerializableModule(Module.Key, new SerializableModuleData(TranslateToKeyValue(Module.Value.Variables))));
            }
            return SerializableDict;
        }

        static List<SerializableVariable> TranslateToKeyValue(Dictionary<String, VariableData> Dictionary)
        {
            List<SerializableVariable> SerializableDict = new List<SerializableVariable>();
            foreach (System.Collections.Generic.KeyValuePair<String, VariableData> Variable in Dictionary)
            {
                SerializableDict.Add(
                    new SerializableVariable(Variable.Key, new SerializableVariableData(
                            Variable.Value.Type,
                            Variable.Value.Unit,
                            Variable.Value.Value
                        )
                    )
                );
            }
            return SerializableDict;
        }


        /*
         * Row parser that returns the parsed parts of a configuration row,
         * or null for comments, empty rows and bad rows.
         */
        protected static String[]? RowParser(String Row)
        {
            if (Row == "0000\t()\t()\t" || Row.Trim().StartsWith("0000\t"))
            {
                Console.WriteLine("Found Bad VR3 Row during import, skipping line...");
                return null;
            }
            if ((String.IsNullOrWhiteSpace(Row))) return null;
            // Parts in order: [0] the first parenthesized token, [1] the text up to the next '('
            // with trailing blanks trimmed, [2] the second parenthesized token, [3] the text
            // before '=' trimmed, [4] the text after '=' up to the next '(' or the end, trimmed,
            // [5] the parenthesized token after that. The rest of the row is ignored.
            List<String> RowParts = new List<String>();
            int k;
            int j;
            int i = 0;
            while (i < Row.Length && (Row[i] != '(' && Row[i] != '/'))
            {
                i++;
            }
            if (i >= Row.Length || Row[i] == '/') return null;
            k = i;
            do
            {
                i++;
            } while (Row[i] != ')');
            j = (i - k);
            RowParts.Add(Row.Substring(k, j + 1));
            do
            {
                i++;
            } while (Row[i] == ' ' || Row[i] == '\t');
            k = i;
            while (i < Row.Length && Row[i] != '(')
            {
                i++;
            }
            // A row with no second '(' yields the single marker part "labview_only" instead of
            // null.
            if (i >= Row.Length) return new String[] { "labview_only" };
            j = (i - k);
            do
            {
                // Walks j back from the '(' over spaces and tabs. If nothing lies between, j ends
                // at -1 and the part is an empty string.
                j--;
            } while (j >= 0 && (Row[k + j] == ' ' || Row[k + j] == '\t'));
            RowParts.Add(Row.Substring(k, j + 1));
            k = i;
            do
            {
                i++;
            } while (Row[i] != ')');
            j = (i - k);
            RowParts.Add(Row.Substring(k, j + 1));
            do
            {
                i++;
            } while (Row[i] == ' ' || Row[i] == '\t');
            k = i;
            while (Row[i] != '=')
            {
                i++;
            }
            j = (i - k);
            do { j--; } while (Row[k + j] == ' ' || Row[k + j] == '\t');

            RowParts.Add(Row.Substring(k, j + 1));
            i++;
            // A row that ends at '=' returns four parts, and so does a row with only blanks after
            // it.
            if (!(i < Row.Length)) return RowParts.ToArray();
            while (i < Row.Length && (Row[i] == ' ' || Row[i] == '\t'))
            {
                i++;
            }
            if (!(i < Row.Length)) return RowParts.ToArray();
            k = i;
            while (i < Row.Length && Row[i] != '(')
            {
                i++;
            }
            // With no '(' after the value, the value runs to the end of the row and five parts are
            // returned.
            if (!(i < Row.Length))
            {
                j = (Row.Length - k);
                do
                {
                    j--;
                } while (Row[k + j] == ' ' || Row[k + j] == '\t');

                RowParts.Add(Row.Substring(k, j + 1));
                return RowParts.ToArray();
            }
            j = (i - k);
            do { j--; } while (Row[k + j] == ' ' || Row[k + j] == '\t');
            RowParts.Add(Row.Substring(k, j + 1));
            k = i;
            do
            {
                i++;
            } while (Row[i] != ')');
            j = (i - k);

            // For example, "(modA)  Volume  (dbl)  vol = 1.5 (ml) (0) (10)" gives "(modA)",
            // "Volume", "(dbl)", "vol", "1.5" and "(ml)". The "(0) (10)" at the end is never read.
            RowParts.Add(Row.Substring(k, j + 1));

            return RowParts.ToArray();
        }

        //Write to asl command
        public void WriteToASL(Object sender, EventArgs e) { WriteFull(); }
    }
}
