/*
 * Holds resistance, compliance, effort, rate and timing values for a lung model, and lists the
 * LungModel objects that refer to it. Compliance is not stored; it is computed from the left and
 * right parts.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    [Serializable]
    public partial class SimplifiedLungModels
    {
        public SimplifiedLungModels()
        {
            LungModel = new HashSet<LungModel>();
        }

        public double ResistanceIn { get; set; }
        public double ResistanceOut { get; set; }
        public float RTracheaIn { get; set; }
        public float RLeftIn { get; set; }
        public float RRightIn { get; set; }
        public float RTracheaOut { get; set; }
        public float RLeftOut { get; set; }
        public float RRightOut { get; set; }
        /// <summary>
        /// Getting returns the sum of both sides, and setting splits the value evenly: setting 60
        /// gives 30 and 30. An uneven pair such as 20 and 50 reads back as 70, but writing any
        /// value replaces it with two equal halves.
        /// </summary>
        public double Compliance { 
            get
            {
                return ComplianceLeft + ComplianceRight;
            }
            set {
                ComplianceLeft = value / 2;
                ComplianceRight = value / 2;
            } 
        
        }
        public double ComplianceLeft { get; set; }
        public double ComplianceRight { get; set; }
        public double Effort { get; set; }
        public double RespiratoryRate { get; set; }
        public double InspTime { get; set; }
        /// <summary>
        /// These byte fields accept 0 to 255; a new instance starts with 25, 25 and 10 here and 0
        /// for the expiratory bytes.
        /// </summary>
        public byte InspRise { get; set; } = 25;
        public byte InspHold { get; set; } = 25;
        public byte InspRelease { get; set; } = 10;
        public byte ExpRise { get; set; }
        public byte ExpHold { get; set; }
        public double ExpPressure { get; set; }
        public byte ExpRelease { get; set; }
        public bool OneCompartment { get; set; } = true;
        public bool InEqualsOut { get; set; } = true;
        public Guid SimplifiedLungModelId { get; set; }
        public virtual ICollection<LungModel> LungModel { get; set; }
    }
}
