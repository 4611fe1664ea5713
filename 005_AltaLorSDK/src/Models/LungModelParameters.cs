/*
 * One named parameter of a lung model, grouped by module, with its value, units and limits stored
 * as strings. It also carries optional trending from TrendStartValue to TrendEndValue over
 * TrendTime, and optional randomization by amplitude and seed.
 */
using System;

namespace AltaLor.SDK.Models
{
    [Serializable()]
    public class LungModelParameters
    {
        public Guid LungModelId { get; set; }
        public string Module { get; set; }
        public string VariableDescription { get; set; }
        public string VariableName { get; set; }
        public string Value { get; set; }
        public string Units { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public bool IsTrending { get; set; }
        public int? TrendTime { get; set; }
        public string TrendStartValue { get; set; }
        public string TrendEndValue { get; set; }
        public bool IsRandomized { get; set; }
        public double? RandomAmplitude { get; set; }
        public int? RandomSeed { get; set; }

        public virtual LungModel LungModel { get; set; }
    }
}
