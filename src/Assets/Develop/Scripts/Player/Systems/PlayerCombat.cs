/*
 * Handles the player's melee input and damage. Each Attack press is gated by the equipped arm's
 * cooldown, advances a combo counter, checks arm rejection and then either delegates to an arm
 * behaviour prefab or applies built-in sphere damage. PlayerBody's arm and leg change events swap
 * those behaviour children, which receive this component through Initialize. The behaviours call
 * back into AttackOrigin, AttackRadius and DealDamageInSphere.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerBody))]
public class PlayerCombat : MonoBehaviour
{
  [Header("Attack Point")]
  [SerializeField] private Transform attackPoint;
  /// <summary>
  /// OverlapSphere only finds colliders on these layers, so a value of 0 makes every attack miss;
  /// Start logs a warning for that.
  /// </summary>
  [SerializeField] private LayerMask enemyLayer;

  [Header("Fallback (без модуля руки)")]
  [SerializeField] private float baseAttackDamage = 10f;
  [SerializeField] private float baseAttackRange = 1.5f;
  /// <summary>
  /// Used only when no arm is equipped; otherwise the arm's attackCooldown applies.
  /// </summary>
  [SerializeField] private float baseAttackCooldown = 0.5f;

  [Header("Attack Lock")]
  [Tooltip("Время, в течение которого игрок не может двигаться после старта атаки (сек)")]
  [SerializeField] private float attackLockTime = 0.25f;

  [Header("Combo")]
  [SerializeField] private float comboWindow = 0.8f;
  /// <summary>
  /// Must be at least 1, because OnAttackInput takes comboStep modulo this value.
  /// </summary>
  [SerializeField] private int maxCombo = 3;
  [SerializeField] private float attackRadius = 1f;

  [Header("Leg Attack (Dodge)")]
  [SerializeField] private float legAttackRadius = 2f;

  private InputSystem_Actions inputActions;
  private PlayerBody playerBody;
  private PlayerVisual playerVisual;
  private ModuleRejection rejection;

  private PlayerAttackBehaviour armBehaviour;
  private PlayerAttackBehaviour legBehaviour;

  private Rigidbody rb;

  private float lastAttackTime;
  /// <summary>
  /// 0 until the first attack; after each attack it holds a value from 1 to maxCombo.
  /// </summary>
  private int comboStep;

  /// <summary>
  /// Without an attackPoint, the origin is half of baseAttackRange ahead, e.g. 0.75 units in front
  /// for the default 1.5.
  /// </summary>
  public Vector3 AttackOrigin => attackPoint != null ? attackPoint.position : transform.position + transform.forward * baseAttackRange * 0.5f;
  public float AttackRadius => attackRadius;
  public int ComboStep => comboStep;

  public event Action<int> OnAttack;

  private void Awake()
  {
    // Created in Awake because OnEnable, which runs after it, enables these actions.
    inputActions = new InputSystem_Actions();
    playerBody = GetComponent<PlayerBody>();
    playerVisual = GetComponent<PlayerVisual>();
    rejection = GetComponent<ModuleRejection>();
    rb = GetComponent<Rigidbody>();

    playerBody.OnArmChanged += HandleArmChanged;
    playerBody.OnLegChanged += HandleLegChanged;
  }

  private void Start()
  {
    if (attackPoint == null)
      GameLogger.Combat("[PlayerCombat] WARN: AttackPoint не назначен — атака считается от центра игрока");
    if (enemyLayer.value == 0)
      GameLogger.Combat("[PlayerCombat] WARN: Enemy Layer = 0 (Nothing)! Атаки не будут попадать по врагам. Назначь Enemy Layer в Inspector.");
    if (playerBody == null)
      GameLogger.Combat("[PlayerCombat] WARN: PlayerBody не найден — модульная система не работает");
    if (rejection == null)
      GameLogger.Combat("[PlayerCombat] WARN: ModuleRejection не найден — отторжение не учитывается");
    GameLogger.Combat($"[PlayerCombat] Init OK | attackRadius={attackRadius} legAttackRadius={legAttackRadius} enemyLayer={enemyLayer.value}");
  }

  private void OnEnable()
  {
    inputActions.Player.Enable();
    inputActions.Player.Attack.performed += OnAttackInput;
  }

  private void OnDisable()
  {
    inputActions.Player.Attack.performed -= OnAttackInput;
    inputActions.Player.Disable();
  }

  private void HandleArmChanged(ModuleData module)
  {
    // With a null module or one without a prefab, the old child is destroyed and none replaces it.
    // Once Unity finishes the destroy, the stale reference compares equal to null, so attacks take
    // the fallback path.
    if (armBehaviour != null) Destroy(armBehaviour.gameObject);

    if (module != null && module.attackBehaviourPrefab != null)
    {
      // Parented to the player; Initialize must run before any Execute call because behaviours
      // read Combat and Body.
      armBehaviour = Instantiate(module.attackBehaviourPrefab, transform);
      armBehaviour.Initialize(this, playerBody, GetComponent<Rigidbody>());
    }
  }

  private void HandleLegChanged(ModuleData module)
  {
    if (legBehaviour != null) Destroy(legBehaviour.gameObject);

    if (module != null && module.attackBehaviourPrefab != null)
    {
      legBehaviour = Instantiate(module.attackBehaviourPrefab, transform);
      legBehaviour.Initialize(this, playerBody, GetComponent<Rigidbody>());
    }
  }

  private void OnAttackInput(InputAction.CallbackContext ctx)
  {
    float now = Time.time;
    float cooldown = playerBody.equippedArm != null ? playerBody.equippedArm.attackCooldown : baseAttackCooldown;

    if (now - lastAttackTime < cooldown) return;
    if (now - lastAttackTime > comboWindow) comboStep = 0;

    // With maxCombo 3 the step cycles 0→1, 1→2, 2→3, 3→1.
    comboStep = (comboStep % maxCombo) + 1;
    lastAttackTime = now;

    // Rejection counts only at 100 or more; without a ModuleRejection component it is never
    // applied.
    bool armRejected = rejection != null && rejection.ArmRejection >= 100f;
    PerformArmAttack(armRejected);
  }

  private void PerformArmAttack(bool armRejected)
  {
    playerVisual?.TriggerArmAttack();
    OnAttack?.Invoke(comboStep);

    // Movement is blocked for attackLockTime after each accepted press.
    if (PlayerController.Instance != null)
      PlayerController.Instance.BeginAttack(attackLockTime);

    if (armBehaviour != null)
    {
      armBehaviour.ExecuteAttack(comboStep, armRejected);
      return;
    }

    // fallback: логика без модуля
    float damage = playerBody.equippedArm != null ? playerBody.equippedArm.attackDamage : baseAttackDamage;
    float range = playerBody.equippedArm != null ? playerBody.equippedArm.attackRange : baseAttackRange;
    if (armRejected) damage *= 0.1f;
    // Each combo step adds 25%. Base 10 at step 3 gives 10 × 1.5 = 15; if rejected, 1 × 1.5 = 1.5.
    float finalDamage = damage * (1f + (comboStep - 1) * 0.25f);
    // The arm's range only moves the origin when attackPoint is missing; the sphere radius is
    // always attackRadius.
    Vector3 origin = attackPoint != null ? attackPoint.position : transform.position + transform.forward * range * 0.5f;
    GameLogger.Combat($"Arm attack combo={comboStep} dmg={finalDamage:F1} rejected={armRejected}");

    DealDamageInSphere(origin, attackRadius, finalDamage, DamageType.ARM, 1f);
  }

  public void PerformLegDodge(Vector3 dir)
  {
    ModuleData leg = playerBody.equippedLeg;
    // A dodge needs an equipped leg even when a leg behaviour exists.
    if (leg == null) return;

    bool legRejected = rejection != null && rejection.LegRejection >= 100f;

    if (legBehaviour != null)
    {
      legBehaviour.ExecuteDodge(dir, legRejected);
      return;
    }

    // fallback: логика без модуля
    float damage = legRejected ? leg.attackDamage * 0.1f : leg.attackDamage;
    // A non-positive module range falls back to legAttackRadius.
    float range = leg.attackRange > 0f ? leg.attackRange : legAttackRadius;
    DealDamageInSphere(transform.position, range, damage, DamageType.LEG, 1f);
    // The impulse scales with dir's length, so an unnormalized dir pushes harder.
    float force = legRejected ? 5f : 20f;
    rb.AddForce(dir * force, ForceMode.Impulse);
  }

  public void DealDamageInSphere(Vector3 origin, float radius, float damage, DamageType type, float knockbackMulty = 1f)
  {
    Collider[] hits = Physics.OverlapSphere(origin, radius, enemyLayer);
    if (hits.Length == 0)
    {
      GameLogger.Combat($"MISS — нет врагов в радиусе {radius:F1} от {origin} (enemyLayer={enemyLayer.value})");
      return;
    }
    foreach (Collider col in hits)
    {
      if (col.TryGetComponent(out IDamageable target) && target.IsAlive)
      {
        // Knockback points away from the player's centre, not from origin, flattened to the ground
        // plane. A target at the player's exact position gets a zero vector.
        Vector3 knockDir = col.transform.position - transform.position;
        knockDir.y = 0f;
        knockDir = knockDir.normalized;
        target.TakeDamage(damage, knockDir, type, knockbackMulty);
        GameLogger.Combat($"HIT {col.name} -{damage:F1} HP");
        Debug.Log($"[PlayerCombat] DealDamageInSphere hit {col.name} hitTarget:{col.transform.position} for {damage:F1} damage from {origin} (type={type}, knockbackMulty={knockbackMulty}, radius={radius})");
      }
    }
  }

  private void OnDrawGizmosSelected()
  {
    // This matches AttackOrigin. The orange sphere shows the default leg radius, not the equipped
    // leg's attackRange.
    Vector3 origin = attackPoint != null ? attackPoint.position : transform.position + transform.forward * baseAttackRange * 0.5f;
    Gizmos.color = Color.red;
    Gizmos.DrawWireSphere(origin, attackRadius);

    Gizmos.color = new Color(1, 0.5f, 0, 0.5f);
    Gizmos.DrawWireSphere(transform.position, legAttackRadius);
  }
}
