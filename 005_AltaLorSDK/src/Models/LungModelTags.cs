/*
 * Links a tag to a lung model by Guid keys, and holds both referenced objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    [Serializable()]
    public class LungModelTags
    {
        public Guid TagId { get; set; }
        public Guid LungModelId { get; set; }

        public virtual LungModel LungModel { get; set; }
        public virtual Tags Tag { get; set; }
    }
}
