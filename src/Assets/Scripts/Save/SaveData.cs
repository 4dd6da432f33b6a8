using System;

/// <summary>
/// Контейнер данных для сохранения прогресса между запусками.
/// Используется SaveSystem через JsonUtility.
///
/// Правила:
/// - Все поля public (JsonUtility требует public поля)
/// - Тип рантайма: string для enum (JsonUtility не умеет сериализовать enum)
/// </summary>
[Serializable]
public class SaveData
{
    // ---- Цикл и выбор питомца ----

    /// <summary>Количество завершённых забегов (прогресс цикла).</summary>
    public int runCount = 0;

    /// <summary>Выбранный питомец текущего забега (PetSpecies как string — JsonUtility не умеет enum).</summary>
    public string selectedSpecies;

    /// <summary>Имена модулей, перенесённых из прошлого забега.</summary>
    public string inheritedArmName;
    public string inheritedLegName;

    /// <summary>Данные знакомства в виде JSON-строки.</summary>
    public string familiarityJson;

    // ---- Состояние забега ----

    /// <summary>Оставшиеся жизни в текущем цикле.</summary>
    public int lives = 0;

    /// <summary>Текущее HP игрока.</summary>
    public float currentHealth = 0;

    /// <summary>Максимальное HP.</summary>
    public float maxHealth;

    /// <summary>Установленная рука (имя ModuleData).</summary>
    public string equippedArmName;

    /// <summary>Установленная нога (имя ModuleData).</summary>
    public string equippedLegName;

    /// <summary>Инвентарь игрока (массив имён ModuleData).</summary>
    public string[] inventoryModuleNames;

    /// <summary>Текущий уровень отвержения рук.</summary>
    public float armRejection = 0f;

    /// <summary>Текущий уровень отвержения ног.</summary>
    public float legRejection = 0f;

    /// <summary>ID текущего checkpoint.</summary>
    public string checkpointId;

    /// <summary>Позиция игрока в мире (X, Y).</summary>
    public float playerPositionX = 0f;
    public float playerPositionY = 0f;

    /// <summary>ID WaveController-ов, которые уже завершились в этом забеге.</summary>
    public string[] completedWaveControllerIds;
}
