/*
 * Holds one settings record with a manikin flag, an integer volume setting and a required palette
 * id, plus the users that share these settings in a set that starts empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class UserSettings
    {
        public UserSettings()
        {
            Users = new HashSet<Users>();
        }

        public Guid SettingsId { get; set; }
        public bool ManikinConnected { get; set; }
        public int VolumeConversionSetting { get; set; }
        public Guid PaletteId { get; set; }

        public virtual Palettes Palette { get; set; }
        public virtual ICollection<Users> Users { get; set; }
    }
}
