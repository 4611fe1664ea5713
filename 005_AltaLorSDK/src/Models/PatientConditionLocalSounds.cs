/*
 * Nine optional Guid slots, one per listening site: four lung zones, four heart valve areas and
 * the bowel. Any of them may be null.
 */
using System;

namespace AltaLor.SDK.Models;

public class PatientConditionLocalSounds
{
    public Guid LocalSoundsId { get; set; }

    public Guid? RightLungUpper { get; set; }

    public Guid? RightLungLower { get; set; }

    public Guid? LeftLungUpper { get; set; }

    public Guid? LeftLungLower { get; set; }

    public Guid? Aortic { get; set; }

    public Guid? Pulmonic { get; set; }

    public Guid? Tricuspid { get; set; }

    public Guid? Mitral { get; set; }

    public Guid? Bowel { get; set; }
}
