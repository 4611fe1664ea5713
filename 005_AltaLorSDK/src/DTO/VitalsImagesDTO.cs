/*
 * Wraps the X-ray, ECG, CT and ultrasound slots of a vitals record as ImageDescriptionDTO objects,
 * each holding a type label, the image's name and its integer key. The parameterless constructor
 * gives four blank descriptions; the other copies from a VitalsImages record.
 */
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class VitalsImagesDTO
    {
        public ImageDescriptionDTO Xray { get; set; }
        public ImageDescriptionDTO ECG { get; set; }
        public ImageDescriptionDTO CT { get; set; }
        public ImageDescriptionDTO Ultrasound { get; set; }

        public VitalsImagesDTO()
        {
            Xray = new ImageDescriptionDTO();
            ECG = new ImageDescriptionDTO();
            CT = new ImageDescriptionDTO();
            Ultrasound = new ImageDescriptionDTO();
        }
        public VitalsImagesDTO(VitalsImages images)
        {
            Xray = new ImageDescriptionDTO("X-Ray", images.XRayImage);
            ECG = new ImageDescriptionDTO("ECG", images.EcgImage);
            CT = new ImageDescriptionDTO("CT", images.CtImage);
            Ultrasound = new ImageDescriptionDTO("Ultrasound", images.UltrasoundImage);

        }
    }

    public class ImageDescriptionDTO
    {
        public string? ImageType { get; set; }
        public string? Description { get; set; }
        public int? ImageID { get; set; }

        /// <summary>
        /// ImageType stays null here, unlike the record-based constructor, which always sets it.
        /// </summary>
        public ImageDescriptionDTO()
        {
            Description = null;
            ImageID = null;
        }

        public ImageDescriptionDTO(string imageType, Images image)

        {
            ImageType = imageType;
            // A missing image still keeps its type label but gets a null description and ID.
            if (image == null)
            {
                Description = null;
                ImageID = null;
            }
            else
            {
                Description = image.ImageName;
                ImageID = image.ImageIdKey;
            }
        }


    }
}
