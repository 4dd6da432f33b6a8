/*
 * Spawns a module pickup when the attached Health raises OnDeath. When both an arm and a leg
 * module have a pickup prefab, a coin flip picks one, and only that module's chance is rolled.
 * Each effective drop rate is therefore half of its configured chance: with an arm chance of 0.25,
 * the arm drops 0.5 × 0.25 = 0.125 of the time.
 */
using UnityEngine;

/// <summary>
/// Компонент дропа модулей у врага.
/// Навешивается на префаб врага. При смерти с шансом дропает модуль.
/// Если у врага два актива (arm + leg) — выбирает один случайно.
/// </summary>
[RequireComponent(typeof(Health))]
public class EnemyDrop : MonoBehaviour
{
    [SerializeField] ModuleData armModule;
    [SerializeField] ModuleData legModule;
    [SerializeField, Range(0f, 1f)] float armDropChance = 0.25f;
    [SerializeField, Range(0f, 1f)] float legDropChance = 0.25f;
    [SerializeField] Vector3 dropOffset = new Vector3(0f, 0.5f, 0f);
    private Health health;
    private void Awake()
    {
        health = GetComponent<Health>();
    }
    private void Start()
    {
        // Subscribing in Start relies on Awake having already cached health.
        health.OnDeath += Drop;
    }
    private void OnDestroy()
    {
        // Removing a handler that was never added does nothing in C#, so this runs without effect
        // if Start never ran.
        health.OnDeath -= Drop;
    }
    private void Drop()
    {
        bool hasArm = armModule != null && armModule.pickupPrefab != null;
        bool hasLeg = legModule != null && legModule.pickupPrefab != null;
        if (!hasArm && !hasLeg) return;

        if (hasArm && hasLeg)
        {
            // Сначала 50/50 — какой модуль потенциально дропается
            if (Random.value < 0.5f)
                TryDrop(armModule, armDropChance);
            else
                TryDrop(legModule, legDropChance);
        }
        else if (hasArm)
            TryDrop(armModule, armDropChance);
        else
            TryDrop(legModule, legDropChance);
    }
    private void TryDrop(ModuleData module, float chance)
    {
        if (module == null || module.pickupPrefab == null) return;
        // Random.value lies in [0, 1], so a chance of 1 never returns here and the drop is
        // guaranteed.
        if (Random.value > chance) return;

        Vector3 pos = transform.position + dropOffset;
        var go = Instantiate(module.pickupPrefab, pos, Quaternion.identity);

        // A prefab without ModulePickup is still spawned, but it carries no module data.
        if (go.TryGetComponent(out ModulePickup pickup))
            pickup.SetModuleData(module);

        GameLogger.Enemy($"Dropped [{module.moduleName}] at {pos}");
    }
}
