/*
 * Entity for one cognitive activity with an id, its text and a note, linked to scenarios through a
 * collection of mapping rows.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace AltaLor.SDK.Models
{
    public class CognitiveActivities
    {
        public CognitiveActivities()
        {
            // Starts as an empty set so the collection is non-null after construction.
            CognitiveActivitiesToScenarioMapping = new HashSet<CognitiveActivitiesToScenarioMapping>();
        }

        public Guid ActivityId { get; set; }
        public string CognitiveActivity { get; set; }
        public string Note { get; set; }

        public virtual ICollection<CognitiveActivitiesToScenarioMapping> CognitiveActivitiesToScenarioMapping { get; set; }
    }
}
