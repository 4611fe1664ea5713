// Stand-in for the RespiScope stethoscope library's sound lists (AltaLor.RespiScopeLib). The
// device's own sound bank is not known here: each location offers silence and one normal sound,
// lung sounds at the breath rate asked for.
namespace AltaLor.RespiScopeLib
{
    public class SoundID
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }

    public class SoundIDList : List<SoundID>
    {
        public enum LungLocation
        {
            LeftUpper,
            LeftLower,
            RightUpper,
            RightLower
        }

        public int FindSoundIndex(string search, StringComparison comparisonType)
        {
            return FindIndex(x => x.Name.Contains(search, comparisonType));
        }

        public static SoundIDList GetLungSoundIDs(LungLocation location, int breathRate)
        {
            return new SoundIDList
            {
                new SoundID { Name = "Silent", Description = "No sound" },
                new SoundID { Name = $"Normal_{breathRate}", Description = $"Normal breath sound, {location}, {breathRate} BPM" }
            };
        }

        public static SoundIDList GetSoundsByLocation(AuscultationLocation location)
        {
            return new SoundIDList
            {
                new SoundID { Name = "Silent", Description = "No sound" },
                new SoundID { Name = "Normal", Description = "Normal sound, " + location.UserFriendlyString() }
            };
        }

        public static LungLocation MapLungLocation(AuscultationLocation location)
        {
            return location switch
            {
                AuscultationLocation.LeftLungUpper => LungLocation.LeftUpper,
                AuscultationLocation.LeftLungLower => LungLocation.LeftLower,
                AuscultationLocation.RightLungUpper => LungLocation.RightUpper,
                AuscultationLocation.RightLungLower => LungLocation.RightLower,
                _ => throw new ArgumentException(location + " is not a lung location", nameof(location))
            };
        }

        internal static SoundIDList ForLocation(AuscultationLocation location, int breathRate)
        {
            return location.UserFriendlyString().Contains("Lung") ? GetLungSoundIDs(MapLungLocation(location), breathRate) : GetSoundsByLocation(location);
        }
    }
}
