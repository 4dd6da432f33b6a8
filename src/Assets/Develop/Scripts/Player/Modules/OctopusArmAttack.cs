/*
 * Octopus arm module that deals OCTOPUS damage in the combat sphere, cut to a tenth when rejected,
 * and exposes its stun multiplier through a static Instance.
 */
using System.Collections;
using UnityEngine;

public class OctopusArmAttack : PlayerAttackBehaviour
{
  public static OctopusArmAttack Instance { get; private set; }
  public float StunMultiplier => stunMultiplier;
  [SerializeField] private float stunMultiplier = 1.5f; // На что влияет: множитель длительности оглушения.

  private void Awake()
  {
    // The last instance to wake replaces any earlier one.
    Instance = this;
  }

  public override void ExecuteAttack(int comboStep, bool rejected)
  {
    StartCoroutine(DoAttack(rejected));
  }

  private IEnumerator DoAttack(bool rejected)
  {
    // This coroutine never waits, so damage lands in the same frame ExecuteAttack is called.
    if (Body == null || Body.equippedArm == null) yield break;

    float finalDamage = Body.equippedArm.attackDamage;
    if (rejected) finalDamage *= 0.1f;

    Combat.DealDamageInSphere(Combat.AttackOrigin, Combat.AttackRadius, finalDamage, DamageType.OCTOPUS, 1f);
  }

  public override void ExecuteDodge(Vector3 dir, bool rejected)
  {
  }
}
