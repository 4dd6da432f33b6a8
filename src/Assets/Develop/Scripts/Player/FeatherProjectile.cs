/*
 * Moves a trigger projectile along the X axis each frame and destroys it once its straight-line
 * distance from the launch point reaches the range. When it enters a collider in the enemy layer
 * mask, it deals ARM damage to any live IDamageable until the pierce limit is used up. Initialize
 * must run after Awake, because it replaces the inspector defaults and resets the start point and
 * hit bookkeeping.
 */
using UnityEngine;

/// <summary>
/// Trigger-снаряд — летит по горизонтали (только X), пробивается через врагов.
/// </summary>
[RequireComponent(typeof(Collider))]
public class FeatherProjectile : MonoBehaviour
{
  [Header("Flight")]
  [SerializeField] private float speed = 12f;

  [Header("Damage")]
  [SerializeField] private float damage = 5f;
  [SerializeField] private LayerMask enemyLayer;

  private Vector3 direction;
  private Vector3 startPos;
  private float maxDistance = 8f;
  private float traveled;
  /// <summary>
  /// Floor for the pierce limit: Initialize can raise it but never lower it.
  /// </summary>
  private int pierceCount = 1;
  private int hitsDone;
  /// <summary>
  /// Instance IDs of colliders already counted, so a collider that enters again neither takes
  /// damage nor uses up pierce a second time.
  /// </summary>
  private System.Collections.Generic.HashSet<int> hitIds = new System.Collections.Generic.HashSet<int>();

  private Rigidbody rb;
  private SpriteRenderer sr;

  void Awake()
  {
    rb = GetComponent<Rigidbody>();
    rb.isKinematic = true;

    Collider col = GetComponent<Collider>();
    if (col != null) col.isTrigger = true;

    sr = GetComponent<SpriteRenderer>();
    startPos = transform.position;
  }

  /// <summary>Вызывается фабрикой сразу после Instantiate.</summary>
  public void Initialize(Vector3 dir, float spd, float range, float dmg, LayerMask enemies, int pierce = -1)
  {
    // Only the X part of dir is kept, so (3, 0, 4) becomes (1, 0, 0), and a zero X gives a zero
    // vector.
    direction = new Vector3(dir.x, 0, 0).normalized;
    speed = spd;
    maxDistance = range;
    damage = dmg;
    enemyLayer = enemies;
    startPos = transform.position;
    // A negative pierce keeps the current limit, pierce 0 still leaves a limit of 1, and pierce 3
    // allows three hits.
    if (pierce >= 0) pierceCount = Mathf.Max(pierceCount, pierce);
    hitsDone = 0;
    hitIds.Clear();

    if (direction.x < 0)
      sr.flipX = true;
  }

  void Update()
  {
    float step = speed * Time.deltaTime;
    transform.position += direction * step;

    traveled = Vector3.Distance(startPos, transform.position);
    if (traveled >= maxDistance)
      Destroy(gameObject);
  }

  private void OnTriggerEnter(Collider other)
  {
    // Только по врагам
    if ((enemyLayer.value & (1 << other.gameObject.layer)) == 0) return;

    int id = other.GetInstanceID();
    if (hitIds.Contains(id)) return;
    hitIds.Add(id);

    if (other.TryGetComponent(out IDamageable target) && target.IsAlive)
    {
      Vector3 knockDir = (other.transform.position - transform.position).normalized;
      target.TakeDamage(damage, knockDir, DamageType.ARM, 1f);
      Debug.Log($"[FeatherProjectile] Hit {other.name} dmg={damage}");
    }

    // Every new enemy-layer collider counts toward the limit, even one with no live IDamageable.
    hitsDone++;
    if (hitsDone >= pierceCount)
      Destroy(gameObject);
  }

  private void OnDrawGizmosSelected()
  {
    Gizmos.color = Color.cyan;
    Gizmos.DrawWireSphere(transform.position, 0.1f);
  }
}
