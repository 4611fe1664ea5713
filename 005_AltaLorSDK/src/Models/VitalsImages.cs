/*
 * Groups up to four image links, XRay, Ct, Ecg and Ultrasound, each as a nullable integer id with
 * a matching Images object, and lists the patient conditions that use this group.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VitalsImages
    {
        public VitalsImages()
        {
            PatientConditions = new HashSet<PatientConditions>();
        }

        public Guid VitalsImagesId { get; set; }
        /// <summary>
        /// Each id can be null on its own, so one image can be absent while the others are set.
        /// </summary>
        public int? XRayImageId { get; set; }
        public int? CtImageId { get; set; }
        public int? EcgImageId { get; set; }
        public int? UltrasoundImageId { get; set; }

        public virtual Images CtImage { get; set; }
        public virtual Images EcgImage { get; set; }
        public virtual Images UltrasoundImage { get; set; }
        public virtual Images XRayImage { get; set; }
        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}
