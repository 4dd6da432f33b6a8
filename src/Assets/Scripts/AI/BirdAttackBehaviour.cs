using UnityEngine;

/// <summary>
/// Атака птицы: резкий взлёт → быстрый пикирующий бросок к противнику
/// → удар в финальной точке → приземление на текущей высоте земли → recovery.
/// </summary>
public class BirdAttackBehaviour : EnemyAttackBehaviour
{
    /// <summary>
    /// Tells the base class that the attack starts from range, not after walking up to the target.
    /// </summary>
    public override bool StartsAttackFromDistance => true;

    private enum Phase { Takeoff, Dive, Land, Recovery, Done }

    [Header("Takeoff")]
    [SerializeField] private float takeoffHeight = 3f;
    [SerializeField] private float takeoffDuration = 0.4f;

    [Header("Dive")]
    [SerializeField] private float diveSpeed = 14f;
    [SerializeField] private float diveHitRadius = 1.2f;
    [SerializeField] private float diveDamageMultiplier = 1.2f;

    [Header("Safety")]
    [SerializeField] private float minDiveDistance = 1.5f;
    [SerializeField] private float postLandRecovery = 0.5f;

    [Header("Ground sampling")]
    [Tooltip("Какие слои считать землёй при raycast вниз. По умолчанию — Everything.")]
    [SerializeField] private LayerMask groundMask = ~0;
    [Tooltip("Максимальная глубина raycast вниз при поиске земли")]
    [SerializeField] private float groundSampleDistance = 10f;

    private Phase phase;
    private float phaseTimer;

    private Vector3 startPos;
    private Vector3 peakPos;
    private Vector3 diveTarget;
    private Vector3 landTarget;
    private float recoveryTimer;
    /// <summary>
    /// Ground height captured at spawn. It is used whenever the downward raycast finds nothing.
    /// </summary>
    private float fallbackGroundY;

    private void Awake()
    {
        fallbackGroundY = transform.position.y;
    }

    protected override void OnAttackBegin(Transform target)
    {
        // Реальная высота земли под птицей — разные платформы могут быть
        // на разных уровнях, fallback = текущий Y из сцены (на случай если
        // raycast не нашёл земли — например птицу закинуло в воздух).
        float groundY = SampleGroundY(transform.position);

        phase = Phase.Takeoff;
        phaseTimer = 0f;
        recoveryTimer = 0f;

        // The takeoff starts from the sampled ground height, not from the current Y. A bird
        // already above the ground therefore starts level with it.
        startPos = new Vector3(transform.position.x, groundY, transform.position.z);
        // Example: groundY 2 and takeoffHeight 3 give a peak at Y 5 above the same XZ.
        peakPos = startPos + Vector3.up * takeoffHeight;

        // Финальная точка удара = текущая позиция цели, но Y заменён на
        // реальную землю — агент может стоять на пьедестале, а ground под
        // ним может быть ниже/выше.
        diveTarget = target.position;
        diveTarget.y = groundY;

        // Защита: цель может оказаться слишком близко по горизонтали —
        // тогда dir будет почти нулевой, и пикирование выродится в
        // столкновение без визуала.
        Vector3 startHoriz = new Vector3(startPos.x, 0f, startPos.z);
        Vector3 diveHoriz = new Vector3(diveTarget.x, 0f, diveTarget.z);
        // Only XZ distance counts. The target is pushed along X alone, to the side away from the
        // real target. Example: start x 0, target x 0.5, minDiveDistance 1.5 gives diveTarget.x
        // -1.5. Equal X pushes toward +X.
        if (Vector3.Distance(startHoriz, diveHoriz) < minDiveDistance)
        {
            float push = startPos.x < diveTarget.x ? -1f : 1f;
            diveTarget.x = startPos.x + push * minDiveDistance;
        }

        // Same point as diveTarget, because diveTarget.y already holds groundY.
        landTarget = new Vector3(diveTarget.x, groundY, diveTarget.z);

        // Snaps the bird to startPos height and clears velocity so physics does not fight the
        // scripted takeoff.
        transform.position = new Vector3(transform.position.x, startPos.y, transform.position.z);
        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;

        GameLogger.Enemy($"{gameObject.name} [Bird] взлетает (groundY={groundY:F2}, diveTarget={diveTarget})");
    }

    protected override bool TickAttack(Transform target)
    {
        // All timers advance by the fixed step, so they assume one tick per physics step.
        phaseTimer += Time.fixedDeltaTime;

        switch (phase)
        {
            case Phase.Takeoff:
                return TickTakeoff();
            case Phase.Dive:
                return TickDive();
            case Phase.Land:
                return TickLand();
            case Phase.Recovery:
                return TickRecovery();
        }

        // Reached only in Done, which OnInterrupt sets. The attack then reports finished.
        return true;
    }

    private bool TickTakeoff()
    {
        // A zero takeoffDuration gives t = 1 on the first tick, because phaseTimer is already
        // above zero. A negative duration keeps t at 0, so takeoff never ends.
        float t = Mathf.Clamp01(phaseTimer / takeoffDuration);
        // Takeoff moves the transform directly. The dive is the only velocity-driven phase.
        Vector3 pos = Vector3.Lerp(startPos, peakPos, t);
        transform.position = pos;

        if (t >= 1f)
        {
            phase = Phase.Dive;
            phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [Bird] начинает пикирование");
        }

        return false;
    }

