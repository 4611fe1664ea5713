/*
 * Copies a palette's id and name and indexes its colors by ColorId for lookup.
 */
using AltaLor.SDK.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AltaLor.SDK.DTO
{
    public class PaletteDTO
    {
        public Guid PaletteId { get; set; }
        public string PaletteName { get; set; }
        public Dictionary<int, ColorDTO> Colors { get; set; }

        /// <summary>
        /// Leaves Colors null.
        /// </summary>
        public PaletteDTO()
        {
        }

        public PaletteDTO(Palettes palette)
        {
            PaletteId = palette.PaletteId;
            PaletteName = palette.PaletteName;

            Colors = new Dictionary<int, ColorDTO>();
            // Colors are added in ascending ColorId; Dictionary.Add throws if two colors share an
            // id.
            foreach (PaletteColors color in palette.PaletteColors.OrderBy(x => x.ColorId))
            {
                Colors.Add(color.ColorId, new ColorDTO(color));
            }
        }
    }
}
