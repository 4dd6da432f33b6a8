/*
 * Drives the octopus attack, stepped once per physics tick through the base Execute. Each tick
 * either moves toward an approach point beside the target or, once within attackDistance of it,
 * stops, faces the target and, when the cooldown allows, deals damage, stuns a player and shoves
 * the target away, finishing the attack.
 */
using UnityEngine;

/// <summary>
/// Атака осьминога: подход к цели
/// → короткий удар с отброшением + same-frame stun.
/// </summary>
public class OctopusAttackBehaviour : EnemyAttackBehaviour
{
    public override bool NeedsApproachBeforeAttack => true;

    /// <summary>
    /// Реальная дистанция, с которой осьминог начинает атаку. Должна
    /// совпадать с проверкой `dist &lt;= attackDistance` в TickAttack —
    /// иначе AI переключается в ATTACK раньше, чем удар физически может
    /// прилететь, и ноги визуально упираются в цель.
    /// </summary>
    public override float AttackStartDistance => attackDistance;

    [Header("Approach")]
    [SerializeField] private float approachSpeed = 4f;
    [SerializeField] private float attackDistance = 1.2f;

    [Header("Attack")]
    [SerializeField] private float damage = 10f;
    [SerializeField] private float stunDuration = 0.6f;
    [SerializeField] private float pushForce = 10f;

    /// <summary>
    /// Starting far in the past lets the first hit land without waiting out the cooldown.
    /// </summary>
    private float lastHitTime = -999f;

    protected override bool TickAttack(Transform target)
    {
        if (target == null) return true;

        Vector3 approachPoint = GetAttackApproachPoint(target);
        Vector3 toApproach = approachPoint - transform.position;
        toApproach.y = 0f;

        // Measured against the approach point beside the target, not the target itself, with
        // height ignored.
        if (toApproach.magnitude > attackDistance)
        {
            Vector3 dir = toApproach.normalized;
            Rb.linearVelocity = new Vector3(dir.x * approachSpeed, Rb.linearVelocity.y, dir.z * approachSpeed);
            RotateTowards(dir);
            return false;
        }

        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);

        Vector3 toTarget = target.position - transform.position;
        toTarget.y = 0f;
        if (toTarget.sqrMagnitude > 0.001f)
            RotateTowards(toTarget.normalized);

        // While cooling down the attack stays unfinished and the octopus waits in place; with a
        // cooldown of 1 and a hit at 5.0, ticks before 6.0 return false.
        if (Time.time - lastHitTime < Data.attackCooldown) return false;
        lastHitTime = Time.time;

        DealDamage(target, damage);

        PlayerController player = target.GetComponent<PlayerController>();
        if (player != null)
        {
            player.BeginAttack(stunDuration);
        }

        Rigidbody targetRb = target.GetComponent<Rigidbody>();
        if (targetRb != null)
        {
            Vector3 dir = target.position - transform.position;
            dir.y = 0f;

            // When both stand at one spot the offset has no usable direction, so the facing
            // direction is used.
            if (dir.sqrMagnitude < 0.001f)
                dir = transform.forward;

            dir = dir.normalized;

            Vector3 push = dir * pushForce;

            // Horizontal velocity is replaced rather than added to, so the shove is exactly
            // pushForce while vertical speed is kept.
            Vector3 vel = targetRb.linearVelocity;
            vel.x = push.x;
            vel.z = push.z;

            targetRb.linearVelocity = vel;
        }

        
        return true;
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();
        // Stops leftover approach velocity so the octopus does not keep drifting once the attack
        // is dropped.
        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
    }
}
