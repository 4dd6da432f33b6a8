/*
 * Keeps one SaveSystem alive across scene loads, writes checkpoint saves as JSON and continues a
 * run from a save at the next start. Awake keeps the first instance, and if a save file exists it
 * reads it into pending. Start waits one frame, then ApplyLoadedState pushes the saved run, lives,
 * familiarity, body, inventory, rejection, health, position and finished waves into the scene.
 * SaveCheckpoint gathers the same values from G.gameState and the scene and overwrites the file.
 * Saved modules are stored by name and found again through allModules.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Сохранение на чекпоинтах (SaveData в JSON через JsonUtility) и продолжение при следующем запуске.
/// Живёт между сценами, как AudioManager.
/// </summary>
public class SaveSystem : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances destroy themselves.
    /// </summary>
    public static SaveSystem Instance { get; private set; }

    /// <summary>
    /// Filled by the scene builder; FindModule searches it, so a module missing from it loads as
    /// null.
    /// </summary>
    [Tooltip("Все ModuleData игры — по имени из сохранения находится модуль")]
    [SerializeField] private List<ModuleData> allModules = new List<ModuleData>();
    [SerializeField] private string saveFileName = "save.json";

    /// <summary>
    /// Read from the file in Awake and applied once in Start.
    /// </summary>
    private SaveData pending;

    /// <summary>Есть сохранение, которое ещё не применено к сцене.</summary>
    public bool IsPendingLoad { get; private set; }

    /// <summary>
    /// Both reading and writing use this path, so saves are written and read at the same location.
    /// </summary>
    private string SavePath => Path.Combine(Application.persistentDataPath, saveFileName);

    private void Awake()
    {
        // A second SaveSystem, such as one built when MainScene loads again, destroys its own
        // object before reading the file.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        if (File.Exists(SavePath))
        {
            // IsPendingLoad is set only when the JSON gives an object.
            pending = JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));
            IsPendingLoad = pending != null;
            GameLogger.Level($"[SaveSystem] Найдено сохранение: чекпоинт {pending?.checkpointId}");
        }
    }

    private IEnumerator Start()
    {
        // Ждём кадр: все Start сцены (PlayerBody, ModuleRejection) уже отработали
        yield return null;
        if (IsPendingLoad) ApplyLoadedState();
    }

    public void SaveCheckpoint(string checkpointId)
    {
        // Run, species, inherited modules, lives and familiarity come from shared state, not from
        // the scene.
        GameState state = G.gameState;
        SaveData data = new SaveData
        {
            runCount = state.RunCount,
            selectedSpecies = state.SelectedSpecies,
            inheritedArmName = state.InheritedArm != null ? state.InheritedArm.moduleName : null,
            inheritedLegName = state.InheritedLeg != null ? state.InheritedLeg.moduleName : null,
            familiarityJson = MetaProgressionManager.Instance != null ? JsonUtility.ToJson(MetaProgressionManager.Instance.Data) : null,
            lives = state.Lives,
            checkpointId = checkpointId,
            completedWaveControllerIds = FindObjectsByType<EnemyWaveController>(FindObjectsSortMode.None)
                .Where(w => w.IsCompleted).Select(w => w.WaveControllerId).ToArray()
        };

        // With no PlayerBody these fields stay at their defaults: null names and zeros.
        PlayerBody body = FindFirstObjectByType<PlayerBody>();
        if (body != null)
        {
            data.equippedArmName = body.equippedArm != null ? body.equippedArm.moduleName : null;
            data.equippedLegName = body.equippedLeg != null ? body.equippedLeg.moduleName : null;
            data.playerPositionX = body.transform.position.x;
            data.playerPositionY = body.transform.position.y;

            Health health = body.GetComponent<Health>();
            if (health != null)
            {
                data.currentHealth = health.CurrentHealth;
                data.maxHealth = health.MaxHealth;
            }
            ModuleInventory inventory = body.GetComponent<ModuleInventory>();
            if (inventory != null)
                data.inventoryModuleNames = inventory.Modules.Where(m => m != null).Select(m => m.moduleName).ToArray();
            ModuleRejection rejection = body.GetComponent<ModuleRejection>();
            if (rejection != null)
            {
                data.armRejection = rejection.ArmRejection;
                data.legRejection = rejection.LegRejection;
            }
        }

        // Creating the folder does nothing if it already exists.
        Directory.CreateDirectory(Application.persistentDataPath);
        // The whole file is overwritten each time: there is one save.
        File.WriteAllText(SavePath, JsonUtility.ToJson(data));
        GameLogger.Level($"[SaveSystem] Сохранено: чекпоинт {checkpointId}, HP {data.currentHealth}, жизней {data.lives}");
    }

    private void ApplyLoadedState()
    {
        SaveData data = pending;
        // Shared run state is restored before the body, and names not found come back as null.
        G.gameState.RestoreState(data.runCount, data.selectedSpecies, FindModule(data.inheritedArmName), FindModule(data.inheritedLegName));
        G.gameState.SetLives(data.lives);
        if (MetaProgressionManager.Instance != null && !string.IsNullOrEmpty(data.familiarityJson))
            MetaProgressionManager.Instance.Data = JsonUtility.FromJson<FamiliarityData>(data.familiarityJson);

        PlayerBody body = FindFirstObjectByType<PlayerBody>();
        if (body != null)
        {
            // The saved species replaces the body's only when one was saved; the sprite then
            // follows the body's species either way.
            if (!string.IsNullOrEmpty(data.selectedSpecies)) body.playerSpecies = data.selectedSpecies;
            body.GetComponentInChildren<PlayerVisual>()?.ApplyBodySprite(body.playerSpecies);
            // The arm is equipped before the leg.
            body.EquipModule(FindModule(data.equippedArmName));
            body.EquipModule(FindModule(data.equippedLegName));

            ModuleInventory inventory = body.GetComponent<ModuleInventory>();
            // Each saved name is added in saved order; a name not found is passed as null.
            if (inventory != null && data.inventoryModuleNames != null)
                foreach (string moduleName in data.inventoryModuleNames)
                    inventory.AddModule(FindModule(moduleName));

            ModuleRejection rejection = body.GetComponent<ModuleRejection>();
            if (rejection != null)
            {
                rejection.SetRejection(ModuleSlot.Arm, data.armRejection);
                rejection.SetRejection(ModuleSlot.Leg, data.legRejection);
            }

            Health health = body.GetComponent<Health>();
            if (health != null) health.SetHealth(data.currentHealth);

            Vector3 pos = body.transform.position;
            // x and y come from the save; z stays as the scene set it.
            body.transform.position = new Vector3(data.playerPositionX, data.playerPositionY, pos.z);
        }

        // Waves are matched by id, for example "zone1".
        if (data.completedWaveControllerIds != null)
            foreach (EnemyWaveController wave in FindObjectsByType<EnemyWaveController>(FindObjectsSortMode.None))
                if (data.completedWaveControllerIds.Contains(wave.WaveControllerId))
                    wave.MarkAsCompleted();

        // Cleared so the save is not applied again.
        IsPendingLoad = false;
        GameLogger.Level($"[SaveSystem] Продолжение с чекпоинта {data.checkpointId}");
    }

    private ModuleData FindModule(string moduleName)
    {
        if (string.IsNullOrEmpty(moduleName)) return null;
        // List.Find returns the first match in list order, or null when none matches.
        return allModules.Find(m => m != null && m.moduleName == moduleName);
    }
}
