/*
 * Role entry keyed by the Guid LearnerRoleId, with required role text and an optional note.
 */
using System;

namespace AltaLor.SDK.Models;

public class Roles
{
    public Guid LearnerRoleId { get; set; }

    public string Role { get; set; } = null!;

    public string? Note { get; set; }
}
