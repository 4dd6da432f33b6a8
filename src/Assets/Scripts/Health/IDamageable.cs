using UnityEngine;

/// <summary>
/// Всё, что может получать урон (игрок, враги).
/// </summary>
public interface IDamageable
{
    bool IsAlive { get; }
    void TakeDamage(float damage, Vector3 knockbackDir, DamageType type, float knockbackMulty = 1f);
}

/// <summary>Источник урона: от него зависит реакция (оглушение, нокдаун).</summary>
public enum DamageType { ARM, LEG, OCTOPUS, ENEMY, MODULE }
