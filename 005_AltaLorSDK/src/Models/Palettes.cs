/*
 * Named color palette keyed by Guid; the colors in it and the user settings that refer to it sit
 * in two collections that start empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class Palettes
{
    public Guid PaletteId { get; set; }

    public string? PaletteName { get; set; }

    public virtual ICollection<PaletteColors> PaletteColors { get; set; } = new HashSet<PaletteColors>();

    public virtual ICollection<UserSettings> UserSettings { get; set; } = new HashSet<UserSettings>();
}
