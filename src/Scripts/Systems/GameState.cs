using System.Collections.Generic;

// ─────────────────────────────────────────────────────────────────────────────
// (Game state object)
// ─────────────────────────────────────────────────────────────────────────────
public class GameState
{
    // Данные
    public int Lives { get; private set; } = 2;
    public string SelectedSpecies { get; private set; } = "";

    // Состояние для инвентаря (запоминаем между уровнями)
    public int RunCount { get; private set; }
    public ModuleData InheritedArm { get; private set; }
    public ModuleData InheritedLeg { get; private set; }
    public ModuleData EndRunEquippedArm { get; private set; }
    public ModuleData EndRunEquippedLeg { get; private set; }
    public List<ModuleData> EndRunInventorySnapshot { get; private set; } = new List<ModuleData>();

    public bool IsGameOver => Lives <= 0;

    // События для компонентов, живущих долго
    public event System.Action<int> OnLivesChanged;
    public event System.Action OnGameOver;

    // Методы (логика состояния)
    public void LoseLife()
    {
        if (IsGameOver) return;

        Lives--;
        GameLogger.HealthLog($"[GameState] Жизней осталось: {Lives}");
        
        OnLivesChanged?.Invoke(Lives);
        
        if (Lives <= 0)
        {
            OnGameOver?.Invoke();
        }
    }

    public void Reset()
    {
        Lives = 2;
        OnLivesChanged?.Invoke(Lives);
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Run / inheritance API
    // ─────────────────────────────────────────────────────────────────────────
    /// <summary>
    /// Начать новый ран (вызывается из StartScreen при выборе вида).
    /// </summary>
    public void StartNewRun(string species)
    {
        SelectedSpecies = species;
        RunCount++;
        Reset(); // Вызывает OnLivesChanged, восстанавливает жизни
        GameLogger.Module($"[GameState] StartNewRun: species={species}, runCount={RunCount}");
    }

    /// <summary>
    /// Унаследованные модули из прошлого лвла.
    /// Первый лвл: оба null → ничего не вешаем.
    /// </summary>
    public void SetInheritedModules(ModuleData arm, ModuleData leg)
    {
        InheritedArm = arm;
        InheritedLeg = leg;
        GameLogger.Module($"[GameState] Inherited: arm={arm?.moduleName}, leg={leg?.moduleName}");
    }

    /// <summary>
    /// Для LevelManager — восстановить состояние при запуске сцены
    /// </summary>
    public void RestoreState(int runCount, string species, 
        ModuleData arm, ModuleData leg)
    {
        RunCount = runCount;
        SelectedSpecies = species;
        InheritedArm = arm;
        InheritedLeg = leg;
        GameLogger.Module($"[GameState] Restored: run={runCount}, species={species}");
    }

    // Метод для установки жизней при восстановлении
    public void SetLives(int lives) 
    { 
        Lives = lives; 
        OnLivesChanged?.Invoke(Lives); 
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Сохранение / восстановление инвентаря для end-screen
    // ─────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Сохранить снапшот инвентаря в момент game over.
    /// all - все модули в рюкзаке, equippedArm/Leg - что было надето.
    /// Переживает смену сцены GameOver → WIN.
    /// </summary>
    public void SetEndRunSnapshot(List<ModuleData> all, ModuleData equippedArm, ModuleData equippedLeg)
    {
        EndRunInventorySnapshot = all ?? new List<ModuleData>();
        EndRunEquippedArm = equippedArm;
        EndRunEquippedLeg = equippedLeg;
        GameLogger.Module($"[GameState] EndRunSnapshot: {EndRunInventorySnapshot.Count} modules, " +
                         $"equipped arm={equippedArm?.moduleName}, leg={equippedLeg?.moduleName}");
    }
}
