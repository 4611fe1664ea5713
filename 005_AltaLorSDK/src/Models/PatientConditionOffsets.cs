/*
 * Stores an int X and Y offset for one patient condition, under its own int id.
 */
namespace AltaLor.SDK.Models;

public class PatientConditionOffsets
{
    public int PatientConditionOffsetId { get; set; }

    public int YOffset { get; set; }

    public int XOffset { get; set; }

    public int PatientConditionId { get; set; }
}
