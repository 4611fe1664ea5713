/*
 * Declares a JSON-serializable name paired with a list of string values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LaerdalSimulatorBridge
{
    public class DataObject
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public List<string> Data { get; set; }
    }
}
