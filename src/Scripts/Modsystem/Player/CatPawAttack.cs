/*
 * On each ExecuteAttack, starts a coroutine of three sphere hits spaced hitInterval apart, scaled
 * from the equipped arm's attackDamage; comboStep is unused and ExecuteDodge does nothing. A call
 * made during a running combo starts a second combo alongside it.
 */
using UnityEngine;
using System.Collections;

public class CatPawAttack : PlayerAttackBehaviour
{
    [SerializeField] private float hitInterval = 0.12f;
    [SerializeField] private float damageMultiplier = 0.3f;
    [SerializeField] private float knockbackMulty = 0.1f;

    public override void ExecuteAttack(int comboStep, bool rejected)
    {
        StartCoroutine(DoCombo(rejected));
    }

    private IEnumerator DoCombo(bool rejected)
    {
        if(Body == null || Body.equippedArm == null)
        {
            yield break;
        }

        // Example: attackDamage 50 gives 15 per hit, or 1.5 per hit when rejected.
        float baseDamage = Body.equippedArm.attackDamage;
        if (rejected)
        {
            baseDamage *= 0.1f;
        }

        for (int i=0;i<3;i++)
        {
            Combat.DealDamageInSphere(Combat.AttackOrigin, Combat.AttackRadius, baseDamage * damageMultiplier, DamageType.ARM, knockbackMulty);
            yield return new WaitForSeconds(hitInterval);
        }
    }

    public override void ExecuteDodge(Vector3 dir, bool rejected)
    {
    }
}
