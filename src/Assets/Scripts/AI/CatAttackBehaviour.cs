/*
 * Runs a dash, combo and backstep attack as a small state machine that the base class drives
 * through TickAttack until it returns true. One phase timer, advanced by fixedDeltaTime, is shared
 * by all phases and reset at each switch. The dash sets horizontal velocity toward the target and
 * moves on to the combo when close enough, or ends the attack when dashDuration runs out first.
 * The combo holds still, keeps facing the target and hits at hitInterval spacing by Time.time. The
 * backstep then moves away along the reversed dash direction for backstepDuration. Vertical
 * velocity is kept as it is in every phase.
 */
using UnityEngine;

/// <summary>
/// Атака кошки: рывок к цели → комбо из нескольких ударов → отскок назад.
/// Стартует с дистанции (StartsAttackFromDistance = true), поэтому чувствуется
/// как рывок, а не подход.
/// </summary>
public class CatAttackBehaviour : EnemyAttackBehaviour
{
    /// <summary>
    /// True so the attack may begin from range; the dash phase closes the gap.
    /// </summary>
    public override bool StartsAttackFromDistance => true;

    private enum Phase { Dash, Combo, Backstep }

    [Header("Рывок")]
    [SerializeField] private float dashSpeed = 12f;
    [SerializeField] private float dashDuration = 0.18f;

    [Header("Комбо")]
    [SerializeField] private int comboHits = 3;
    [SerializeField] private float hitInterval = 0.22f;
    [SerializeField] private float comboDamageMultiplier = 0.6f;

    [Header("Отскок")]
    [SerializeField] private float backstepSpeed = 6f;
    [SerializeField] private float backstepDuration = 0.25f;

    private Phase _phase;
    private float _phaseTimer;
    private int _hitsDelivered;
    private float _nextHitTime;
    private Vector3 _backstepDir;

    protected override void OnAttackBegin(Transform target)
    {
        _phase = Phase.Dash;
        _phaseTimer = 0f;
        // _nextHitTime and _backstepDir are set only when the dash reaches the target.
        _hitsDelivered = 0;
        GameLogger.Enemy($"{gameObject.name} [Cat] рывок к {target.name}");
    }

    protected override bool TickAttack(Transform target)
    {
        // A target that has gone away ends the attack at once.
        if (target == null) return true;

        _phaseTimer += Time.fixedDeltaTime;

        return _phase switch
        {
            Phase.Dash     => TickDash(target),
            Phase.Combo    => TickCombo(target),
            Phase.Backstep => TickBackstep(),
            _              => true,
        };
    }

    private bool TickDash(Transform target)
    {
        Vector3 toTarget = target.position - transform.position;
        toTarget.y = 0f;
        Vector3 dirToTarget = toTarget.normalized;

        Rb.linearVelocity = new Vector3(dirToTarget.x * dashSpeed, Rb.linearVelocity.y, dirToTarget.z * dashSpeed);
        RotateTowards(dirToTarget);

        // Horizontal distance only, since y was zeroed; with attackApproachDistance 1 the combo
        // starts below 0.9.
        bool reachedTarget = toTarget.magnitude < Data.attackApproachDistance * 0.9f;
        bool timedOut = _phaseTimer >= dashDuration;

        // Reaching is checked first, so a tick that both reaches the target and times out still
        // starts the combo.
        if (reachedTarget)
        {
            Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
            _phase = Phase.Combo;
            _phaseTimer = 0f;
            // Set to now so the first combo tick hits at once. With 3 hits at 0.22 spacing the
            // hits land near 0, 0.22 and 0.44 s.
            _nextHitTime = Time.time;
            // Fixed at contact and horizontal, so the backstep goes straight away from where the
            // target stood.
            _backstepDir = -dirToTarget;
            GameLogger.Enemy($"{gameObject.name} [Cat] комбо ({comboHits} удара)");
        }
        else if (timedOut)
        {
            // Цель слишком быстро ушла в сторону — не дошли за dashDuration.
            // Прерываем атаку, чтобы не висеть в позиции навсегда.
            Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
            GameLogger.Enemy($"{gameObject.name} [Cat] рывок не достиг цели — отмена");
            return true;
        }

        return false;
    }

    private bool TickCombo(Transform target)
    {
        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);

        // Продолжаем смотреть на цель — иначе атака выглядит как «ударили
        // не туда» при любом движении цели вбок.
        Vector3 toTarget = (target.position - transform.position).normalized;
        // y is zeroed after normalizing, so the length may be under 1. The check below skips
        // turning when the target is directly above, below or coincident.
        toTarget.y = 0f;
        if (toTarget.sqrMagnitude > 0.0001f)
        {
            RotateTowards(toTarget);
        }

        // Checked before hitting, so the backstep starts on the tick after the last hit without
        // waiting another interval.
        if (_hitsDelivered >= comboHits)
        {
            _phase = Phase.Backstep;
            _phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [Cat] отскок");
            return false;
        }

        if (Time.time >= _nextHitTime)
        {
            DealDamage(target, Data.attackDamage * comboDamageMultiplier);
            _hitsDelivered++;
            _nextHitTime = Time.time + hitInterval;
        }

        return false;
    }

    private bool TickBackstep()
    {
        Rb.linearVelocity = new Vector3(_backstepDir.x * backstepSpeed, Rb.linearVelocity.y, _backstepDir.z * backstepSpeed);

        if (_phaseTimer >= backstepDuration)
        {
            Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
            return true;
        }

        return false;
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();
        if (!Rb.isKinematic) Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
        // Marks the combo as spent, so a further combo tick goes straight to the backstep with no
        // more hits.
        _hitsDelivered = comboHits;
        GameLogger.Enemy($"{gameObject.name} [Cat] атака прервана");
    }
}
