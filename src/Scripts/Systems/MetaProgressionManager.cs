/*
 * Keeps familiarity data across scenes in a single surviving instance: the first Awake claims
 * Instance and survives scene loads, and any later copy destroys itself. RecordRunGain gives each
 * non-empty species in an end-of-run list one point per module, both in Data and in a fresh
 * per-run tally.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Прогресс между забегами: привыкание к видам. Живёт между сценами.
/// </summary>
public class MetaProgressionManager : MonoBehaviour
{
    public static MetaProgressionManager Instance { get; private set; }

    public FamiliarityData Data { get; set; } = new FamiliarityData();
    public Dictionary<string, int> LastRunGain { get; private set; } = new Dictionary<string, int>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>По очку виду каждого модуля из снапшота конца забега.</summary>
    public void RecordRunGain(List<ModuleData> endRunModules)
    {
        LastRunGain = new Dictionary<string, int>();
        foreach (ModuleData m in endRunModules)
        {
            if (m == null || string.IsNullOrEmpty(m.species)) continue;
            // For example, two cat modules and one bird give cat=2 and bird=1, and Data gains the
            // same. The tally is case-sensitive, while FamiliarityData matches species ignoring
            // case.
            LastRunGain.TryGetValue(m.species, out int gained);
            LastRunGain[m.species] = gained + 1;
            Data.AddPoints(m.species, 1);
        }
        GameLogger.Module($"[MetaProgression] Привыкание за забег: {string.Join(", ", LastRunGain)}");
    }
}
