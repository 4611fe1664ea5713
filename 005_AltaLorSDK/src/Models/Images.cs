/*
 * Describes a stored image by its name, path and integer key, together with its image type, an
 * optional TruMonitor image id and a flag for custom images.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class Images
    {
        public Images()
        {
            // There are four separate VitalsImages sets, split by CtImage, EcgImage,
            // UltrasoundImage and XRayImage, so the same image can appear under each slot
            // independently. All four start empty.
            VitalsImagesCtImage = new HashSet<VitalsImages>();
            VitalsImagesEcgImage = new HashSet<VitalsImages>();
            VitalsImagesUltrasoundImage = new HashSet<VitalsImages>();
            VitalsImagesXRayImage = new HashSet<VitalsImages>();
        }

        public int ImageIdKey { get; set; }
        public string ImageName { get; set; }
        public string ImagePath { get; set; }
        public int ImageTypeId { get; set; }
        public int? TruMonitorImageId { get; set; }
        public bool IsCustom { get; set; }

        public virtual ImageTypes ImageType { get; set; }
        public virtual ICollection<VitalsImages> VitalsImagesCtImage { get; set; }
        public virtual ICollection<VitalsImages> VitalsImagesEcgImage { get; set; }
        public virtual ICollection<VitalsImages> VitalsImagesUltrasoundImage { get; set; }
        public virtual ICollection<VitalsImages> VitalsImagesXRayImage { get; set; }
    }
}
