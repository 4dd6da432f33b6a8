using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Контроллер волн врагов на уровне.
/// Активирует спавн при входе игрока в триггер, меняет настройки камеры,
/// ограничивает движение игрока границами зоны до конца всех волн.
/// </summary>
public class EnemyWaveController : MonoBehaviour
{
    [Header("Wave Config")]
    [SerializeField] WaveConfig waveConfig;
    
    [Header("References")]
    [SerializeField] EnemySpawner spawner;
    
    [Header("Triggers")]
    [SerializeField] Transform triggerPoint;    // Точка-триггер (например, x = 4.5)
    [SerializeField] float triggerRadius = 1f;  // Радиус отображения триггера в редакторе
    [SerializeField] float triggerXTolerance = .5f;
    [SerializeField] Transform player;          // Ссылка на игрока
    
    [Header("Time")]
    [SerializeField] float waveDelay = 2f;
    
    [Header("Save")]
    [SerializeField, Tooltip("Уникальный ID для системы сохранения")]
    private string waveControllerId;
    public string WaveControllerId => waveControllerId;
    [Header("Zone Borders")]
    [SerializeField] Transform leftBorderPoint;
    [SerializeField] Transform rightBorderPoint;

    // ── События для уровня ──
    public Action OnWaveTriggered;        // Игрок вошёл в зону
    public Action OnAllWavesCompleted;    // Все волны пройдены

    // ── Состояние ──
    private int _currentWaveIndex = -1;
    private bool _zoneActive; // Игрок в зоне, волны идут
    public bool IsCompleted => _wavesCompleted;
    private bool _wavesCompleted; // Все волны пройдены
    
    // Список всех контроллеров для проверки пересечения пути
    private static readonly List<EnemyWaveController> _allControllers = new List<EnemyWaveController>();

    private void Awake()
    {
        // Every instance is registered so NotifyPosition can reach it. OnDestroy removes it.
        _allControllers.Add(this);
        if (spawner == null)
            spawner = GetComponentInChildren<EnemySpawner>();

        // The spawner raises OnWaveCleared for every wave, including empty ones, which then
        // continue after waveDelay.
        if (spawner != null)
            spawner.OnWaveCleared += HandleWaveCleared;
    }

    private void OnDestroy()
    {
        _allControllers.Remove(this);
        if (spawner != null)
            spawner.OnWaveCleared -= HandleWaveCleared;
    }

    private void Update()
    {
        // Once active or completed, a zone never re-triggers.
        if (_zoneActive || _wavesCompleted) return;
        if (player == null) return;

        // Активация только когда игрок попадает в X-окно триггера
        if (Mathf.Abs(player.position.x - triggerPoint.position.x) <= triggerXTolerance)
        {
            ActivateZone();
        }
    }

    /// <summary>
    /// Отправляет всем контроллерам начало и конец пути для fallback-детекции.
    /// </summary>
    public static void NotifyPosition(Vector3 startPos, Vector3 targetPos)
    {
        // This lets a movement that jumps past the X window in one step still start a zone.
        for (int i = 0; i < _allControllers.Count; i++)
            _allControllers[i].TryActivateByPath(startPos, targetPos);
    }

    /// <summary>
    /// Активация зоны, если прямая (startPos → targetPos) пересекает X-полосу триггера.
    /// </summary>
    public void TryActivateByPath(Vector3 startPos, Vector3 targetPos)
    {
        if (_zoneActive || _wavesCompleted) return;
        if (triggerPoint == null) return;

        float tx = triggerPoint.position.x;
        // The small margin keeps a path that ends exactly on the window's edge inside it despite
        // float error. For example, trigger x 4.5 with tolerance 0.5 gives the window 3.9999 to
        // 5.0001, so a move from 3 to 6 activates.
        float minX = tx - triggerXTolerance - 0.0001f;
        float maxX = tx + triggerXTolerance + 0.0001f;

        float segmentMinX = Mathf.Min(startPos.x, targetPos.x);
        float segmentMaxX = Mathf.Max(startPos.x, targetPos.x);

        // Интервалы [segmentMinX, segmentMaxX] и [minX, maxX] пересекаются
        if (segmentMaxX >= minX && segmentMinX <= maxX)
            ActivateZone();
    }

