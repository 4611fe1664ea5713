/*
 * A stored lung model record that ToIModel converts into a pressure-type AltaLor.Isl.LungModel
 * built from its simplified parameters. The record carries identity, patient type, validation and
 * library flags, optional timestamps and descriptive text. It also links to parameters,
 * randomization entries, tags and patient conditions, and each of those collections starts empty.
 * ToIModel reads only SimplifiedLungModel, so the detailed parameter collections do not change its
 * output.
 */
using System;
using System.Collections.Generic;
using AltaLor.Isl;

namespace AltaLor.SDK.Models
{
    [Serializable()]
    public class LungModel
    {
        public LungModel()
        {
            LungModelParameters = new HashSet<LungModelParameters>();
            LungModelRandomization = new HashSet<LungModelRandomization>();
            LungModelTags = new HashSet<LungModelTags>();
            PatientConditions = new HashSet<PatientConditions>();
        }

        /// <summary>
        /// TimePerChange is a public field, unlike the other data members, which are properties;
        /// nothing inside this class reads it.
        /// </summary>
        public string TimePerChange;

        /// <summary>
        /// SimplifiedLungModel must be loaded before this is called; if it is null, the first read
        /// throws NullReferenceException.
        /// </summary>
        public AltaLor.Isl.LungModel ToIModel()
        {
            AltaLor.Isl.LungModel lm = new AltaLor.Isl.LungModel();
            lm.ModelType = LungModelType.LungModelPressure;
            lm.RTracheaIn = (float)this.SimplifiedLungModel.ResistanceIn;
            lm.RTracheaOut = (float)this.SimplifiedLungModel.ResistanceOut;
            // A single compliance value is passed to SetCompliances for the whole model.
            lm.SetCompliances((float)this.SimplifiedLungModel.Compliance);
            // Only inspiration is shaped here. Pressure comes from Effort and rate from
            // RespiratoryRate, with fixed rise and release settings, while every expiratory, hold
            // and pause setting is zero.
            BreathProfileGenerator bpg = new BreathProfileGenerator
            {
                InspPressure = (float)this.SimplifiedLungModel.Effort,
                InspRise = 30,
                InspHold = 0,
                InspRelease = 20,
                Rate = (float)this.SimplifiedLungModel.RespiratoryRate,
                ExpRise = 0,
                ExpHold = 0,
                ExpPressure = 0f,
                ExpRelease = 0,
                Pause = 0
            };
            // The effort profile is taken from the generator once all of its settings have been
            // assigned above.
            lm.EffortProfile=bpg.PressureProfile;
            return lm;
        }

        public Guid LungModelId { get; set; }
        public string Name { get; set; }
        public bool NonLinearCompliance { get; set; }
        public int PatientTypeId { get; set; }
        public bool Validated { get; set; }
        public bool ShowInLibrary { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
        public string ComplianceImage { get; set; }
        public string Description { get; set; }
        public Guid? SimplifiedLungModelId { get; set; }

        public virtual PatientTypes PatientType { get; set; }
        public virtual SimplifiedLungModels SimplifiedLungModel { get; set; }
        public virtual ICollection<LungModelParameters> LungModelParameters { get; set; }
        public virtual ICollection<LungModelRandomization> LungModelRandomization { get; set; }
        public virtual ICollection<LungModelTags> LungModelTags { get; set; }
        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}
