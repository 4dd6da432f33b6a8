/*
 * Tracks hit points for one object and reacts to damage. TakeDamage lowers health, raises
 * OnHealthChanged and OnDamaged, plays a punch sound and pushes the Rigidbody. When health reaches
 * zero it shakes the camera, heals the player and raises OnDeath. Objects on the Enemy layer also
 * shake the camera on hits that do not kill. Heal, SetHealth and RestoreToFull change health
 * directly, and only TakeDamage raises OnDeath.
 */
using UnityEngine;

public class Health : MonoBehaviour, IDamageable
{
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float knockbackForce = 1f;
    [SerializeField] private float knockdownForce = 2f;
    private float knockback = 1f;

    private float currentHealth;
    private Rigidbody rb;

    private static int _enemyLayer = -1;
    private static int EnemyLayerIndex
    {
        get
        {
            // NameToLayer returns -1 when no layer has that name, so in that case the lookup
            // repeats on every access.
            if (_enemyLayer < 0)
                _enemyLayer = LayerMask.NameToLayer("Enemy");
            return _enemyLayer;
        }
    }

    public float CurrentHealth => currentHealth;
    public float MaxHealth => maxHealth;
    public bool IsAlive => currentHealth > 0;

    public event System.Action<float, float> OnHealthChanged;
    public event System.Action OnDeath;
    public event System.Action<DamageType> OnDamaged;

    private void Awake()
    {
        currentHealth = maxHealth;
        rb = GetComponent<Rigidbody>();
    }

    public void TakeDamage(float damage, Vector3 knockbackDir, DamageType type, float knockbackMulty = 1f)
    {
        // Once health is zero, further hits are ignored, which stops OnDeath from firing again for
        // the same death.
        if (!IsAlive) return;

        currentHealth = Mathf.Max(0, currentHealth - damage);
        GameLogger.HealthLog($"{gameObject.name}: -{damage} HP ({currentHealth}/{maxHealth}), source: {type}, dir:{knockbackDir.x}");
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        OnDamaged?.Invoke(type);
        AudioManager.Play(SoundType.PUNCH);

        if (rb != null && knockbackDir != Vector3.zero)
        {
            float force;
            // Leg hits use knockdownForce and ignore knockbackMulty. Other types scale
            // knockbackForce by it, so with the defaults a multiplier of 3 gives a force of 3.
            if (type == DamageType.LEG)
            {
                force = knockback * knockdownForce;
            }
            else
            {
                force = knockback * knockbackForce * knockbackMulty;
            }
            
            if (!rb.isKinematic)
            {
                Vector3 vel = rb.linearVelocity;
                // Horizontal velocity is replaced, not added to. Vertical speed is clamped to
                // −5..0.5, so a body rising at 4 drops to 0.5 when it is hit.
                vel.x = knockbackDir.x * force;
                vel.z = knockbackDir.z * force;
                vel.y = Mathf.Clamp(vel.y, -5f, 0.5f);
                rb.linearVelocity = vel;
            }
            GameLogger.Combat($"{gameObject.name}: Был оттолкнут на {knockbackDir * force}");
        }

        if (!IsAlive)
        {
            GameLogger.HealthLog($"{gameObject.name} DIED");
            if (gameObject.layer == EnemyLayerIndex && SideScrollCamera.Instance != null)
            {
                SideScrollCamera.Instance.ShakeKill();
            }
            // The kill heal runs before OnDeath is raised.
            if (gameObject.layer == EnemyLayerIndex)
            {
                HealPlayerOnEnemyKill();
            }
            OnDeath?.Invoke();
        }
        else if (gameObject.layer == EnemyLayerIndex && SideScrollCamera.Instance != null)
        {
            SideScrollCamera.Instance.Shake();
        }
    }

    /// <summary>
    /// Dead objects cannot be healed, and the result is capped at maxHealth.
    /// </summary>
    public void Heal(float amount)
    {
        if (!IsAlive) return;
        currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    /// <summary>Set health directly (clamped 0..Max). Does NOT fire OnDeath.</summary>
    public void SetHealth(float hp)
    {
        // A zero here makes IsAlive false, after which Heal and TakeDamage return at once;
        // RestoreToFull has no alive check and can bring the object back.
        currentHealth = Mathf.Clamp(hp, 0f, maxHealth);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    /// <summary>Restore to full HP.</summary>
    public void RestoreToFull()
    {
        currentHealth = maxHealth;
        GameLogger.HealthLog($"{gameObject.name}: HP restored to full ({maxHealth})");
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    private static void HealPlayerOnEnemyKill()
    {
        PlayerBody player = FindFirstObjectByType<PlayerBody>();
        if (player == null) return;

        var pHealth = player.GetComponent<Health>();
        if (pHealth == null || !pHealth.IsAlive) return;

        // Two percent of the player's maximum, for example 2 HP for a maximum of 100.
        float healAmount = pHealth.MaxHealth * 0.02f;
        pHealth.Heal(healAmount);
        GameLogger.HealthLog($"[Health] Kill heal: +{healAmount:F1} HP (2% от макс.)");
    }
}
