/*
 * Holds a playlist with one entry per auscultation location, a breath rate and a version string,
 * and converts it to and from JSON with Newtonsoft.Json. The parameterless constructor fills nine
 * default entries and sets a rate of 15. Json.NET runs that constructor when it deserializes and
 * then sets the properties found in the text. Entry looks up the settings for one location.
 */
namespace AltaLor.SDK.Sounds;

using System;
using System.Collections.Immutable;
using System.IO;
using System.Text;

using AltaLor.RespiScopeLib;

using Newtonsoft.Json;

public class LocalPlaylist
{

    private int _breathRate;
    public  int BreathRate
    {
        get => _breathRate;
        set
        {
            // Accepts 6 to 60 inclusive: 6 and 60 pass, 5 or 61 throw. This also applies when a
            // value comes from JSON, so an out-of-range rate makes deserialization fail.
            if (value > 60 || value < 6)
            {
                throw new ArgumentOutOfRangeException("Breath Rate", "Breath Rate values must be between 6 and 60.");
            }
            _breathRate = value;
        }
    }

    public ImmutableList<LocalPlaylistEntry> Entries { get; set; }

    public LocalPlaylistEntry Entry(AuscultationLocation al)
    {
        // Find returns the first entry whose Location matches, or null if there is none.
        return Entries.Find(x => x.Location == al);
    }

    public string Version { get; private set; } =
        "0.0.0.0";
    
    public LocalPlaylist()
    {
        Entries = ImmutableList.Create(
            new LocalPlaylistEntry(AuscultationLocation.High_Apical),
            new LocalPlaylistEntry(AuscultationLocation.High_Basal),
            new LocalPlaylistEntry(AuscultationLocation.High_PosteriorLeft),
            new LocalPlaylistEntry(AuscultationLocation.High_PosteriorRight),
            new LocalPlaylistEntry(AuscultationLocation.Low_Apical),
            new LocalPlaylistEntry(AuscultationLocation.Low_Basal),
            new LocalPlaylistEntry(AuscultationLocation.Low_PosteriorLeft),
            new LocalPlaylistEntry(AuscultationLocation.Low_PosteriorRight),
            new LocalPlaylistEntry(AuscultationLocation.Trachea)
        );

        _breathRate = 15;
    }

    public string SerializeToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    public void SerializeToJson(Stream s)
    {
        // The final true leaves the stream open after the writer is disposed, so the caller still
        // owns it. Disposing flushes the text.
        using (var sw = new StreamWriter(s, null, -1, true))
        {
            sw.Write(SerializeToJson());
        }
    }

    public static LocalPlaylist DeserializeFromJson(string lines)
    {
        return JsonConvert.DeserializeObject<LocalPlaylist>(lines);
    }

    public static LocalPlaylist DeserializeFromJson(Stream s)
    {
        // Reads from the current position to the end as UTF-8 unless a byte order mark says
        // otherwise, and leaves the stream open.
        using (var sr = new StreamReader(s, Encoding.UTF8, true, -1, true))
        {
            return DeserializeFromJson(sr.ReadToEnd());
        }
    }
}
