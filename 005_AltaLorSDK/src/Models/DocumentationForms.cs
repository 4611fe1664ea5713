/*
 * Describes a documentation form with a note and lists its scenario mappings, in a set that starts
 * empty on construction.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class DocumentationForms
    {
        public DocumentationForms()
        {
            DocumentationToScenarioMapping = new HashSet<DocumentationToScenarioMapping>();
        }

        public int DocumentId { get; set; }
        public string Document { get; set; }
        public string Note { get; set; }

        public virtual ICollection<DocumentationToScenarioMapping> DocumentationToScenarioMapping { get; set; }
    }
}