    private bool TickDive()
    {
        // Aims at ground level from the peak, so the dive is a straight descending line.
        Vector3 dir = landTarget - transform.position;

        // На случай вырождения (птица уже в точке удара) — направление наружу,
        // иначе velocity станет нулевой и атака зависнет.
        if (dir.sqrMagnitude < 0.0001f)
        {
            // Сторону выбираем по тому, куда агент смотрит.
            float sign = transform.forward.x >= 0f ? 1f : -1f;
            // Any non-zero length works; only the direction is used after normalizing.
            dir = new Vector3(sign * 0.5f, 0f, 0f);
        }

        Vector3 dirNorm = dir.normalized;
        Rb.linearVelocity = dirNorm * diveSpeed;
        RotateTowards(dirNorm);

        // Uses the distance before this step's move. Example: 14 units/s at a 0.02 s step covers
        // 0.28 per tick, well inside the 1.2 radius.
        if (dir.magnitude <= diveHitRadius)
        {
            // Damage is centred on the bird's current position, which can be up to diveHitRadius
            // short of the point.
            DealDamageToArea();
            Rb.linearVelocity = Vector3.zero;

            phase = Phase.Land;
            phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [Bird] ударила в точку, приземляется");
        }

        return false;
    }

    private bool TickLand()
    {
        // Lerps from the current position each tick, so the drop eases out and lands exactly when
        // t reaches 1.
        float landDuration = 0.12f;
        float t = Mathf.Clamp01(phaseTimer / landDuration);
        Vector3 from = transform.position;
        Vector3 to = new Vector3(transform.position.x, landTarget.y, transform.position.z);
        transform.position = Vector3.Lerp(from, to, t);

        if (t >= 1f)
        {
            // Writes the exact ground Y and stops all motion before Recovery.
            transform.position = new Vector3(transform.position.x, landTarget.y, transform.position.z);
            Rb.linearVelocity = Vector3.zero;
            Rb.angularVelocity = Vector3.zero;

            phase = Phase.Recovery;
            // A postLandRecovery of zero or less ends the attack on the first Recovery tick.
            recoveryTimer = postLandRecovery;
            GameLogger.Enemy($"{gameObject.name} [Bird] приземлилась, восстановление {postLandRecovery}s");
        }

        return false;
    }

    private bool TickRecovery()
    {
        recoveryTimer -= Time.fixedDeltaTime;

        if (recoveryTimer <= 0f)
        {
            GameLogger.Enemy($"{gameObject.name} [Bird] завершила атаку");
            return true;
        }

        return false;
    }

    private void DealDamageToArea()
    {
        LayerMask mask = LayerMask.GetMask("Player");
        // Only colliders on the Player layer are queried.
        Collider[] hits = Physics.OverlapSphere(transform.position, diveHitRadius, mask);

        foreach (var col in hits)
        {
            if (col.TryGetComponent(out IDamageable damageable) && damageable.IsAlive)
            {
                // If the collider centre coincides with the bird, this is a zero vector.
                Vector3 dir = (col.transform.position - transform.position).normalized;
                damageable.TakeDamage(Data.attackDamage * diveDamageMultiplier, dir, DamageType.ENEMY, 1f);
            }
        }
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();
        // Velocity is only written on non-kinematic bodies.
        if (!Rb.isKinematic)
        {
            Rb.linearVelocity = Vector3.zero;
            Rb.angularVelocity = Vector3.zero;
        }

        // Возвращаем на землю — птица не должна остаться в воздухе при
        // прерывании атаки.
        float groundY = SampleGroundY(transform.position);
        // Drops the bird straight down to the sampled ground, or to its spawn height if nothing is
        // hit.
        transform.position = new Vector3(transform.position.x, groundY, transform.position.z);

        // Makes any further TickAttack return true immediately.
        phase = Phase.Done;
    }

    /// <summary>
    /// Raycast вниз в поисках земли. Возвращает Y точки попадания, или
    /// fallbackGroundY если ничего не нашли (например птицу выбросило в
    /// пустоту / над обрывом).
    ///
    /// Стартует с запасом 0.5м выше transform.position — иначе raycast
    /// может отрабатывать «под ногами» при длинном capsule-collider.
    /// </summary>
    private float SampleGroundY(Vector3 fromPosition)
    {
        // The ray starts 0.5 up and is 0.5 longer, so its reach below the bird is still
        // groundSampleDistance. Example: Y 4 and distance 10 cast from 4.5 down to -5.5. Triggers
        // are ignored.
        if (Physics.Raycast(
            fromPosition + Vector3.up * 0.5f,
            Vector3.down,
            out RaycastHit hit,
            groundSampleDistance + 0.5f,
            groundMask,
            QueryTriggerInteraction.Ignore))
        {
            return hit.point.y;
        }
        return fallbackGroundY;
    }
}
