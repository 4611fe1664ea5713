/*
 * One color within a palette, carrying the palette's Guid and an int color id, with name, color
 * code and text color strings.
 */
using System;

namespace AltaLor.SDK.Models;

public class PaletteColors
{
    public Guid PaletteId { get; set; }

    public int ColorId { get; set; }

    public string? ColorName { get; set; }

    public string? ColorCode { get; set; }

    public string? TextColor { get; set; }

    public virtual Palettes Palette { get; set; } = null!;
}
