using System.Text.Json;
using System.Text.Json.Serialization;
using PipeConnector.ClientDataHandler.Parameter;

namespace PipeConnector
{
    /// <summary>
    /// The wire format between the plug-ins and the connector program: one message per line,
    /// as JSON, over a named pipe (a Unix domain socket on Linux). Handler names the handler
    /// that sends or receives it on either end ("parameter", "config", "filtered", "breath",
    /// "session", "laerdal", "error"); Kind says what is asked or told.
    /// </summary>
    public class Message
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        public string Handler { get; set; }
        public string Kind { get; set; }
        /// <summary>
        /// Non-zero on a request that awaits an answer; the answer carries the same number.
        /// </summary>
        public int Id { get; set; }
        public string[] Args { get; set; }
        public List<VariableRow> Variables { get; set; }
        public Dictionary<string, double[]> Data { get; set; }

        public string ToLine() => JsonSerializer.Serialize(this, Options);

        public static Message FromLine(string Line) => JsonSerializer.Deserialize<Message>(Line, Options);
    }
}
