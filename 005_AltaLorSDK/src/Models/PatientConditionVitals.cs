/*
 * Groups optional int ids for one vitals record: parameters, waveforms and three lab sets. It also
 * lists the patient conditions that use the record.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class PatientConditionVitals
{
    public int VitalsId { get; set; }

    public int? VitalsParametersId { get; set; }

    public int? VitalsWaveformsId { get; set; }

    /// <summary>
    /// The three lab ids have no matching reference property, unlike parameters and waveforms, so
    /// they are read only as raw ints.
    /// </summary>
    public int? VitalsLabHaemId { get; set; }

    public int? VitalsLabAbgId { get; set; }

    public int? VitalsLabsBioId { get; set; }

    public virtual VitalsParameters? VitalsParameters { get; set; }

    public virtual VitalsWaveforms? VitalsWaveforms { get; set; }

    public virtual ICollection<PatientConditions> PatientConditions { get; set; } = new HashSet<PatientConditions>();
}
