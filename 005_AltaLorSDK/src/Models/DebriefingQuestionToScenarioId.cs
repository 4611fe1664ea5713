/*
 * Joins a debriefing question to a scenario through integer keys, and also carries both referenced
 * objects.
 */
namespace AltaLor.SDK.Models
{
    public class DebriefingQuestionToScenarioId
    {
        public int DebriefingQuestionId { get; set; }
        public int ScenarioId { get; set; }

        public virtual DebriefingGuidedReflectionQuestions DebriefingQuestion { get; set; }
        public virtual Scenarios Scenario { get; set; }
    }
}
