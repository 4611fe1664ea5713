/*
 * Describes one tag by id, text and color, and holds two sets, both empty at construction, of its
 * join rows to lung models and to scenarios.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class Tags
    {
        public Tags()
        {
            LungModelTags = new HashSet<LungModelTags>();
            ScenarioTags = new HashSet<ScenarioTags>();
        }

        public Guid TagId { get; set; }
        public string TagText { get; set; }
        public string Color { get; set; }

        public virtual ICollection<LungModelTags> LungModelTags { get; set; }
        public virtual ICollection<ScenarioTags> ScenarioTags { get; set; }
    }
}
