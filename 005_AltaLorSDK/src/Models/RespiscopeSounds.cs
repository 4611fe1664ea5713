/*
 * One sound keyed by Guid, with a required string sound id and description. It belongs to one
 * location through the non-nullable LocationId.
 */
using System;

namespace AltaLor.SDK.Models;

public class RespiscopeSounds
{
    public Guid SoundId { get; set; }

    public string RespiScopeSoundId { get; set; } = null!;

    public Guid LocationId { get; set; }

    public string Description { get; set; } = null!;

    public virtual RespiScopeLocations Location { get; set; } = null!;
}
