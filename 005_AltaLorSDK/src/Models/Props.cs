/*
 * Prop lookup keyed by int, with Props1 text and a note.
 */
namespace AltaLor.SDK.Models;

public class Props
{
    public int PropId { get; set; }

    public string? Props1 { get; set; }

    public string? Note { get; set; }
}
