/*
 * Holds one simulated patient's chart: admission and current dates, demographics, history,
 * diagnosis, orders, medications and notes, mostly as nullable free text. It also holds the
 * allergy, immunization and scenario records linked to it.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class Patients
{
    public Guid PatientId { get; set; }

    public DateTime? AdmissionDate { get; set; }

    public DateTime? TodaySDate { get; set; }

    public string? BriefDescription { get; set; }

    public string? PatientName { get; set; }

    public string? Sex { get; set; }

    /// <summary>
    /// PatientId is the Guid key; PatientId1 is a separate nullable string and is not tied to the
    /// key here.
    /// </summary>
    public string? PatientId1 { get; set; }

    public DateTime? DateOfBirth { get; set; }

    /// <summary>
    /// Age, Weight, Height and IdealBodyWeightIbw are strings, so no unit or numeric range is
    /// enforced; callers that parse them must handle null and non-numeric text.
    /// </summary>
    public string? Age { get; set; }

    public string? Weight { get; set; }

    public string? Height { get; set; }

    public string? IdealBodyWeightIbw { get; set; }

    public string? PrimaryContact { get; set; }

    public string? Religion { get; set; }

    /// <summary>
    /// Allergies and Immunization are free text kept alongside the mapping collections below;
    /// nothing here keeps the two in step.
    /// </summary>
    public string? Allergies { get; set; }

    public string? Immunization { get; set; }

    public string? AttendingMd { get; set; }

    public string? PastMedicalHistory { get; set; }

    public string? HistoryOfPresentIllness { get; set; }

    public string? SocialHistory { get; set; }

    public string? PrimaryMedicalDiagnosis { get; set; }

    public string? SurgeriesProceduresDates { get; set; }

    public string? PhysicianOrders { get; set; }

    public string? CurrentMedications { get; set; }

    public string? TreatmentNotes { get; set; }

    public string? Protocols { get; set; }

    public string? Report { get; set; }

    public string? CodeRecord { get; set; }

    public string? LengthOfStay { get; set; }

    public virtual ICollection<AllergyToPatientMapping> AllergyToPatientMapping { get; set; } = new HashSet<AllergyToPatientMapping>();

    public virtual ICollection<ImmunizationToPatientMapping> ImmunizationToPatientMapping { get; set; } = new HashSet<ImmunizationToPatientMapping>();

    public virtual ICollection<Scenarios> Scenarios { get; set; } = new HashSet<Scenarios>();
}
