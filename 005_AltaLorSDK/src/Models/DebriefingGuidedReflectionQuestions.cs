/*
 * A reflection question with its answer and note, keyed by an integer id.
 */
namespace AltaLor.SDK.Models
{
    public class DebriefingGuidedReflectionQuestions
    {
        public int QuestionId { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public string Note { get; set; }
    }
}
