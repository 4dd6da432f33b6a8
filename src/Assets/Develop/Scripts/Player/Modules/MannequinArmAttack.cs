using System.Collections;
using UnityEngine;

public class MannequinArmAttack : PlayerAttackBehaviour
{
  [SerializeField] private float windup = 0.25f; // На что влияет: длительность задержки перед нанесением урона удара
  [SerializeField] private float rangeBonus = 1.5f; // На что влияет: множитель радиуса атаки руки (Combat.AttackRadius * rangeBonus)

  public override void ExecuteAttack(int comboStep, bool rejected)
  {
    StartCoroutine(DoAttack(rejected));
  }

  private IEnumerator DoAttack(bool rejected)
  {
    if (windup > 0f)
      yield return new WaitForSeconds(windup);

    if (Body == null || Body.equippedArm == null) yield break;

    float finalDamage = Body.equippedArm.attackDamage;
    if (rejected) finalDamage *= 0.1f;

    Combat.DealDamageInSphere(Combat.AttackOrigin, Combat.AttackRadius * rangeBonus, finalDamage, DamageType.ARM, 1f);
  }

  public override void ExecuteDodge(Vector3 dir, bool rejected)
  {
  }
}
