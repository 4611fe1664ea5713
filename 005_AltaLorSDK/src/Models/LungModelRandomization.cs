/*
 * A randomization entry for one module parameter of a lung model: a base value kept as text, with
 * a random amplitude and seed.
 */
using System;

namespace AltaLor.SDK.Models
{
    [Serializable()]
    public class LungModelRandomization
    {
        public Guid LungModelId { get; set; }
        public string Module { get; set; }
        public string ParameterName { get; set; }
        public double RandomAmplitude { get; set; }
        public int RandomSeed { get; set; }
        public string BaseValue { get; set; }

        public virtual LungModel LungModel { get; set; }
    }
}
