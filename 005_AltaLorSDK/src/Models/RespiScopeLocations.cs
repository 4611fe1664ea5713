/*
 * Named location with a required internal name and an optional description, grouping the
 * RespiscopeSounds that carry its LocationId.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class RespiScopeLocations
{
    public Guid LocationId { get; set; }

    public string? LocationDescription { get; set; }

    public string InternalName { get; set; } = null!;

    public virtual ICollection<RespiscopeSounds> RespiscopeSounds { get; set; } = new HashSet<RespiscopeSounds>();
}
