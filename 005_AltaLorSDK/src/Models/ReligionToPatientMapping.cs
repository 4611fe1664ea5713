/*
 * Pairs an int religion id with an int patient id, referencing only the religion.
 */
namespace AltaLor.SDK.Models;

public class ReligionToPatientMapping
{
    public int ReligionId { get; set; }

    public int PatientId { get; set; }

    public virtual Religions Religion { get; set; } = null!;
}
