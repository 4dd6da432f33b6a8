/*
 * Leg module whose attack does nothing and whose dodge deals LEG damage in a sphere around the
 * body, then dashes along dir. Rejection cuts both the damage and the dash force to a tenth, so
 * attackDamage 20 becomes 2.
 */
using UnityEngine;

public class MannequinLegAttack : PlayerAttackBehaviour
{
  [SerializeField] private float dashForce = 10f; // На что влияет: сила импульса рывка при уклонении

  public override void ExecuteAttack(int comboStep, bool rejected)
  {
  }

  public override void ExecuteDodge(Vector3 dir, bool rejected)
  {
    float damage = rejected ? Body.equippedLeg.attackDamage * 0.1f : Body.equippedLeg.attackDamage;
    float range = Body.equippedLeg.attackRange;
    Combat.DealDamageInSphere(Rb.position, range, damage, DamageType.LEG, 1f);
    GameLogger.Combat($"Leg dodge dmg={damage:F1} rejected={rejected}");

    float force = rejected ? dashForce * 0.1f : dashForce;
    // Zeroing X and Z first makes the dash ignore earlier momentum while keeping vertical
    // velocity.
    Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
    Rb.AddForce(dir * force, ForceMode.Impulse);
    GameLogger.Combat($"[MannequinLeg] Dash {force}");
  }
}
