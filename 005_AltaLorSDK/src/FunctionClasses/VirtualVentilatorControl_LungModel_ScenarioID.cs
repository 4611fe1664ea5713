/*
 * Data shapes for a lung model list, in which each model carries its id and name plus its
 * scenarios, each with its own id and name.
 */
using System.ComponentModel.DataAnnotations;

namespace AltaLor.SDK.FunctionClasses
{
    public class VVDisplayLungModelDetails
    {
        public Guid LungModelId { get; set; }
        public string LungModelName { get; set; }
        public List<VVDisplayScenarioDetails> VVDisplayScenarioDetails { get; set; }
    }

    public class VVDisplayScenarioDetails
    {
        public Guid ScenarioId { get; set; }
        public string ScenarioName { get; set; }
    }
}
