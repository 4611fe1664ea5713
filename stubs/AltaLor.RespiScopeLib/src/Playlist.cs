// Stand-in for the RespiScope stethoscope library's playlist (AltaLor.RespiScopeLib): the sound,
// volume and mute state of each listening location, sent to the device as JSON.
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AltaLor.RespiScopeLib
{
    public class PlaylistEntry
    {
        public AuscultationLocation Location { get; set; }
        public SoundIDList Sounds { get; set; } = new();
        public int SoundIndex { get; set; }
        public int Volume { get; set; } = 32;
        public bool Mute { get; set; } = true;
    }

    public class Playlist
    {
        private int _breathRate = 15;

        public string Version { get; set; } = "0.0.0.0";

        public List<PlaylistEntry> Entries { get; set; }

        /// <summary>
        /// Setting the rate gives the lung entries the sounds for that rate.
        /// </summary>
        public int BreathRate
        {
            get => _breathRate;
            set
            {
                _breathRate = value;
                foreach (PlaylistEntry entry in Entries.Where(x => x.Location.UserFriendlyString().Contains("Lung")))
                    entry.Sounds = SoundIDList.ForLocation(entry.Location, value);
            }
        }

        public Playlist()
        {
            Entries = Enum.GetValues<AuscultationLocation>()
                .Select(al => new PlaylistEntry { Location = al, Sounds = SoundIDList.ForLocation(al, _breathRate) })
                .ToList();
        }

        public PlaylistEntry Entry(AuscultationLocation location)
        {
            return Entries.Find(x => x.Location == location)!;
        }

        // A playlist sent without its sound lists gets those of its locations and rate.
        [OnDeserialized]
        private void FillMissingSounds(StreamingContext context)
        {
            foreach (PlaylistEntry entry in Entries.Where(x => x.Sounds.Count == 0))
                entry.Sounds = SoundIDList.ForLocation(entry.Location, _breathRate);
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Playlist DeserializeFromJson(string json)
        {
            return JsonConvert.DeserializeObject<Playlist>(json, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace })!;
        }
    }
}
