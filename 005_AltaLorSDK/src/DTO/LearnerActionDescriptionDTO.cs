/*
 * Holds a learner action description's id and text; Mappers.ToLearnerActionDescriptionDTOMap fills
 * it.
 */
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class LearnerActionDescriptionDTO
    {
        public int DescriptionId { get; set; }
        public string Description { get; set; }

        public LearnerActionDescriptionDTO()
        {
        }
    }
}
