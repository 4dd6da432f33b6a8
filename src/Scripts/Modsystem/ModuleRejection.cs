/*
 * Keeps a rejection level from 0 to 100 for the equipped arm and the equipped leg, and raises it
 * every frame at baseRejectionSpeed × (1 − compatibility). Listeners get each change as (value,
 * 100). When a slot first reaches 100, PlayerBody.TriggerRejection is called once. While a slot
 * stays at 100 with a module equipped, a timed tick takes a share of MaxHealth as MODULE damage. A
 * slot drops back to zero when PlayerBody reports a module change or the slot is found empty. A
 * status line is logged every 5 seconds while any module is equipped.
 */
using UnityEngine;

/// <summary>
/// Логика уровня отторжения: копит rejection пока модуль экипирован.
/// При 100% — отторжение модуля и урон игроку каждый тик.
/// 
/// Setup:
/// 1. Компонент на Player
/// 2. Зависит от PlayerBody + Health
/// </summary>
[RequireComponent(typeof(PlayerBody), typeof(Health))]
public class ModuleRejection : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Урон от отторжения: доля от MaxHealth за тик")]
    [SerializeField] private float rejectionDamagePercent = 0.05f; // 5% от MaxHealth за тик
    /// <summary>
    /// Seconds between damage ticks, measured against Time.time.
    /// </summary>
    [SerializeField] private float damageTickInterval = 1f;

    private PlayerBody playerBody;
    private Health health;

    /// <summary>
    /// Both levels stay within 0..100, because GrowRejection caps them with Min and SetRejection
    /// clamps them.
    /// </summary>
    private float armRejection;
    private float legRejection;

    /// <summary>
    /// Both start at 0, so the first damage tick comes once Time.time reaches damageTickInterval,
    /// and the first status log comes at 5 seconds.
    /// </summary>
    private float lastDamageTick;
    private float lastStatusLog;

    public float ArmRejection => armRejection;
    public float LegRejection => legRejection;

    // События для UI
    public event System.Action<float, float> OnArmRejectionChanged;
    public event System.Action<float, float> OnLegRejectionChanged;

    void Awake()
    {
        playerBody = GetComponent<PlayerBody>();
        health = GetComponent<Health>();
    }

    /// <summary>
    /// These subscriptions use the playerBody cached in Awake. Any arm or leg change zeroes that
    /// slot and fires its event.
    /// </summary>
    void Start()
    {
        // Сброс при смене модуля
        playerBody.OnArmChanged += (_) => ResetRejection(ModuleSlot.Arm);
        playerBody.OnLegChanged += (_) => ResetRejection(ModuleSlot.Leg);

        GameLogger.Rejection($"[ModuleRejection] Init | species={playerBody.playerSpecies} baseSpeed={playerBody.baseRejectionSpeed}");
    }

    void Update()
    {
        // Растим rejection для экипированных модулей
        GrowRejection(playerBody.equippedArm, ModuleSlot.Arm);
        GrowRejection(playerBody.equippedLeg, ModuleSlot.Leg);

        // Тик урона
        if (Time.time - lastDamageTick >= damageTickInterval)
        {
            lastDamageTick = Time.time;
            ApplyRejectionDamage();
        }

        // Статус-лог раз в 5 сек
        if (Time.time - lastStatusLog >= 5f)
        {
            lastStatusLog = Time.time;
            LogStatus();
        }
    }

    void LogStatus()
    {
        bool hasArm = playerBody.equippedArm != null;
        bool hasLeg = playerBody.equippedLeg != null;

        if (!hasArm && !hasLeg) return; // нет модулей — не спамим

        string armStr = hasArm
            ? $"{playerBody.equippedArm.moduleName} {armRejection:F0}% (compat={playerBody.GetCompatibility(playerBody.equippedArm):F2})"
            : "пусто";
        string legStr = hasLeg
            ? $"{playerBody.equippedLeg.moduleName} {legRejection:F0}% (compat={playerBody.GetCompatibility(playerBody.equippedLeg):F2})"
            : "пусто";
        GameLogger.Rejection($"[STATUS] ARM: {armStr} | LEG: {legStr}");
    }

    /// <summary>
    /// Example: with baseRejectionSpeed 10 and compatibility 0.75 the level rises 2.5 per second,
    /// so it goes from 0 to 100 in 40 s. A compatibility of 1 or higher makes growSpeed zero or
    /// negative, so the level never grows.
    /// </summary>
    private void GrowRejection(ModuleData module, ModuleSlot slot)
    {
        // The ref lets the code below write straight into armRejection or legRejection.
        ref float rejection = ref GetRejectionRef(slot);

        if (module == null)
        {
            // Zeroing and firing only when the value was above 0 sends one reset event instead of
            // one every frame.
            if (rejection > 0f)
            {
                rejection = 0f;
                FireEvent(slot, 0f); // визуал обнулит
            }
            return;
        }

        float compat = playerBody.GetCompatibility(module);
        float growSpeed = playerBody.baseRejectionSpeed * (1f - compat);

        if (growSpeed <= 0f) return;

        float old = rejection;
        rejection = Mathf.Min(100f, rejection + growSpeed * Time.deltaTime);

        // Once the level is capped at 100, this still fires every frame, as long as growSpeed is
        // positive.
        FireEvent(slot, rejection);

        // Триггер отторжения при 100%
        if (rejection >= 100f && old < 100f)
        {
            GameLogger.Rejection($"{slot} rejection 100%! Module: {module.moduleName}");
            playerBody.TriggerRejection(slot);
        }
    }

    private void ApplyRejectionDamage()
    {
        if (health == null || !health.IsAlive) return;

        // Урон от каждого модуля на 100% отдельно (максимум 2 за тик)
        float damage = 0f;
        // A slot counts only if its module is still equipped and its level has reached 100.
        if (playerBody.equippedArm != null && armRejection >= 100f)
            damage += health.MaxHealth * rejectionDamagePercent;
        if (playerBody.equippedLeg != null && legRejection >= 100f)
            damage += health.MaxHealth * rejectionDamagePercent;

        if (damage > 0f)
        {
            GameLogger.Rejection($"Rejection damage: -{damage:F1} HP");
            health.TakeDamage(damage, Vector3.zero, DamageType.MODULE, 1f);
        }
    }

    // ─── Публичные методы для сброса/тестов ───

    public void SetRejection(ModuleSlot slot, float value)
    {
        // Example: 150 becomes 100 and −5 becomes 0. Setting 100 here does not call
        // TriggerRejection, but the damage tick still applies.
        value = Mathf.Clamp(value, 0f, 100f);
        GetRejectionRef(slot) = value;
        FireEvent(slot, value); // визуал обнулит если 0
    }

    private void ResetRejection(ModuleSlot slot)
    {
        SetRejection(slot, 0f);
    }

    private ref float GetRejectionRef(ModuleSlot slot)
    {
        // Any slot other than Arm maps to the leg value.
        return ref slot == ModuleSlot.Arm ? ref armRejection : ref legRejection;
    }

    private void FireEvent(ModuleSlot slot, float value)
    {
        // As in GetRejectionRef, any slot other than Arm goes to the leg event.
        if (slot == ModuleSlot.Arm)
            OnArmRejectionChanged?.Invoke(value, 100f);
        else
            OnLegRejectionChanged?.Invoke(value, 100f);
    }
}
