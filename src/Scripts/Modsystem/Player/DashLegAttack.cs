/*
 * Moves the player in a dash on dodge and damages enemies the dash passes through. ExecuteDodge
 * works out the distance, duration and a flat direction, clamps the end point to the zone and
 * starts DoDash. DoDash makes the Rigidbody kinematic, steps it along an eased path each physics
 * step, overlap-tests a sphere at each point, then restores the body mode and vertical velocity.
 * _prevKinematic and _dashCoroutine are shared so that a new dodge, or destruction mid-dash, can
 * put the Rigidbody back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class DashLegAttack : PlayerAttackBehaviour
{
    [Tooltip("Дистанция рывка (в метрах)")]
    [SerializeField] private float dashDistance = 10f;
    [SerializeField] private float damageMultiplier = 1f;

    /// <summary>
    /// Colliders already damaged in the current dash; cleared when each dash starts.
    /// </summary>
    private readonly HashSet<Collider> _hitDuringDash = new HashSet<Collider>();

    private Coroutine _dashCoroutine;
    /// <summary>
    /// The Rigidbody's isKinematic value from before the running dash.
    /// </summary>
    private bool _prevKinematic;

    public override void ExecuteAttack(int comboStep, bool rejected)
    {
    }

    public override void ExecuteDodge(Vector3 dir, bool rejected)
    {
        // No dash happens without an equipped leg; DoDash also reads the leg's damage.
        if (Body == null || Body.equippedLeg == null)
        {
            return;
        }

        // A rejected leg dashes a tenth as far, 1 m with the default of 10.
        float dist = rejected ? dashDistance * 0.1f : dashDistance;

        float duration = PlayerController.Instance != null ? PlayerController.Instance.DodgeDuration : 0.2f;
        // A zero or near-zero dodge duration falls back to 0.2 s so the path still runs over
        // several physics steps.
        if (duration <= 0.0001f) duration = 0.2f;

        Vector3 flatDir = new Vector3(dir.x, 0f, dir.z);
        if (flatDir.sqrMagnitude < 0.0001f)
        {
            // With no horizontal input, the dash goes along the object's flat forward.
            flatDir = new Vector3(transform.forward.x, 0f, transform.forward.z);
        }
        flatDir = flatDir.normalized;

        Vector3 start = Rb.position;
        Vector3 target = start + flatDir * dist;

        Vector3 clampedTarget = target;
        if (PlayerController.Instance != null && PlayerController.Instance.ZoneLimitsActive)
        {
            float minX = PlayerController.Instance.ZoneMinX;
            float maxX = PlayerController.Instance.ZoneMaxX;
            // Only x is limited; the z and y of the end point are kept.
            clampedTarget.x = Mathf.Clamp(target.x, minX, maxX);
        }

        if (_dashCoroutine != null)
        {
            StopCoroutine(_dashCoroutine);
            // This restore must come before the restart: the new DoDash saves the current
            // isKinematic, and without it the stopped dash's true value would be saved and the
            // body left kinematic afterwards.
            Rb.isKinematic = _prevKinematic;
        }

        _dashCoroutine = StartCoroutine(DoDash(start, clampedTarget, duration));

        GameLogger.Combat($"[DashLeg] Start dash from {start} to {clampedTarget} over {duration:F2}s");
    }

    private void OnDestroy()
    {
        // Рывок, оборванный снятием ноги, тоже возвращает Rigidbody прежний режим
        if (_dashCoroutine != null && Rb != null) Rb.isKinematic = _prevKinematic;
    }

    private void ApplyDamageToHits(Collider[] hits, float damage, Vector3 damageOrigin)
    {
        if (hits == null || hits.Length == 0) return;

        HashSet<Collider> damaged = new HashSet<Collider>();

        for (int i = 0; i < hits.Length; i++)
        {
            Collider col = hits[i];
            if (col == null) continue;
            // A collider listed twice in the array is damaged only once.
            if (!damaged.Add(col)) continue;

            if (col.TryGetComponent<IDamageable>(out IDamageable target))
            {
                if (!target.IsAlive) continue;

                Vector3 hitDir = col.transform.position - damageOrigin;
                hitDir.y = 0f;

                if (hitDir.sqrMagnitude > 0.0001f)
                {
                    hitDir.Normalize();
                }
                else
                {
                    Vector3 forward = transform.forward;
                    hitDir = (forward.x != 0f || forward.z != 0f) ? new Vector3(forward.x, 0f, forward.z).normalized : Vector3.right;
                }

                target.TakeDamage(damage, hitDir, DamageType.LEG, 1f);
                GameLogger.Combat($"[DashLeg] HIT {col.name} dmg={damage:F1}");
            }
        }
    }

    private LayerMask CombatLayerMask()
    {
        // Предпочтем enemyLayer из PlayerCombat, если доступен через рефлексию (без зависимостей)
        PlayerCombat pc = GetComponentInParent<PlayerCombat>();
        if (pc != null)
        {
            try
            {
                // Reads the private enemyLayer field by name; a missing field or any exception
                // drops through to the fallback mask.
                FieldInfo f = typeof(PlayerCombat).GetField("enemyLayer", BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null)
                {
                    object val = f.GetValue(pc);
                    if (val is LayerMask lm)
                    {
                        return lm;
                    }
                }
            }
            catch { }
        }
        // Фоллбек: все слои, кроме Ignore Raycast
        return ~Physics.IgnoreRaycastLayer;
    }

    private IEnumerator DoDash(Vector3 start, Vector3 target, float duration)
    {
        float elapsed = 0f;

        // Запоминаем вертикальную скорость, чтобы восстановить её после рывка
        float initialYVel = Rb.linearVelocity.y;
        // Переключаем Rigidbody в кинематический режим на время дэша
        _prevKinematic = Rb.isKinematic;
        Rb.isKinematic = true;

        // Очистим набор попаданий на старте
        _hitDuringDash.Clear();

        // The leg's attackRange is the sphere radius used for hit checks at every step.
        float radius = Body.equippedLeg != null ? Body.equippedLeg.attackRange : 0.5f;
        float damage = Body.equippedLeg.attackDamage * damageMultiplier;
        LayerMask mask = CombatLayerMask();

        while (elapsed < duration)
        {
            float t = duration <= 0f ? 1f : (elapsed / duration);
            // SmoothStep starts and ends slowly: t of 0.25 gives 0.156, and t of 0.5 gives 0.5.
            float eased = Mathf.SmoothStep(0f, 1f, t);

            Vector3 next = Vector3.Lerp(start, target, eased);
            // Жёсткое ограничение по зоне при интерполяции
            if (PlayerController.Instance != null && PlayerController.Instance.ZoneLimitsActive)
            {
                // Also applied per step, because if the dash starts outside the zone, interpolated
                // points can lie outside it in x.
                next.x = Mathf.Clamp(next.x, PlayerController.Instance.ZoneMinX, PlayerController.Instance.ZoneMaxX);
            }

            Rb.MovePosition(next);

            // Проверяем попадания по врагам на пути
            Collider[] hits = Physics.OverlapSphere(next, radius, mask);
            if (hits != null && hits.Length > 0)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    Collider col = hits[i];
                    if (col == null) continue;

                    // Каждый враг получает урон только один раз за рывок
                    if (!_hitDuringDash.Add(col))
                    {
                        continue;
                    }

                    if (col.TryGetComponent<IDamageable>(out IDamageable damageable))
                    {
                        if (!damageable.IsAlive) continue;

                        // Направление урона от точки попадания игрока к врагу (горизонтальная проекция)
                        Vector3 hitDir = col.transform.position - next;
                        hitDir.y = 0f;
                        if (hitDir.sqrMagnitude > 0.001f)
                        {
                            hitDir.Normalize();
                        }
                        else
                        {
                            // Fallback used when the enemy's center coincides with the dash point.
                            hitDir = transform.forward;
                        }

                        damageable.TakeDamage(damage, hitDir, DamageType.LEG, 1f);
                        GameLogger.Combat($"[DashLeg] HIT {col.name} dmg={damage:F1}");
                    }
                }
            }

            // Time advances by the physics step, so with a duration of 0.2 and a 0.02 s step the
            // loop runs 10 times, with one MovePosition each.
            elapsed += Time.fixedDeltaTime;
            // Waiting for the fixed update keeps MovePosition and the overlap tests in step with
            // physics.
            yield return new WaitForFixedUpdate();
        }

        // Финальная фиксация позиции через Rigidbody
        Rb.MovePosition(target);

        // Возвращаем тип Rigidbody в исходное состояние
        Rb.isKinematic = _prevKinematic;

        // Сброс горизонтальной скорости; вертикальную выставляем как в начале рывка
        Rb.linearVelocity = new Vector3(0f, initialYVel, 0f);
    }
}
