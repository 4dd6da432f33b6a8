/*
 * Holds the player's species and the equipped arm and leg modules, and announces each change
 * through OnArmChanged and OnLegChanged. Start chooses the loadout: it stops while a save load is
 * pending, restores the end-of-run snapshot in the end scene, and otherwise takes the species and
 * inherited modules from G.gameState. Any slot still empty gets a random pick from its starting
 * pool, and SyncVisuals then rebroadcasts both slots so listeners see the final state.
 * GetCompatibility rates a module against this body, and TriggerRejection only logs a rejected
 * slot and passes it to listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerBody : MonoBehaviour
{
  [Header("Species")]
  public string playerSpecies = "mannequin";

  [Header("Starting Modules (random pick)")]
  [Tooltip("Один случайный модуль руки из этого списка экипируется при старте")]
  [SerializeField] private ModuleData[] startingArmPool;
  [Tooltip("Один случайный модуль ноги из этого списка экипируется при старте")]
  [SerializeField] private ModuleData[] startingLegPool;

  [Header("Equipped Modules (runtime)")]
  public ModuleData equippedArm;
  public ModuleData equippedLeg;

  [Header("Rejection Settings")]
  [Tooltip("Base rejection speed multiplier. Formyla: speed = baseRejectionSpeed * (1 - compatibility)")]
  public float baseRejectionSpeed = 1f;

  public event Action<ModuleData> OnArmChanged;
  public event Action<ModuleData> OnLegChanged;
  /// <summary>
  /// Raised only by TriggerRejection.
  /// </summary>
  public event Action<ModuleSlot> OnModuleRejected;

  private void Awake()
  {
    string scene = SceneManager.GetActiveScene().name;
    GameLogger.Module($"[PlayerBody] Awake scene={scene} go={gameObject.name} " +
      $"arm={(equippedArm != null ? equippedArm.moduleName : "null")} " +
      $"leg={(equippedLeg != null ? equippedLeg.moduleName : "null")}");
  }

  private void Start()
  {
    string scene = SceneManager.GetActiveScene().name;
    bool pendingLoad = SaveSystem.Instance != null && SaveSystem.Instance.IsPendingLoad;
    GameLogger.Module($"[PlayerBody] Start scene={scene} go={gameObject.name} IsPendingLoad={pendingLoad}");
    // Returning here also skips the body sprite at the end of Start.
    if (pendingLoad)
    {
      GameLogger.Module($"[PlayerBody] Start: пропуск стартовой экипировки (ожидается ApplyLoadedState)");
      return;
    }
    // The scene name must match exactly, including case.
    if (scene == "EndScene")
    {
      ApplyEndRunStateFromGameState();
      if (equippedArm == null)
      {
        EquipRandom(startingArmPool, ModuleSlot.Arm);
      }
      if (equippedLeg == null)
      {
        EquipRandom(startingLegPool, ModuleSlot.Leg);
      }
      SyncVisuals();
    }
    else
    {
      if (!string.IsNullOrEmpty(G.gameState.SelectedSpecies))
      {
        playerSpecies = G.gameState.SelectedSpecies;
      }
      EquipModule(G.gameState.InheritedArm);
      EquipModule(G.gameState.InheritedLeg);
      if (equippedArm == null)
      {
        EquipRandom(startingArmPool, ModuleSlot.Arm);
      }
      if (equippedLeg == null)
      {
        EquipRandom(startingLegPool, ModuleSlot.Leg);
      }
      SyncVisuals();
    }
    // Runs after the species may have been replaced from G.gameState, so the sprite matches the
    // final species; the ?. lets bodies without a PlayerVisual child pass.
    GetComponentInChildren<PlayerVisual>()?.ApplyBodySprite(playerSpecies);
  }

  private void ApplyEndRunStateFromGameState()
  {
    if (!string.IsNullOrEmpty(G.gameState.SelectedSpecies))
    {
      playerSpecies = G.gameState.SelectedSpecies;
    }

    ModuleData savedArm = G.gameState.EndRunEquippedArm;
    ModuleData savedLeg = G.gameState.EndRunEquippedLeg;
    List<ModuleData> savedInventory = G.gameState.EndRunInventorySnapshot;

    GameLogger.Module($"[PlayerBody] ApplyEndRun: arm={savedArm?.moduleName}, leg={savedLeg?.moduleName}, snapshotCount={savedInventory?.Count ?? 0}");

    if (savedArm != null) EquipModule(savedArm);
    if (savedLeg != null) EquipModule(savedLeg);

    ModuleInventory inv = GetComponent<ModuleInventory>();
    // The inventory is left as it is unless both the component and a snapshot exist.
    if (inv != null && savedInventory != null)
    {
      inv.ClearAllModules();
      foreach (ModuleData m in savedInventory)
      {
        if (m == null) continue;
        // Equipped modules are skipped so that no module is both worn and stored.
        if (m == savedArm || m == savedLeg) continue;
        inv.AddModule(m);
      }
    }
  }

  /// <summary>
  /// Принудительно пробрасывает текущие equippedArm/equippedLeg в слушателей OnArmChanged/OnLegChanged.
  /// </summary>
  public void SyncVisuals()
  {
    string scene = SceneManager.GetActiveScene().name;
    GameLogger.Module($"[PlayerBody] SyncVisuals scene={scene} " +
      $"arm={(equippedArm != null ? equippedArm.moduleName : "null")} " +
      $"leg={(equippedLeg != null ? equippedLeg.moduleName : "null")}");

    // Empty slots are not broadcast, so listeners keep whatever they last received for them.
    if (equippedArm != null) OnArmChanged?.Invoke(equippedArm);
    if (equippedLeg != null) OnLegChanged?.Invoke(equippedLeg);
  }

  private void EquipRandom(ModuleData[] pool, ModuleSlot slot)
  {
    if (pool == null || pool.Length == 0) return;

    List<ModuleData> speciesMatching = new List<ModuleData>();
    foreach (ModuleData m in pool)
    {
      // The species match ignores case, so "Mannequin" matches the default "mannequin".
      if (m != null && string.Equals(m.species, playerSpecies, StringComparison.OrdinalIgnoreCase))
        speciesMatching.Add(m);
    }

    if (speciesMatching.Count == 0)
    {
      GameLogger.Module($"[PlayerBody] No {playerSpecies} modules in {slot} pool, using full pool as fallback");
      foreach (ModuleData m in pool)
      {
        if (m != null) speciesMatching.Add(m);
      }
    }

    // Reached only when the pool holds nothing but nulls.
    if (speciesMatching.Count == 0) return;

    // The int overload excludes the upper bound, so any index from 0 to Count - 1 can be picked.
    ModuleData module = speciesMatching[UnityEngine.Random.Range(0, speciesMatching.Count)];
    EquipModule(module);
  }

  public void EquipModule(ModuleData module)
  {
    if (module == null) return;
    string prefabName = module.visualPrefab != null ? module.visualPrefab.name : "NULL";

    // Any slot other than Arm is treated as a leg.
    if (module.slot == ModuleSlot.Arm)
    {
      equippedArm = module;
      GameLogger.Module($"[PlayerBody] EquipModule ARM: {module.moduleName} visualPrefab={prefabName} " +
        $"(compat={GetCompatibility(module):F2}) scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
      OnArmChanged?.Invoke(module);
    }
    else
    {
      equippedLeg = module;
      GameLogger.Module($"[PlayerBody] EquipModule LEG: {module.moduleName} visualPrefab={prefabName} " +
        $"(compat={GetCompatibility(module):F2}) scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
      OnLegChanged?.Invoke(module);
    }
  }

  public ModuleData UnequipModule(ModuleSlot slot)
  {
    ModuleData old;
    if (slot == ModuleSlot.Arm)
    {
      old = equippedArm;
      equippedArm = null;
      // Listeners get null here and must handle an empty slot.
      OnArmChanged?.Invoke(null);
    }
    else
    {
      old = equippedLeg;
      equippedLeg = null;
      OnLegChanged?.Invoke(null);
    }

    if (old != null)
      GameLogger.Module($"Unequipped {slot}: {old.moduleName}");

    return old;
  }

  public float GetCompatibility(ModuleData module)
  {
    // Null, inherited and same-species modules all count as fully compatible.
    if (module == null) return 1f;
    if (module == G.gameState.InheritedArm || module == G.gameState.InheritedLeg)
    {
      return 1f;
    }
    
    if (string.Equals(module.species, playerSpecies, StringComparison.OrdinalIgnoreCase))
      return 1f;
    // Modules of another species use the meta-progression value for that species; if
    // G.metaProgression is null, the module's own compatibility field is used instead.
    return G.metaProgression?.Data.GetCompatibility(module.species) ?? module.compatibility;
  }

  public void TriggerRejection(ModuleSlot slot)
  {
    GameLogger.Rejection($"Module rejected from slot: {slot}");
    OnModuleRejected?.Invoke(slot);
  }
}
