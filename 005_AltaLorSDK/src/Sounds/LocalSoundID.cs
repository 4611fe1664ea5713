/*
 * Value record of one sound's id, name, description and optional path.
 */
namespace AltaLor.SDK.Sounds;

using System;

public struct LocalSoundID
{
    public Guid ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string? Path { get; set; }
}
