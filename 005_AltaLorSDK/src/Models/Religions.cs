/*
 * Religion lookup keyed by int, with text and notes, listing its patient mapping rows in a
 * collection that starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class Religions
{
    public int ReligionId { get; set; }

    public string? Religion { get; set; }

    public string? Notes { get; set; }

    public virtual ICollection<ReligionToPatientMapping> ReligionToPatientMapping { get; set; } = new HashSet<ReligionToPatientMapping>();
}
