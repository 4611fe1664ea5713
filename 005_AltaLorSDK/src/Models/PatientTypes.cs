/*
 * Patient type lookup keyed by int, holding a type and a range as text, with the debriefs and lung
 * models that refer to it.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

[Serializable]
public class PatientTypes
{
    public int PatientTypeId { get; set; }

    public string? Type { get; set; }

    public string? Range { get; set; }

    public virtual ICollection<Debriefs> Debriefs { get; set; } = new HashSet<Debriefs>();

    public virtual ICollection<LungModel> LungModel { get; set; } = new HashSet<LungModel>();
}
