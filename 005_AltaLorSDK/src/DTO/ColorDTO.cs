/*
 * Copies one palette color's id, name, color code and text color into a flat object that
 * PaletteDTO and PatientConditionDTO use.
 */
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class ColorDTO
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ColorCode { get; set; }
        public string TextColor { get; set; }

        public ColorDTO() { }

        public ColorDTO(PaletteColors color)
        {
            ID = color.ColorId;
            Name = color.ColorName;
            ColorCode = color.ColorCode;
            TextColor = color.TextColor;
        }
    }
}
