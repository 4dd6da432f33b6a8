using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Привыкание тела к видам животных: очки за модули, надетые к концу забегов.
/// Хранится в SaveData.familiarityJson (JsonUtility — только public поля, без Dictionary).
/// </summary>
[Serializable]
public class FamiliarityData
{
    public static readonly string[] AllSpecies = { "mannequin", "cat", "bird", "octopus" };

    private const float BaseCompatibility = 0.1f;
    private const float CompatibilityPerPoint = 0.1f;

    [Serializable]
    public class Entry
    {
        public string species;
        public int points;
    }

    public List<Entry> entries = new List<Entry>();

    public int Get(string species)
    {
        Entry e = Find(species);
        return e != null ? e.points : 0;
    }

    /// <summary>0.1 без привыкания, +0.1 за очко, не больше 1.</summary>
    public float GetCompatibility(string species)
    {
        return Mathf.Min(1f, BaseCompatibility + Get(species) * CompatibilityPerPoint);
    }

    public void AddPoints(string species, int points)
    {
        Entry e = Find(species);
        if (e == null)
        {
            e = new Entry { species = species };
            entries.Add(e);
        }
        e.points += points;
    }

    private Entry Find(string species)
    {
        return entries.Find(e => string.Equals(e.species, species, StringComparison.OrdinalIgnoreCase));
    }
}
