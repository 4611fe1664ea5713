/*
 * Copies a stored patient record into a transfer object, renaming several properties. It adds an
 * age in whole years, computed from the date of birth against the current local date.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
    public class PatientDTO
    {
        public string Name { get; set; }
        public DateTime? AdmissionDate { get; set; }
        public DateTime? TodaysDate { get; set; }
        public string Sex { get; set; }
        public string PatientID { get; set; }
        public DateTime? DOB { get; set; }
        public int? Age { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public string IBW { get; set; }
        public string Religion { get; set; }
        public string PrimaryContact { get; set; }
        public string Allergies { get; set; }
        public string Immunizations { get; set; }
        public string AttendingMD { get; set; }
        public string PastMedicalHistory { get; set; }
        public string HistoryOfPresentIllness { get; set; }
        public string SocialHistory { get; set; }
        public string PrimaryMedicalDiagnosis { get; set; }
        public string SurgeriesAndProcedures { get; set; }
        public string PhysicianOrders { get; set; }
        public string MedicationAdministrationRecord { get; set; }
        public string TreatmentNotes { get; set; }
        public string Protocols { get; set; }
        public string Report { get; set; }
        public string CodeRecord { get; set; }

        public PatientDTO()
        {
        }

        public PatientDTO(Patients patient)
        {
            Name = patient.PatientName;
            AdmissionDate = patient.AdmissionDate;
            TodaysDate = patient.TodaySDate;
            Sex = patient.Sex;
            // PatientID takes the entity's PatientId1 column.
            PatientID = patient.PatientId1;
            DOB = patient.DateOfBirth;
            // Age is the year difference minus one if this year's birthday has not come yet. For
            // example, with a 24-year difference and a birthday on month 8 day 15, day 14 of month
            // 8 gives 23 and day 15 gives 24.
            if (DOB != null)
            {
                // Uses the local clock at mapping time, so the same record yields a higher age as
                // years pass.
                DateTime now = DateTime.Now;
                DateTime birth = (DateTime)DOB;
                Age = now.Year - birth.Year;
                if (now.Month < birth.Month || (now.Month == birth.Month && now.Day < birth.Day))
                    Age = Age - 1;
            }
            else
            {
                // No date of birth leaves Age null rather than 0.
                Age = null;
            }
            IBW = patient.IdealBodyWeightIbw;
            Weight = patient.Weight;
            Height = patient.Height;
            Religion = patient.Religion;
            PrimaryContact = patient.PrimaryContact;
            Allergies = patient.Allergies;
            Immunizations = patient.Immunization;
            AttendingMD = patient.AttendingMd;
            PastMedicalHistory = patient.PastMedicalHistory;
            HistoryOfPresentIllness = patient.HistoryOfPresentIllness;
            SocialHistory = patient.SocialHistory;
            PrimaryMedicalDiagnosis = patient.PrimaryMedicalDiagnosis;
            SurgeriesAndProcedures = patient.SurgeriesProceduresDates;
            PhysicianOrders = patient.PhysicianOrders;
            // MedicationAdministrationRecord takes CurrentMedications, and SurgeriesAndProcedures
            // above takes SurgeriesProceduresDates.
            MedicationAdministrationRecord = patient.CurrentMedications;
            TreatmentNotes = patient.TreatmentNotes;
            Protocols = patient.Protocols;
            Report = patient.Report;
            CodeRecord = patient.CodeRecord;
        }
    }

    /// <summary>
    /// Pairs a surgery or procedure text with its date.
    /// </summary>
    public class SurgeriesAndProdceduresObject
    {
        public string SurgeyOrProcedure { get; set; }
        public DateTime Date { get; set; }

        public SurgeriesAndProdceduresObject()
        {
        }
    }
}
