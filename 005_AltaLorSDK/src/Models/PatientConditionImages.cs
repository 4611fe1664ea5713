/*
 * Pairs a patient condition id with an image id and references that image.
 */
namespace AltaLor.SDK.Models;

public class PatientConditionImages
{
    public int PatientConditionId { get; set; }

    public int ImageId { get; set; }

    public virtual Images Image { get; set; } = null!;
}
