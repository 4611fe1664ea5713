/*
 * Names an image type by an integer id and collects the images of that type, in a set that starts
 * empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class ImageTypes
    {
        public ImageTypes()
        {
            Images = new HashSet<Images>();
        }

        public int ImageTypeId { get; set; }
        public string TypeName { get; set; }

        public virtual ICollection<Images> Images { get; set; }
    }
}
