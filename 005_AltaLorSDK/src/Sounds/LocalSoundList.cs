/*
 * Presents sound records copied from LocalSounds items as a read-only indexed list. It finds the
 * position of the first sound that matches a predicate, a name fragment or an id.
 */
namespace AltaLor.SDK.Sounds;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using AltaLor.RespiScopeLib;
using AltaLor.SDK.Models;

public class LocalSoundList : IReadOnlyList<LocalSoundID>
{
    private List<LocalSoundID> _entries = new();

    /// <summary>
    /// Each LocalSounds item becomes one LocalSoundID, kept in input order.
    /// </summary>
    public LocalSoundList(List<LocalSounds> localSounds)
    {
        foreach (var sound in localSounds)
        {
            var d = new LocalSoundID { ID = sound.SoundId, Name = sound.Name, Description = sound.Description, Path = sound.Path };
            _entries.Add(d);
        }
    }

    public int Count => _entries.Count;

    /// <summary>
    /// This class is not an IList, so ElementAt enumerates up to the index. An index outside
    /// 0..Count-1 throws ArgumentOutOfRangeException.
    /// </summary>
    public LocalSoundID this[int index] => this.ElementAt(index);

    private void Add(LocalSounds sound)
    {
        var s = new LocalSoundID { ID = sound.SoundId, Name = sound.Name, Description = sound.Description, Path = sound.Path };
        _entries.Add(s);
    }

    public IEnumerator<LocalSoundID> GetEnumerator()
    {
        return _entries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _entries.GetEnumerator();
    }

    public int FindSoundIndex(Func<LocalSoundID, bool> predicate)
    {
        // First is reached only when something matches, so the -1 below is reached only if no
        // element equals the match.
        if (!this.Any(predicate))
        {
            return -1;
        }
        // The first match is located again by struct equality, which compares every field. An
        // earlier element with identical fields would also match the predicate, so the index found
        // is that of the first match. Example: names "Wheeze", "Crackle", "Wheeze soft" searched
        // for "wheeze" give 0.
        var r = this.First(predicate);
        for (int i = 0; i < Count; i++)
        {
            if (this[i].Equals(r))
            {
                return i;
            }
        }
        return -1;
    }

    public int FindSoundIndex(string search, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
    {
        // Matches substrings, case-insensitively by default: "crack" finds "Fine Crackle". A sound
        // with a null Name throws when the predicate reaches it.
        return FindSoundIndex(x => x.Name.Contains(search, comparisonType));
    }

    public int FindSoundIndex(Guid search)
    {
        return FindSoundIndex(x => x.ID == search);
    }
}
