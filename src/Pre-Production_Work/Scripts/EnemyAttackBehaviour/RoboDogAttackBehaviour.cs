/*
 * Runs a three-phase enemy attack: a horizontal dash toward the target, a scripted arc jump onto
 * the target's horizontal position, then a single bite check. TickAttack adds Time.fixedDeltaTime
 * to a shared phase timer on each call and returns true once the attack is over. The dash ends the
 * attack early if the target is not reached in time. The jump moves the transform directly at the
 * ground height sampled under its start, and an interrupt snaps the body back onto the ground.
 */
using UnityEngine;

/// <summary>
/// Атака робособаки: рывок на игрока → прыжок на точку цели → укус.
/// Y-координата прыжка фиксируется по земле под точкой старта прыжка.
/// </summary>
public class RoboDogAttackBehaviour : EnemyAttackBehaviour
{
    enum Phase { Dash, Jump, Bite }

    [Header("Dash")]
    [SerializeField] float dashSpeed = 14f;
    [SerializeField] float dashDuration = 0.25f;
    [SerializeField] float dashStopDistance = 1.6f; // достигли → прыжок

    [Header("Jump")]
    [SerializeField] float jumpHeight = 1.2f;
    [SerializeField] float jumpDuration = 0.35f;

    [Header("Bite")]
    [SerializeField] float biteDamageMultiplier = 1.4f;
    [SerializeField] float biteRange = 1.2f;

    [Header("Ground sampling")]
    [SerializeField] LayerMask groundMask = ~0;
    [SerializeField] float groundSampleDistance = 10f;

    public override bool StartsAttackFromDistance => true;

    Phase phase;
    float phaseTimer;
    Vector3 jumpStartPos;
    Vector3 jumpTargetPos;
    /// <summary>
    /// Height returned when the ground raycast hits nothing.
    /// </summary>
    float fallbackGroundY;

    protected void Awake()
    {
        // Caches the spawn height so SampleGroundY still has an answer when no ground lies within
        // range.
        fallbackGroundY = transform.position.y;
    }

    protected override void OnAttackBegin(Transform target)
    {
        phase = Phase.Dash;
        phaseTimer = 0f;
        // Clears momentum so the dash starts from rest.
        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;
        GameLogger.Enemy($"{gameObject.name} [RoboDog] начинает рывок");
    }

    protected override bool TickAttack(Transform target)
    {
        // A missing target ends the attack at once.
        if (target == null) return true;
        // The timer counts per phase, so StartJump and landing reset it to zero.
        phaseTimer += Time.fixedDeltaTime;
        switch (phase)
        {
            case Phase.Dash: return TickDash(target);
            case Phase.Jump: return TickJump(target);
            case Phase.Bite: return TickBite(target);
            default: return true;
        }
    }

    // --- DASH ---

    bool TickDash(Transform target)
    {
        var toTarget = target.position - transform.position;
        toTarget.y = 0f;
        var dir = toTarget.normalized;
        // Only the horizontal speed is forced; the current vertical velocity is kept so gravity
        // still acts.
        Rb.linearVelocity = new Vector3(dir.x * dashSpeed, Rb.linearVelocity.y, dir.z * dashSpeed);
        RotateTowards(dir);

        // Переход на прыжок при достижении точки остановки
        bool reachedStop = toTarget.magnitude <= dashStopDistance;
        bool durationExpired = phaseTimer >= dashDuration;

        // Checked before the timeout, so reaching the stop distance on the expiring step still
        // jumps. With the defaults the dash covers at most about 14 × 0.25 = 3.5 units, so a
        // target beyond roughly 5.1 units cancels the attack.
        if (reachedStop)
        {
            Rb.linearVelocity = Vector3.zero;
            StartJump(target);
            return false;
        }

        // Если рывок затянулся без достижения — отменяем атаку
        if (durationExpired)
        {
            Rb.linearVelocity = Vector3.zero;
            GameLogger.Enemy($"{gameObject.name} [RoboDog] рывок не достиг цели — отмена");
            return true;
        }

        return false;
    }

    // --- JUMP ---

    void StartJump(Transform target)
    {
        phase = Phase.Jump;
        phaseTimer = 0f;
        // Both arc endpoints share this Y, so the landing is level with the start even if the
        // target stands higher or lower.
        float groundY = SampleGroundY(transform.position);
        jumpStartPos = new Vector3(transform.position.x, groundY, transform.position.z);
        var targetPos = target.position;
        jumpTargetPos = new Vector3(targetPos.x, groundY, targetPos.z);
        // Puts the body on the ground so the first arc step does not jump from a different height.
        transform.position = new Vector3(transform.position.x, groundY, transform.position.z);
        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;
        GameLogger.Enemy($"{gameObject.name} [RoboDog] прыжок на игрока (groundY={groundY:F2})");
    }

    bool TickJump(Transform target)
    {
        // t runs from 0 to 1 over jumpDuration; at t = 0.5 the sine term adds the full jumpHeight
        // (1.2), and it adds 0 at both ends.
        float t = Mathf.Clamp01(phaseTimer / jumpDuration);
        var pos = Vector3.Lerp(jumpStartPos, jumpTargetPos, t);
        pos.y += Mathf.Sin(t * Mathf.PI) * jumpHeight;
        transform.position = pos;

        // The landing step returns false, so the bite runs on the next call.
        if (t >= 1f)
        {
            float groundY = jumpStartPos.y;
            transform.position = new Vector3(transform.position.x, groundY, transform.position.z);
            Rb.linearVelocity = Vector3.zero;
            Rb.angularVelocity = Vector3.zero;
            phase = Phase.Bite;
            phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [RoboDog] приземлился и готов к укусу");
        }
        return false;
    }

    // --- BITE ---

    bool TickBite(Transform target)
    {
        Rb.linearVelocity = Vector3.zero;

        var toTarget = target.position - transform.position;
        toTarget.y = 0f;
        // Uses horizontal distance only; a target that moved out of biteRange during the jump
        // takes no damage, yet the attack still ends.
        if (toTarget.magnitude <= biteRange)
            DealDamage(target, Data.attackDamage * biteDamageMultiplier, 1f);

        return true; // укус завершил атаку
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();
        // Velocity is only written on a non-kinematic body.
        if (!Rb.isKinematic)
        {
            Rb.linearVelocity = Vector3.zero;
            Rb.angularVelocity = Vector3.zero;
        }
        // Гарантируем возврат на землю в любом случае прерывания
        float groundY = SampleGroundY(transform.position);
        // Ground is sampled at the current spot because an interrupt can land mid-dash or mid-arc.
        transform.position = new Vector3(transform.position.x, groundY, transform.position.z);
        GameLogger.Enemy($"{gameObject.name} [RoboDog] атака прервана, Y восстановлен");
    }

    /// <summary>Raycast вниз — возвращает Y земли под заданной точкой.</summary>
    float SampleGroundY(Vector3 fromPosition)
    {
        // Casts from half a unit above, with the distance extended by the same 0.5, so ground at
        // foot level is hit and reach stays groundSampleDistance below the point.
        var origin = fromPosition + Vector3.up * 0.5f;
        if (Physics.Raycast(origin, Vector3.down, out var hit,
            groundSampleDistance + 0.5f, groundMask, QueryTriggerInteraction.Ignore))
        {
            return hit.point.y;
        }
        return fallbackGroundY;
    }
}