    // ── Активация зоны ──────────────────────────────────────────────
    private void ActivateZone()
    {
        _zoneActive = true;

        // Подсчёт общего числа врагов за зону
        int totalExpected = 0;
        foreach (var wave in waveConfig.waves)
            foreach (var e in wave.enemies)
                totalExpected += e.count;

        GameLogger.Level($"Игрок вошёл в зону [{waveControllerId}], волн: {waveConfig.waves.Length}, врагов всего: {totalExpected}");

        // Включить deadzone
        if (SideScrollCamera.Instance != null)
            SideScrollCamera.Instance.SetDeadZone(true, leftBorderPoint, rightBorderPoint);

        // Установить пределы движения игрока по X
        if (PlayerController.Instance != null && leftBorderPoint != null && rightBorderPoint != null)
        {
            float xMin = Mathf.Min(leftBorderPoint.position.x, rightBorderPoint.position.x);
            float xMax = Mathf.Max(leftBorderPoint.position.x, rightBorderPoint.position.x);
            PlayerController.Instance.SetZoneLimits(xMin, xMax);
        }

        OnWaveTriggered?.Invoke();

        // Запускаем первую волну сразу (без задержки для быстрой реакции)
        StartNextWave();
    }

    // ── Запуск следующей волны ──────────────────────────────────────
    private void StartNextWave()
    {
        _currentWaveIndex++;

        // This branch is reached only when the config has no waves. Otherwise the last wave is
        // finished in HandleWaveCleared.
        if (_currentWaveIndex >= waveConfig.waves.Length)
        {
            _wavesCompleted = true;
            if (SideScrollCamera.Instance != null)
                SideScrollCamera.Instance.SetDeadZone(false);
            if (PlayerController.Instance != null)
                PlayerController.Instance.ClearZoneLimits();
            OnAllWavesCompleted?.Invoke();

            return;
        }
        int wavesLeft = waveConfig.waves.Length - _currentWaveIndex - 1;
        var wave = waveConfig.waves[_currentWaveIndex];
        int enemyTotal = 0;
        foreach (var e in wave.enemies) enemyTotal += e.count;

        GameLogger.Level($"[{waveControllerId}] Волна {_currentWaveIndex + 1}/{waveConfig.waves.Length} началась, врагов: {enemyTotal}, осталось волн: {wavesLeft}");

        spawner.BeginWave(wave, leftBorderPoint, rightBorderPoint);
    }

    // ── Обработка конца волны/зоны ──────────────────────────────────
    private void HandleWaveCleared()
    {
        GameLogger.Level($"[{waveControllerId}] Волна {_currentWaveIndex + 1}/{waveConfig.waves.Length} очищена");

        // The last wave ends the zone here without waiting waveDelay.
        if (_currentWaveIndex >= waveConfig.waves.Length - 1)
        {
            // Последняя волна — зона завершена
            _wavesCompleted = true;
            GameLogger.Level($"[{waveControllerId}] Все волны в зоне завершены!");

            // Выключить deadzone
            if (SideScrollCamera.Instance != null)
                SideScrollCamera.Instance.SetDeadZone(false);

            // Убрать ограничения движения
            if (PlayerController.Instance != null)
                PlayerController.Instance.ClearZoneLimits();

            OnAllWavesCompleted?.Invoke();

            return;
        }

        // nameof keeps the delayed call valid if the method is renamed.
        Invoke(nameof(StartNextWave), waveDelay);
    }

    // ── Для восстановления после сохранения ──────────────────────────
    /// <summary>
    /// Устанавливает контроллер в состояние "пройден" без запуска волн.
    /// Вызывается при загрузке сохранения.
    /// </summary>
    public void MarkAsCompleted()
    {
        _wavesCompleted = true;
        // Both flags are set so that neither Update nor TryActivateByPath can start waves.
        _zoneActive = true;
    }

    private void OnDrawGizmosSelected()
    {
        // Триггер
        if (triggerPoint != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(triggerPoint.position, triggerRadius);
        }

        // Границы
        if (leftBorderPoint != null && rightBorderPoint != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(leftBorderPoint.position, rightBorderPoint.position);
        }
    }
}
